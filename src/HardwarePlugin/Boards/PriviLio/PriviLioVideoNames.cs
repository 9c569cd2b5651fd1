/*
 * Turns an expression or action name into a video bundle path under video/privilio/, using the
 * same scheme as the picture names but with .bytes. Known names map to fixed English file names.
 * Any other name passes through the shared safety check, which can return null.
 */
using System.Collections.Generic;

namespace HardwarePlugin.Boards.PriviLio
{
    public static class PriviLioVideoNames
    {
        private const string BundleRoot = "video/privilio/";

        private static readonly Dictionary<string, string> VideoMap = new Dictionary<string, string>
        {
            { "平静", "calm" },
            { "微笑", "smile" },
            { "调皮眨眼", "wink" },
            { "疑问", "question" },
            { "害羞", "shy" },
            { "低落", "tired" },
            { "YES", "yes" },
            { "NO", "no" },
            { "点赞", "like" },
            { "鼓掌", "clap" },
            { "左右打量", "look_around" },
            { "倾听中", "listening" },
            { "广播", "broadcast" },
            { "星星眼", "star_eyes" },
            { "晕了", "dizzy" },
            { "尴尬流汗", "awkward" },
            { "得意", "proud" },
            { "唱歌", "sing" },
            { "布", "paper" },
            { "剪刀", "scissors" },
            { "石头", "rock" },
            { "大哭", "cry" },
            { "无辜", "innocent" },
            { "偷笑", "chuckle" },
            { "吐舌头", "tongue" },
            { "害怕", "fear" },
            { "惊吓", "shock" },
            { "感兴趣", "interested" },
            { "生气", "angry" },
            { "困了", "sleepy" },
            { "亲亲", "kiss" },
            { "思考中", "thinking" },
            { "庆祝", "celebrate" },
            { "击掌", "high_five" },
            { "睡觉", "sleep" },
            { "加油", "cheer" },
            { "再见", "goodbye" }
        };

        public static string GetBundlePath(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;

            string trimmed = name.Trim();
            // The two name tables differ, so the same name can lead to different files. "石头" gives
            // video/privilio/rock.bytes here but st.png as a picture, and "疑问" gives
            // question.bytes here but query.png.
            if (VideoMap.TryGetValue(trimmed, out string enName))
                return BundleRoot + enName + ".bytes";

            // For example, "wave" gives video/privilio/wave.bytes, while "face_follow/E1" is
            // rejected for its slash and returns null.
            string safeRemoteName = PriviLioResourcePathUtil.EnsureSafeRemoteFileName(trimmed, ".bytes");
            return safeRemoteName == null ? null : BundleRoot + safeRemoteName;
        }
    }
}
