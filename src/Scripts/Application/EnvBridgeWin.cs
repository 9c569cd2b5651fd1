using System;
using System.IO;

namespace Scripts.Application
{
    /// <summary>
    /// Edits the Windows user's environment: puts a folder on the user's PATH, so that programs
    /// started later find the tools in it. Elsewhere there is no user environment to write, and
    /// the call answers false.
    /// </summary>
    public static class EnvBridgeWin
    {
        /// <summary>
        /// Appends <paramref name="path"/> to the user's PATH unless it is already there (compared
        /// without case and trailing separators), and tells whether the PATH holds it afterwards.
        /// </summary>
        public static bool AddUserPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !OperatingSystem.IsWindows())
                return false;
            try
            {
                string current = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.User) ?? string.Empty;
                if (Contains(current, path))
                    return true;
                string updated = string.IsNullOrEmpty(current) ? path : current.TrimEnd(Path.PathSeparator) + Path.PathSeparator + path;
                Environment.SetEnvironmentVariable("PATH", updated, EnvironmentVariableTarget.User);
                return Contains(Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.User), path);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool Contains(string pathList, string path)
        {
            if (string.IsNullOrEmpty(pathList))
                return false;
            string wanted = path.TrimEnd('\\', '/');
            foreach (string item in pathList.Split(Path.PathSeparator))
            {
                if (string.Equals(item.Trim().TrimEnd('\\', '/'), wanted, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
    }
}
