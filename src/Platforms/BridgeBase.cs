using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Platforms
{
    /// <summary>
    /// What the app asks of the platform it runs on: file dialogs and the device's memory and
    /// storage. This base answers for a plain desktop process; platforms override what differs.
    /// </summary>
    public class BridgeBase
    {
        /// <summary>
        /// Asks the user for files to open; <paramref name="extensions"/> as built by
        /// <see cref="PlatformUtils.BuildExtensionStr"/>. Gives the chosen paths (none if cancelled).
        /// </summary>
        public virtual string[] OpenFileBrowser(string title, string directory, string extensions, bool multiselect)
        {
            string[] chosen = new string[0];
            SFB.StandaloneFileBrowser.OpenFilePanelAsync(title, directory, ToFilters(extensions), multiselect, paths =>
            {
                chosen = paths ?? new string[0];
            });
            return chosen;
        }

        /// <summary>
        /// Asks the user where to save a file of one of <paramref name="extensions"/>. Gives the
        /// chosen path as the only entry (none if cancelled).
        /// </summary>
        public virtual string[] SaveFileBrowser(string title, string directory, string extensions, bool multiselect)
        {
            string chosen = string.Empty;
            SFB.StandaloneFileBrowser.SaveFilePanelAsync(title, directory, string.Empty, ToFilters(extensions), path =>
            {
                chosen = path ?? string.Empty;
            });
            return string.IsNullOrEmpty(chosen) ? new string[0] : new[] { chosen };
        }

        /// <summary>The memory still available to the process, in bytes.</summary>
        public virtual long GetAvaiableMemorySize()
        {
            GCMemoryInfo info = GC.GetGCMemoryInfo();
            return Math.Max(0L, info.TotalAvailableMemoryBytes - info.MemoryLoadBytes);
        }

        /// <summary>The size of the drive the app runs from, in bytes (0 if unknown).</summary>
        public virtual long GetTotalStorageSize()
        {
            DriveInfo drive = AppDrive();
            return drive != null ? drive.TotalSize : 0L;
        }

        /// <summary>The free space of the drive the app runs from, in bytes (0 if unknown).</summary>
        public virtual long GetFreeStorageSize()
        {
            DriveInfo drive = AppDrive();
            return drive != null ? drive.AvailableFreeSpace : 0L;
        }

        private static DriveInfo AppDrive()
        {
            try
            {
                string root = Path.GetPathRoot(AppContext.BaseDirectory);
                return string.IsNullOrEmpty(root) ? null : new DriveInfo(root);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static SFB.ExtensionFilter[] ToFilters(string extensions)
        {
            List<string> list = PlatformUtils.SplitExtensionStr(extensions);
            if (list.Count == 0)
            {
                return new SFB.ExtensionFilter[0];
            }
            return list.Select(e => new SFB.ExtensionFilter(e, e)).ToArray();
        }
    }
}
