/*
 * Holds static settings for the code-reading web content and copies them into a WebCodeAttr
 * whenever BuildWebCodeAttr is called.
 */
namespace Scripts.Hotfix
{
    public static class ProgramReadingBrowserConfig
    {
        public static string WebType = "ReadCode";
        public static string WebFolder = "BrowserContent";
        public static string CodeBundlePath = "json/readcodeweb.bytes";
        public static string CodeBundleVersionpath = "json/readcodewebversion.txt";
        public static string jsCodeZipUrl = "https://cdn.example/u3d/test/reading/dist.zip";
        public static string jsCodeTimestampTxt = "https://cdn.example/u3d/test/reading/config.txt";
        public static string localTimeFileName = "config.txt";
        /// <summary>
        /// Returns a new object on each call; the fields are mutable statics, so changes made
        /// before a call appear in the next build.
        /// </summary>
        public static WebCodeAttr BuildWebCodeAttr()
        {
            WebCodeAttr webCodeData = new WebCodeAttr();
            webCodeData.jsCodeZipUrl = jsCodeZipUrl;
            webCodeData.jsCodeTimestampTxt = jsCodeTimestampTxt;
            webCodeData.localTimeFileName = localTimeFileName;
            // With the defaults this gives "ReadCode/BrowserContent".
            webCodeData.webPath = $"{WebType}/{WebFolder}";
            webCodeData.jsCodeBundlePath = CodeBundlePath;
            webCodeData.jsCodeVersionBundlePath = CodeBundleVersionpath;
            webCodeData.webCodeType = WebType;
            return webCodeData;
        }
    }
}
