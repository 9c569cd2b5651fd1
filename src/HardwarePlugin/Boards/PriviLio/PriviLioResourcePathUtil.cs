/*
 * Normalises file names for resource paths. EnsureExtension adds a default extension only when the
 * name has none. EnsureSafeRemoteFileName first rejects dot names, path separators and characters
 * invalid in file names by returning null. Both return blank input unchanged rather than null.
 */
using System;
using System.IO;

namespace HardwarePlugin.Boards.PriviLio
{
    public static class PriviLioResourcePathUtil
    {
        public static string EnsureExtension(string fileName, string defaultExt)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                return fileName;

            string trimmed = fileName.Trim();
            // Path.HasExtension treats any dot-suffix as an extension, so "v1.2" is returned
            // without the default being added.
            if (Path.HasExtension(trimmed))
                return trimmed;

            if (string.IsNullOrEmpty(defaultExt))
                return trimmed;

            // The extension may be given with or without the dot: both "png" and ".png" turn "x"
            // into "x.png".
            return defaultExt.StartsWith(".", StringComparison.Ordinal) ? trimmed + defaultExt : trimmed + "." + defaultExt;
        }

        public static string EnsureSafeRemoteFileName(string name, string defaultExt)
        {
            if (string.IsNullOrWhiteSpace(name))
                return name;

            string trimmed = name.Trim();
            // Returning null for "." and "..", or for any separator, keeps the name within the
            // bundle root it is appended to.
            if (trimmed == "." || trimmed == ".." || trimmed.IndexOf('/') >= 0 || trimmed.IndexOf('\\') >= 0)
                return null;
            // The invalid character set comes from the running platform, so acceptance can differ
            // between platforms.
            if (trimmed.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return null;

            return EnsureExtension(trimmed, defaultExt);
        }
    }
}
