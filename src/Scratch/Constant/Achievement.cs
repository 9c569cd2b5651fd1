namespace Scratch.Constant
{
    /// <summary>
    /// Where an achievement group's assets lie among the loadable assets: each path is followed
    /// by the group's id and the file's extension, beside the covers under "achievement/cover/".
    /// </summary>
    public static class Achievement
    {
        /// <summary>The folder of the groups' character prefabs.</summary>
        public const string CHARACTER_ASSET_BUNDLE_PATH = "achievement/character/";

        /// <summary>The folder of the groups' background pictures.</summary>
        public const string BG_ASSET_BUNDLE_PATH = "achievement/bg/";
    }
}
