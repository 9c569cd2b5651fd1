// Stand-in for the block IDE's Storage.TypeItem (the block IDE is not here): a kind of stored asset
// (its content type and the format it is kept in at run time).
namespace Storage
{
    /// <summary>A kind of stored asset: its MIME content type and its run-time format.</summary>
    public class TypeItem
    {
        public TypeItem(string name, string contentType, DataFormat runtimeFormat)
        {
            this.name = name;
            this.contentType = contentType;
            this.runtimeFormat = runtimeFormat;
        }

        /// <summary>The kind's name ("Sound", "ImageVector", ...).</summary>
        public string name { get; }

        /// <summary>The MIME content type.</summary>
        public string contentType { get; }

        /// <summary>The format the asset is kept in at run time.</summary>
        public DataFormat runtimeFormat { get; }

        public override string ToString()
        {
            return name;
        }
    }
}
