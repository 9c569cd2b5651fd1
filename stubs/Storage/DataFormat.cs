// Stand-in for the block IDE's Storage.DataFormat (the block IDE is not here): the file formats of
// the IDE's stored assets.
namespace Storage
{
    /// <summary>The file format of a stored asset.</summary>
    public enum DataFormat
    {
        PNG,
        JPG,
        SVG,
        WAV,
        MP3,
        JSON,
    }
}
