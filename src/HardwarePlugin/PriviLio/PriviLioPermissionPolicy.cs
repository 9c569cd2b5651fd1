/*
 * Decides from source text whether a run needs microphone or camera permission. Comments and
 * string literals are first replaced by spaces, then the rest is searched for a call to one of the
 * listed function names.
 */
using System.Text.RegularExpressions;
using HardwarePlugin.Core;

namespace HardwarePlugin.PriviLio
{
    /// <summary>
    /// PriviLio 运行前的硬件权限扫描策略
    /// 录音覆盖写法：mic() / record(3) / record(1,3) 等任意参数形式。
    /// 摄像头覆盖写法：cameraInit() / color("red")/ recognize("RGBLC") / startLook("left")。
    /// 只关心两条权限维度（麦克风/摄像头）。
    /// </summary>
    public static class PriviLioPermissionPolicy
    {
        public static readonly Regex StripCommentsAndStringsRegex = new Regex(
            "//.*?$|#.*?$|/\\*[\\s\\S]*?\\*/|@\"(?:\"\"|[^\"])*\"|\"\"\"[\\s\\S]*?\"\"\"|'''[\\s\\S]*?'''|\"(?:\\\\.|[^\"\\\\])*\"|'(?:\\\\.|[^'\\\\])*'",
            RegexOptions.Multiline | RegexOptions.Compiled);

        /// <summary>
        /// \b plus \s*\( means only a call counts: "record (" and "obj.mic(" match, but "recorder("
        /// and "mymic(" do not.
        /// </summary>
        public static readonly Regex MicrophonePermissionRegex = new Regex(
            @"\b(?:mic|record)\s*\(",
            RegexOptions.Compiled);

        public static readonly Regex CameraPermissionRegex = new Regex(
            @"\b(?:cameraInit|color|recognize|startLook)\s*\(",
            RegexOptions.Compiled);

        public static HardwarePermission MicrophonePermission => HardwarePermission.Microphone;
        public static HardwarePermission CameraPermission => HardwarePermission.Camera;

        public static bool RequiresMicrophone(string code)
        {
            return MatchesAfterStrip(code, MicrophonePermissionRegex);
        }

        public static bool RequiresCamera(string code)
        {
            return MatchesAfterStrip(code, CameraPermissionRegex);
        }

        private static bool MatchesAfterStrip(string code, Regex permissionRegex)
        {
            // Null or blank code never needs a permission.
            if (string.IsNullOrWhiteSpace(code) || permissionRegex == null)
            {
                return false;
            }

            // 去除注释和字符串中出现的指令，运行前只识别真实代码调用。
            string strippedCode = StripCommentsAndStringsRegex.Replace(code, " ");
            return permissionRegex.IsMatch(strippedCode);
        }
    }
}
