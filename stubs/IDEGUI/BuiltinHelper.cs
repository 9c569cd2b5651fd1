// Stand-in for the block IDE's built-in asset store (the block IDE is not here): assets kept in
// memory by id, so that they need not be downloaded again.
using System.Collections.Generic;
using Storage;

namespace IDEGUI
{
    /// <summary>Assets kept in memory by id.</summary>
    public class BuiltinHelper
    {
        private readonly Dictionary<string, Asset> mAssets = new Dictionary<string, Asset>();

        /// <summary>Keeps <paramref name="data"/> as asset <paramref name="id"/> of kind <paramref name="type"/>, with its decoded image.</summary>
        public Asset _store(TypeItem type, DataFormat format, byte[] data, string id, TextureAsset textureAsset = null)
        {
            var asset = new Asset(type, id, format, data, false, textureAsset);
            mAssets[id ?? string.Empty] = asset;
            return asset;
        }
    }
}
