/*
 * Static helpers that carry out the file system work behind the tree commands. They cover create,
 * delete with saved contents, restore, move and rename, plus clash-free naming, extension-based
 * file typing, and directory hashing and comparison. A private interface has a file and a
 * directory implementation, and GetOptUtils picks one from the caller's isFolder flag, so each
 * public method serves both kinds. Most public operations catch exceptions, log them and return
 * false. GetDirectoryHashString creates a missing directory and hashes it recursively with
 * SHA-256.
 */
using System.Collections.Generic;
using System.IO;

namespace Scripts.Hotfix
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Cryptography;
    using UnityEngine;

    public static class FileSystemOperationUtils
    {
        #region 初始化

        /// <summary>
        /// Entries are lowercase and include the dot, which matches what Path.GetExtension returns
        /// after ToLower.
        /// </summary>
        private static List<string> imgExtensions = new List<string> { ".png", ".jpg", ".bmp", ".gif", ".jpeg" };
        private static List<string> txtExtensions = new List<string> { ".txt" };
        private static List<string> audioExtensions = new List<string>() { ".mp3", ".wav" };

        #endregion

        #region 文件操作接口

        /// <summary>
        /// Shared instances with no state. GetOptUtils returns the directory one for folders and
        /// the file one otherwise.
        /// </summary>
        private static IFileSystemOpt fileOpt = new FileOptUtils();
        private static IFileSystemOpt directoryOpt = new DirectoryOptUtils();

        private static IFileSystemOpt GetOptUtils(bool isFolder)
        {
            return isFolder ? directoryOpt : fileOpt;
        }

        private interface IFileSystemOpt
        {
            bool Exists(string path);
            object Create(string path);
            /// <summary>
            /// Only the directory implementation uses the recursive flag; the file implementation
            /// ignores it.
            /// </summary>
            void Delete(string path, bool recursive = true);
            bool Move(string sourcePath, string destPath);
            bool Rename(string sourcePath, string destPath);
        }

        private class FileOptUtils : IFileSystemOpt
        {
            public bool Exists(string path) => File.Exists(path);
            /// <summary>
            /// Returns the open FileStream, which CreateFileOrFolder disposes. The directory
            /// version returns a DirectoryInfo.
            /// </summary>
            public object Create(string path) => File.Create(path);
            public void Delete(string path, bool recursive = true) => File.Delete(path);

            /// <summary>
            /// 移动文件，sourcePath 需要绝对路径，destPath 是目录的绝对路径
            /// </summary>
            public bool Move(string sourcePath, string destPath)
            {
                // File.Move needs the full target file path, which callers build with
                // GetNewPathByDestDirectory. An existing target or a missing source throws, and
                // MoveFileOrFolder turns that into false.
                File.Move(sourcePath, destPath);
                return true;
            }

            /// <summary>
            /// 重命名文件，注意，sourcePath, destPath 需要绝对路径
            /// </summary>
            public bool Rename(string sourcePath, string destPath)
            {
                // 检查源文件和目标文件的扩展名是否相同
                string sourceExtension = Path.GetExtension(sourcePath);
                string destExtension = Path.GetExtension(destPath);

                // 如果扩展名不同，应用源文件的扩展名
                if (sourceExtension != destExtension)
                {
                    // 移除目标文件的扩展名（如果有的话）
                    if (!string.IsNullOrEmpty(destExtension))
                    {
                        // Example: a.py renamed to b.txt trims .txt and becomes b.py. Renamed to
                        // plain b, it also becomes b.py with nothing trimmed.
                        destPath = destPath.Substring(0, destPath.Length - destExtension.Length);
                    }
                    // 添加源文件的扩展名
                    destPath += sourceExtension;
                }

                // 移动文件到新路径
                File.Move(sourcePath, destPath);

                return true;
            }
        }

        private class DirectoryOptUtils : IFileSystemOpt
        {
            public bool Exists(string path) => Directory.Exists(path);
            public object Create(string path) => Directory.CreateDirectory(path);
            /// <summary>
            /// Non-recursive by default. DeleteFileOrFolder passes true, while
            /// UndoCreateFileOrFolder passes false, so undoing a folder creation throws and returns
            /// false if the folder is no longer empty.
            /// </summary>
            public void Delete(string path, bool recursive = false) => Directory.Delete(path, recursive);

            /// <summary>
            /// 移动文件夹，sourcePath 需要绝对路径，destPath 是目录的绝对路径
            /// </summary>
            public bool Move(string sourcePath, string destPath)
            {
                // Directory.Move throws when the target directory already exists.
                Directory.Move(sourcePath, destPath);
                return true;
            }

            /// <summary>
            /// 重命名文件夹，注意，sourcePath, destPath 需要绝对路径
            /// </summary>
            public bool Rename(string sourcePath, string destPath)
            {
                // 在Windows上，重命名文件夹时，如果目标文件夹的大小写与原文件夹不同，
                // 则在使用"renderDir -> RenderDir"得到的新文件夹解析出的fullPath会是小写的renderDir，
                // 使用renderDir -> controlDir_1636360128138会得到原有的RenderDir这样就循环了
                // 因此额外创建一个已有文件夹名的时间戳文件夹，进行中转，这么做问题会简单很多
                if (sourcePath.ToLower() == destPath.ToLower())
                {
                    // This branch is also taken for identical paths, in which case the folder is
                    // moved out to the timestamped name and straight back.
                    var trandestPath = destPath + "_" + TimeUtil.GetTimestampMillisecond();
                    Directory.Move(sourcePath, trandestPath);
                    Directory.Move(trandestPath, destPath);
                }
                else
                {
                    Directory.Move(sourcePath, destPath);
                }
                return true;
            }
        }

        #endregion

        #region 公共方法

        /// <summary>
        /// Used when no source path is given. An entry whose name equals the default is always
        /// numbered, so the first new folder becomes "New Folder 1".
        /// </summary>
        private const string cDefaultFolderName = "New Folder";

        private const string cDefaultFileName = "New File.py";

        public static string GetDefaultName(bool isdirectory)
        {
            return isdirectory ? cDefaultFolderName : cDefaultFileName;
        }

        #region 文件操作

        /// <summary>
        /// 创建文件
        /// </summary>
        public static bool CreateFileOrFolder(string path, bool isFolder)
        {
            // Existence is checked only for the chosen kind, so a folder check does not see a file
            // of the same name.
            IFileSystemOpt utils = GetOptUtils(isFolder);
            if (!utils.Exists(path))
            {
                try
                {
                    // 创建文件
                    var result = utils.Create(path);
                    if (result == null) return false;

                    // 如果创建文件是 stream 需要 dispose 清除占用
                    if (!isFolder) (result as FileStream)?.Dispose();
                    return true;
                }
                catch (Exception ex)
                {
                    Debug.LogError("[File System] File creation failed: " + ex.Message);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// 撤销创建文件
        /// </summary>
        public static bool UndoCreateFileOrFolder(string path, bool isFolder)
        {
            IFileSystemOpt utils = GetOptUtils(isFolder);
            if (utils.Exists(path))
            {
                try
                {
                    // 撤销创建文件
                    utils.Delete(path, false);
                    return true;
                }
                catch (Exception ex)
                {
                    Debug.LogError("[File System] Undo file creation failed: " + ex.Message);
                    return false;
                }
            }
            // Returning false when nothing exists at the path keeps CreateFileSystemCommand in its
            // created state.
            return false;
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="contents"></param> 删除文件的时候需要保存文件内容在撤销的时候使用
        public static bool DeleteFileOrFolder(string path, bool isFolder, out byte[] contents)
        {
            // 通过.txt限定删除文件类型，也可以通过isFolder限定，方便以后需求变化
            string extension = Path.GetExtension(path);
            // The extension match is case-sensitive, so .TXT contents are not saved. The read runs
            // before the try, so a read failure propagates to the caller instead of returning
            // false.
            if (extension == ".txt" || extension == ".py")
            {
                contents = File.ReadAllBytes(path);
            }
            else
            {
                contents = null;
            }

            IFileSystemOpt utils = GetOptUtils(isFolder);
            try
            {
                // 删除文件
                utils.Delete(path, true);
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogError("[File System] Delete file failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 撤销删除文件
        /// </summary>
        public static bool UndoDeleteFileOrFolder(string path, bool isFolder, byte[] bytes = null)
        {
            try
            {
                // 创建新文件
                if (CreateFileOrFolder(path, isFolder))
                {
                    if (!isFolder && bytes != null && bytes.Length > 0)
                    {
                        string extension = Path.GetExtension(path);
                        if (extension == ".txt" || extension == ".py")
                        {
                            // Overwrites the empty file that was just created with the saved
                            // contents.
                            File.WriteAllBytes(path, bytes);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogError("[File System] Undo delete file failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 移动文件
        /// </summary>
        public static bool MoveFileOrFolder(string sourcePath, string destPath, bool isFolder)
        {
            try
            {
                // Both implementations either return true or throw, so false comes only from the
                // catch.
                bool result = GetOptUtils(isFolder).Move(sourcePath, destPath);
                return result;
            }
            catch (Exception ex)
            {
                Debug.LogError("[File System] Move file failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 重命名文件
        /// </summary>
        public static bool RenameFileOrFolder(string sourcePath, string destPath, bool isFolder)
        {
            try
            {
                bool result = GetOptUtils(isFolder).Rename(sourcePath, destPath);
                return result;
            }
            catch (Exception ex)
            {
                Debug.LogError("[File System] Rename file failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 获取创建、移动文件的新的文件名(若重名则生成一个不重名的文件名)
        /// </summary>
        public static string GetNewPathByDestDirectory(string sourcePath, string destDir, bool isdirectory, int nextIndex = 1)
        {
            // Builds destDir plus the source name, then appends " N" before the extension until
            // the path is free. nextIndex sets the first number tried.
            var utils = GetOptUtils(isdirectory);
            // 获取文件名
            string defaultName = GetDefaultName(isdirectory);
            string fileName = !string.IsNullOrEmpty(sourcePath) ? Path.GetFileName(sourcePath) : defaultName;

            bool useDefaultName = fileName == defaultName;

            string newFilePath = Path.Combine(destDir, fileName);
            string extension = Path.GetExtension(fileName);
            string nameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);

            // 检查目标文件夹是否存在相同文件名的文件
            while ((useDefaultName && nextIndex == 1) || utils.Exists(newFilePath))
            {
                // Example: a.txt moved into a folder holding a.txt and "a 1.txt" becomes "a
                // 2.txt". A source named "New File.py" is numbered even with no clash, because it
                // matches the default name.
                string newFileName = $"{nameWithoutExtension} {nextIndex++}{extension}";
                newFilePath = Path.Combine(destDir, newFileName);
            }

            return newFilePath;
        }

        public static FileSystemFileType GetFileType(string extension)
        {
            // Checks run in order and match case-insensitively, with the leading dot required.
            // Example: ".JPG" gives Img, "" gives None and ".zip" gives Unknown.
            if (string.IsNullOrEmpty(extension)) return FileSystemFileType.None;
            else if (IsImg(extension)) return FileSystemFileType.Img;
            else if (IsTxt(extension)) return FileSystemFileType.Txt;
            else if (IsAudio(extension)) return FileSystemFileType.Audio;
            else if (IsPython(extension)) return FileSystemFileType.Python;
            else return FileSystemFileType.Unknown;
        }

        public static bool IsImg(string extension) => imgExtensions.Contains(extension?.ToLower());
        public static bool IsTxt(string extension) => txtExtensions.Contains(extension?.ToLower());
        public static bool IsAudio(string extension) => audioExtensions.Contains(extension?.ToLower());
        public static bool IsPython(string extension) => extension?.ToLower() == ".py";

        #endregion

        #region 目录操作

        public static string GetDirectoryHashString(string directoryPath)
        {
            // Creating a missing directory first makes a new path hash as an empty directory
            // instead of throwing.
            if (!Directory.Exists(directoryPath)) Directory.CreateDirectory(directoryPath);

            byte[] hashBytes = GetDirectoryHash(directoryPath);
            // Formats the 32-byte SHA-256 result as 64 lowercase hex characters without dashes.
            string hashString = BitConverter.ToString(hashBytes).Replace("-", "").ToLower();
            return hashString;
        }

        private static byte[] GetDirectoryHash(string directoryPath)
        {
            using (var sha256 = SHA256.Create())
            {
                var hashValues = new List<byte>();

                // Only top-level entries are listed, and subfolders are covered by recursion.
                // Sorting fixes the order so the same tree produces the same input bytes.
                string[] files = Directory.GetFiles(directoryPath, "*", SearchOption.TopDirectoryOnly);
                string[] directories = Directory.GetDirectories(directoryPath, "*", SearchOption.TopDirectoryOnly);

                Array.Sort(files);
                Array.Sort(directories);

                foreach (string file in files)
                {
                    byte[] fileHash = GetFileHash(file);
                    hashValues.AddRange(fileHash);
                    // Each file adds its 32-byte content hash plus the 4-byte string hash of its
                    // relative path, e.g. "/a.txt" for /root/a.txt, so a rename changes the result
                    // too. string.GetHashCode is not guaranteed to match across runtimes, so
                    // compare hashes only from the same runtime.
                    int fileHashCode = file.Remove(0, directoryPath.Length).GetHashCode();
                    byte[] fileHashCodeBytes = BitConverter.GetBytes(fileHashCode);
                    hashValues.AddRange(fileHashCodeBytes);
                }

                foreach (string subDir in directories)
                {
                    // Each subfolder adds its recursive hash plus the hash of its relative name,
                    // so even an empty subfolder changes the result.
                    byte[] subDirHash = GetDirectoryHash(subDir);
                    hashValues.AddRange(subDirHash);
                    int subDirhashCode = subDir.Remove(0, directoryPath.Length).GetHashCode();
                    byte[] subDirHashCodeBytes = BitConverter.GetBytes(subDirhashCode);
                    hashValues.AddRange(subDirHashCodeBytes);
                }

                // The final hash covers the bytes in order: all files first, then all subfolders.
                byte[] directoryHash = sha256.ComputeHash(hashValues.ToArray());
                return directoryHash;
            }
        }

        private static byte[] GetFileHash(string filePath)
        {
            using (var sha256 = SHA256.Create())
            {
                using (var stream = File.OpenRead(filePath))
                {
                    // Streams the file into SHA-256 instead of reading it into memory whole.
                    return sha256.ComputeHash(stream);
                }
            }
        }

        public static bool AreDirectoriesEqual(string dir1, string dir2)
        {
            // 获取目录1和目录2下的所有文件和子目录的路径
            string[] files1 = Directory.GetFiles(dir1, "*", SearchOption.TopDirectoryOnly);
            // Compares only the names of top-level files and subfolders, not their contents or
            // anything deeper. Example: /a holding x.txt and /b holding x.txt are equal even if
            // the two x.txt files differ.
            string[] files2 = Directory.GetFiles(dir2, "*", SearchOption.TopDirectoryOnly);
            string[] subdirectories1 = Directory.GetDirectories(dir1, "*", SearchOption.TopDirectoryOnly);
            string[] subdirectories2 = Directory.GetDirectories(dir2, "*", SearchOption.TopDirectoryOnly);

            // 先对两个目录的文件和子目录路径进行排序
            Array.Sort(files1);
            Array.Sort(files2);
            Array.Sort(subdirectories1);
            Array.Sort(subdirectories2);

            // 首先比较文件数量是否相等
            if (files1.Length != files2.Length || subdirectories1.Length != subdirectories2.Length)
            {
                return false;
            }

            // 比较文件和子目录是否相等
            for (int i = 0; i < files1.Length; i++)
            {
                string file1Path = files1[i];
                // Replace rewrites every occurrence of dir2 in the path, not only the prefix,
                // before the paths are compared.
                string file2Path = files2[i].Replace(dir2, dir1);

                // 比较文件路径是否相等
                if (file1Path != file2Path)
                {
                    return false;
                }
            }

            for (int i = 0; i < subdirectories1.Length; i++)
            {
                string dir1Path = subdirectories1[i];
                string dir2Path = subdirectories2[i].Replace(dir2, dir1);

                // 比较子目录路径是否相等
                if (dir1Path != dir2Path)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #endregion
    }
}
