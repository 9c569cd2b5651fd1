namespace Scripts.Hotfix
{
    /// <summary>
    /// 清单json文本 服务器通知的动态结果
    /// </summary>
    public class WebCodeAttr
    {
        /// <summary>
        /// 远端清单地址
        /// </summary>
        public string jsCodeZipUrl;

        /// <summary>
        /// 远端版本号
        /// </summary>
        public string jsCodeTimestampTxt;

        /// <summary>
        /// 本地版本文件名
        /// </summary>
        public string localTimeFileName;

        /// <summary>
        /// 压缩包解压地址 也是本地目录
        /// </summary>
        public string webPath;

        /// <summary>
        /// 入口文件地址 
        /// 通过webPath+jsCodeBundlePath跳转页面即可
        /// </summary>
        public string jsCodeBundlePath;

        /// <summary>
        /// 版本日志
        /// </summary>
        public string jsCodeVersionBundlePath;

        /// <summary>
        /// 是否允许页面内跳转
        /// "integra",万花筒
        /// "aurora"，魔笔课程，手机ipad可跳到UnityWebView进行课程jci的jsCode网页展示
        /// </summary>
        public string webCodeType;

        /// <summary>
        /// Starts at None until a download changes it.
        /// </summary>
        public WebCodeAttrDownLoadState WebCodeAttrDownLoadState = WebCodeAttrDownLoadState.None;
    }
}
