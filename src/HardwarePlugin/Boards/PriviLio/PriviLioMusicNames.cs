/*
 * Maps the board's music style names to bundled audio paths. It uses the same trim, lower-case and
 * table lookup as the effect names. Names outside the table fall back to a file name checked by
 * the remote-file-name helper.
 */
namespace HardwarePlugin.Boards.PriviLio
{
    /// <summary>
    /// 音乐名常量 + 合法集合 + bundle 路径映射。
    /// </summary>
    public static class PriviLioMusicNames
    {
        public const string Random = "random";
        public const string Pop = "pop";
        public const string Cheerful = "cheerful";
        public const string Solemn = "solemn";
        public const string Warm = "warm";
        public const string Poetic = "poetic";
        public const string Tech = "tech";

        /// <summary>
        /// Lists the six table entries; "random" is not among them.
        /// </summary>
        public static readonly string[] AllMusic = new[]
        {
            Pop, Cheerful, Solemn, Warm, Poetic, Tech
        };

        public static string GetBundlePath(string musicName)
        {
            // Same lookup rules as the effect names: trimmed and lower-cased, e.g. "Pop" →
            // audio/privilio/music/动感.wav.
            var key = musicName?.Trim().ToLowerInvariant();
            var chineseName = GetChineseName(key);
            if (chineseName != null)
                return "audio/privilio/music/" + chineseName + ".wav";
            // Null and blank names get no path. Other unknown names, including "random", keep
            // their case and go to the helper with a ".wav" extension, and a null result from it
            // yields null here.
            if (string.IsNullOrWhiteSpace(musicName))
                return null;
            var safeFileName = PriviLioResourcePathUtil.EnsureSafeRemoteFileName(musicName.Trim(), ".wav");
            return safeFileName == null ? null : "audio/privilio/music/" + safeFileName;
        }

        private static string GetChineseName(string musicName)
        {
            switch (musicName)
            {
                case Pop: return "动感";
                case Cheerful: return "欢快";
                case Solemn: return "庄重";
                case Warm: return "温馨";
                case Poetic: return "抒情";
                case Tech: return "科技";
                default: return null;
            }
        }
    }
}
