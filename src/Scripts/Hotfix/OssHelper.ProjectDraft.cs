namespace Scripts.Hotfix
{
    public partial class OssHelper
    {
        /// <summary>The upload host's URL of the saved draft archive of project <paramref name="gameId"/> (the path is a guess).</summary>
        public static string GetProjectDraftOssURL(string gameId)
        {
            if (string.IsNullOrEmpty(gameId))
            {
                return null;
            }
            return $"{OSS_URL}/project/draft/{gameId}/Zip.zip";
        }
    }
}
