/*
 * Turns a picture name into a bundle asset path under the pic folder. Known names map to fixed
 * English file names ending in .png. Any other name is used as a file name after the safety check,
 * with .png added if it has no extension. A blank name or a rejected name gives null.
 */
using System.Collections.Generic;

namespace HardwarePlugin.Boards.PriviLio
{
    public static class PriviLioPictureNames
    {
        private const string BundleRoot = "texture/hardwareplugin/privilio/pic/";

        private static readonly Dictionary<string, string> PictureMap = new Dictionary<string, string>
        {
            { "开心", "happy" },
            { "微笑", "smile" },
            { "调皮", "naughty" },
            { "糗大了", "fool" },
            { "无语", "speechless" },
            { "疑问", "query" },
            { "难过", "sad" },
            { "亲亲", "kiss" },
            { "吃惊", "amazing" },
            { "石头", "st" },
            { "剪刀", "jd" },
            { "布", "bu" },
            { "Fist", "st" },
            { "Two", "jd" },
            { "Five", "bu" }
        };

        public static string GetBundlePath(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;

            string trimmed = name.Trim();
            // Chinese and English gesture names share files; "Fist" and "石头" both give
            // texture/hardwareplugin/privilio/pic/st.png.
            if (PictureMap.TryGetValue(trimmed, out string enName))
                return BundleRoot + enName + ".png";

            // For example, "photo" gives .../pic/photo.png, "photo.jpg" keeps its extension, and
            // "a/b" is rejected and returns null.
            string safeRemoteName = PriviLioResourcePathUtil.EnsureSafeRemoteFileName(trimmed, ".png");
            return safeRemoteName == null ? null : BundleRoot + safeRemoteName;
        }
    }
}
