// Stand-in for the block IDE's FlatBuffers.FlatBuffersTranslater (the block IDE is not here): turns
// a material of the role library (a table of the library's FlatBuffers file) into the IDE's data.
using Config;
using IDEGUI.Data;
using Storage;

namespace FlatBuffers
{
    /// <summary>Turns role-library materials into the IDE's sound and costume data.</summary>
    public static class FlatBuffersTranslater
    {
        /// <summary>The sound of <paramref name="info"/> (its first md5), not yet loaded.</summary>
        public static SoundData TranslateToSoundData(RoleInfo info)
        {
            return new SoundData
            {
                name = info.Name,
                md5 = info.Md5Length > 0 ? info.Md5(0) : string.Empty,
            };
        }

        /// <summary>
        /// The costume (or, with <paramref name="isBackdrop"/>, backdrop) of <paramref name="info"/>
        /// drawn by <paramref name="textureAsset"/> from the file <paramref name="bytes"/>.
        /// </summary>
        public static CostumeData TranslateToCostumeData(RoleInfo info, TextureAsset textureAsset, byte[] bytes, bool isBackdrop)
        {
            string md5 = info.Md5Length > 0 ? info.Md5(0) : string.Empty;
            return new CostumeData
            {
                name = info.Name,
                md5 = md5,
                assetId = textureAsset != null && !string.IsNullOrEmpty(textureAsset.assetId) ? textureAsset.assetId : md5,
                isBackdrop = isBackdrop,
                textureAsset = textureAsset,
                bytes = bytes,
            };
        }
    }
}
