// Stand-in for the block IDE's Config.RoleInfos (the block IDE is not here): a list of role library
// materials, read through the accessors of the library's table format.
namespace Config
{
    /// <summary>A list of role library materials.</summary>
    public struct RoleInfos
    {
        private readonly RoleInfo[] mInfos;

        public RoleInfos(RoleInfo[] infos)
        {
            mInfos = infos ?? new RoleInfo[0];
        }

        /// <summary>Material <paramref name="j"/>, or null when out of range.</summary>
        public RoleInfo? Infos(int j)
        {
            return mInfos != null && j >= 0 && j < mInfos.Length ? mInfos[j] : (RoleInfo?)null;
        }

        public int InfosLength => mInfos?.Length ?? 0;
    }
}
