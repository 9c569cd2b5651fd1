// Stand-in for the block IDE's Config.RoleInfo (the block IDE is not here): one material of the role
// library, read through the accessors of the library's table format.
namespace Config
{
    /// <summary>A material of the role library: name, kind, its images' md5s and its tags.</summary>
    public struct RoleInfo
    {
        private readonly string[] mMd5;
        private readonly string[] mTags;

        public RoleInfo(string name, RoleType type, string[] md5, string[] tags, string json = "")
        {
            Json = json ?? string.Empty;
            Name = name;
            Type = type;
            mMd5 = md5 ?? new string[0];
            mTags = tags ?? new string[0];
        }

        public string Name { get; }
        public RoleType Type { get; }

        /// <summary>The material's project text (a sprite's saved JSON).</summary>
        public string Json { get; }

        /// <summary>The md5 of image <paramref name="j"/>.</summary>
        public string Md5(int j)
        {
            return mMd5[j];
        }

        public int Md5Length => mMd5?.Length ?? 0;

        /// <summary>Tag <paramref name="j"/>.</summary>
        public string Tags(int j)
        {
            return mTags[j];
        }

        public int TagsLength => mTags?.Length ?? 0;
    }
}
