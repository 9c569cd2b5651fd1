// Stand-in for the block IDE's Storage.Asset (the block IDE is not here): one stored asset, its bytes
// and, once loaded, the engine object made from them.
namespace Storage
{
    /// <summary>A stored asset: its kind, id (md5), format, bytes and loaded engine object.</summary>
    public class Asset
    {
        public Asset(TypeItem assetType, string assetId, DataFormat dataFormat, byte[] bytes = null,
            bool nativeLoad = false, object assetObj = null)
        {
            this.assetType = assetType;
            this.assetId = assetId ?? string.Empty;
            this.dataFormat = dataFormat;
            this.bytes = bytes;
            this.nativeLoad = nativeLoad;
            this.assetObj = assetObj;
        }

        public TypeItem assetType { get; }
        public string assetId { get; }
        public DataFormat dataFormat { get; }

        /// <summary>The asset's file bytes (null if not loaded).</summary>
        public byte[] bytes { get; set; }

        /// <summary>Whether the engine loads the asset itself rather than from <see cref="bytes"/>.</summary>
        public bool nativeLoad { get; }

        /// <summary>The engine object made from the asset (an AudioClip, a texture, ...), or null.</summary>
        public object assetObj { get; set; }
    }
}
