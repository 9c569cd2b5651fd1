namespace VeryFS.Framework.App
{
    public static partial class AppModule
    {
        /// <summary>The module that downloads files (GET requests whose answer is kept as bytes).</summary>
        public static WebRequestModule WebRequest
        {
            get { return GetLocalModule<WebRequestModule>(); }
        }

        /// <summary>The module that uploads local files to a given URL.</summary>
        public static WebUploadFileModule WebUploadFile
        {
            get { return GetLocalModule<WebUploadFileModule>(); }
        }
    }
}
