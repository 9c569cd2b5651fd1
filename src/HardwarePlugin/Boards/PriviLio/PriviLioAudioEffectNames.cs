/*
 * Maps the board's effect names to bundled audio file paths. Names are trimmed and lower-cased,
 * then looked up in one private table of English keys to bundled file names, and both IsEffect and
 * GetBundlePath go through that table. A name outside the table can still get a path from
 * GetBundlePath when the remote-file-name helper accepts it. IsEffect accepts only table names,
 * "random" and blank input.
 */
namespace HardwarePlugin.Boards.PriviLio
{
    /// <summary>
    /// 音效名常量 + 合法集合 + bundle 路径映射。
    /// </summary>
    public static class PriviLioAudioEffectNames
    {
        public const string Random = "random";
        public const string Naughty = "naughty";
        public const string Clap = "clap";
        public const string Embarrassed = "embarrassed";
        public const string Correct = "correct";
        public const string Error = "error";
        public const string Question = "question";
        public const string Like = "like";
        public const string Goodbye = "goodbye";
        public const string Kiss = "kiss";
        public const string Go = "go";
        public const string Celebrate = "celebrate";
        public const string Sleep = "sleep";
        public const string Shy = "shy";
        public const string Dizzy = "dizzy";
        public const string Crying = "crying";
        public const string Scared = "scared";
        public const string Highfive = "highfive";
        public const string Tired = "tired";
        public const string RecordStart = "record_start";
        public const string RecordEnd = "record_end";

        /// <summary>
        /// Holds the eighteen table entries; "random", "record_start" and "record_end" are not
        /// included.
        /// </summary>
        public static readonly string[] AllEffects = new[]
        {
            Naughty, Clap, Embarrassed, Correct, Error, Question, Like,
            Goodbye, Kiss, Go, Celebrate, Sleep, Shy, Dizzy, Crying,
            Scared, Highfive, Tired
        };

        public static bool IsEffect(string name)
        {
            // Null, empty or whitespace-only input counts as a valid effect, the same as "random".
            if (string.IsNullOrWhiteSpace(name))
                return true;
            var key = name.Trim().ToLowerInvariant();
            // "random" is not in the table, so it is matched by name before the lookup;
            // "record_start" and "record_end" are in neither and return false.
            if (key == Random)
                return true;
            return GetChineseName(key) != null;
        }

        public static string GetBundlePath(string effectName)
        {
            // Known names map to the bundled file regardless of case or padding, e.g. " Clap " →
            // audio/privilio/effect/鼓掌.wav.
            var key = effectName?.Trim().ToLowerInvariant();
            // A null key falls through the switch to its default, so null input goes on to the
            // blank check below.
            var chineseName = GetChineseName(key);
            if (chineseName != null)
                return "audio/privilio/effect/" + chineseName + ".wav";
            if (string.IsNullOrWhiteSpace(effectName))
                return null;
            // Unknown names keep their original case and are only trimmed; "random" also takes
            // this route because the table lacks it. When the helper returns null, so does this
            // method.
            var safeFileName = PriviLioResourcePathUtil.EnsureSafeRemoteFileName(effectName.Trim(), ".wav");
            return safeFileName == null ? null : "audio/privilio/effect/" + safeFileName;
        }

        private static string GetChineseName(string effectName)
        {
            // Matching is exact on the key, so callers must trim and lower-case it first.
            switch (effectName)
            {
                case Naughty: return "调皮";
                case Clap: return "鼓掌";
                case Embarrassed: return "尴尬";
                case Correct: return "正确";
                case Error: return "错误";
                case Question: return "疑问";
                case Like: return "点赞";
                case Goodbye: return "再见";
                case Kiss: return "亲亲";
                case Go: return "加油";
                case Celebrate: return "庆祝";
                case Sleep: return "睡觉";
                case Shy: return "害羞";
                case Dizzy: return "晕了";
                case Crying: return "大哭";
                case Scared: return "惊恐";
                case Highfive: return "击掌";
                case Tired: return "低落";
                default: return null;
            }
        }
    }
}
