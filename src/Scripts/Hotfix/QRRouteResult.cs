/*
 * Holds a handler's outcome: whether the code was handled, where to navigate or what to notify, an
 * optional payload, whether to close the scanner, and a toast to show.
 */
namespace Scripts.Hotfix
{
    public class QRRouteResult
    {
        public bool Handled { get; set; }                 // 是否已处理该二维码
        public string ViewName { get; set; }              // 需要跳转的页面名称
        public string Notification { get; set; }          // 需要发出的通知
        public object Payload { get; set; }               // 跳转参数
        /// <summary>
        /// Unless a handler overrides them, results close the scanner and show their toast for 1500
        /// ms.
        /// </summary>
        public bool CloseScanner { get; set; } = true;     // 是否关闭二维码扫描页/弹窗
        public bool HandlerDidNavigate { get; set; } = false; // 如果handler已自行跳转(OpenFullscreenViewWithResult)，则为true
        public string ToastMessage { get; set; }          // 需要提示的文本
        public int ToastDurationMs { get; set; } = 1500;   // 提示时长
    }
}
