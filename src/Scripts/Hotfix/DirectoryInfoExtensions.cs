using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Scripts.Hotfix
{
    /// <summary>Directory listing helpers of the IDE screens.</summary>
    public static class DirectoryInfoExtensions
    {
        /// <summary>
        /// The files of <paramref name="directory"/> whose names match <paramref name="pattern"/>,
        /// in name order (ordinal). A missing directory gives none.
        /// </summary>
        public static IEnumerable<FileInfo> GetFilesByNameOrder(this DirectoryInfo directory, Regex pattern)
        {
            if (directory == null || !directory.Exists)
            {
                return Enumerable.Empty<FileInfo>();
            }
            return directory.GetFiles()
                .Where(file => pattern == null || pattern.IsMatch(file.Name))
                .OrderBy(file => file.Name, StringComparer.Ordinal)
                .ToList();
        }
    }
}
