// Stand-in for the block IDE's Hetu.IDE.IngameAdsManager (the block IDE is not here): the ad
// containers that objects of a creative project carry, each a list of textures shown in turn. It
// lives in src/, not stubs/, because callers reach it both as IngameAdsManager.Instance and as the
// app's Singleton<IngameAdsManager>.Instance, which must be one object.
using System.Collections.Generic;
using VeryFS.Utilities;
using Object = VeryFS.Creation.Runtime.Object;

namespace Hetu.IDE
{
    /// <summary>The ad containers of objects: each a named list of textures shown in turn.</summary>
    public class IngameAdsManager
    {
        /// <summary>One ad container of an object.</summary>
        public class ObjectAds
        {
            private readonly List<string> mTextures = new List<string>();

            public ObjectAds(string name)
            {
                Name = name;
            }

            public string Name { get; }

            /// <summary>The index of the texture shown.</summary>
            public int Current { get; private set; }

            public List<string> GetTextureNames()
            {
                return new List<string>(mTextures);
            }

            /// <summary>Shows the next texture (after the last, the first).</summary>
            public void NextTexture()
            {
                if (mTextures.Count > 0)
                {
                    Current = (Current + 1) % mTextures.Count;
                }
            }

            /// <summary>Shows the texture named <paramref name="textureName"/>; false when there is none.</summary>
            public bool SetTexture(string textureName)
            {
                int i = mTextures.IndexOf(textureName);
                if (i < 0)
                {
                    return false;
                }
                Current = i;
                return true;
            }
        }

        private readonly Dictionary<Object, List<ObjectAds>> mAds = new Dictionary<Object, List<ObjectAds>>();

        public static IngameAdsManager Instance => Singleton<IngameAdsManager>.Instance;

        /// <summary>Whether <paramref name="obj"/> carries any ad container.</summary>
        public bool ExistObjectAds(Object obj)
        {
            return obj != null && mAds.TryGetValue(obj, out var list) && list.Count > 0;
        }

        /// <summary>The ad containers of <paramref name="obj"/> (empty when none).</summary>
        public List<ObjectAds> GetObjectAdsList(Object obj)
        {
            return obj != null && mAds.TryGetValue(obj, out var list) ? new List<ObjectAds>(list) : new List<ObjectAds>();
        }

        /// <summary>The container of <paramref name="obj"/> named <paramref name="containerName"/>, or null.</summary>
        public ObjectAds GetObjectAds(Object obj, string containerName)
        {
            return GetObjectAdsList(obj).Find(a => a.Name == containerName);
        }
    }
}
