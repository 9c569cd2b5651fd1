/*
 * Command objects that create, delete, move and rename files or folders. Each wraps a
 * FileSystemOperationUtils call and has an Undo that reverses it, and each treats a path without
 * an extension as a folder. A status flag records whether the last Execute succeeded, so Undo acts
 * only after a success. Execute on create, move and rename does nothing while the flag is set. The
 * callback receives the new flag value only when the operation or its reversal succeeds.
 */
using System;
using System.IO;
using UnityEngine;

namespace Scripts.Hotfix
{
    // 创建文件命令
    public class CreateFileSystemCommand : IFileSystemCommand
    {
        private string path;
        private bool isFolder;
        private bool created;
        private Action<bool, string> callback;

        public CreateFileSystemCommand(string path, Action<bool, string> callback)
        {
            this.path = path;
            // Folder detection uses the extension only: "a/b" is a folder, while "a/b.py" and a
            // folder named "v1.2" are both treated as files.
            this.isFolder = !Path.HasExtension(path);
            this.callback = callback;
        }

        public void Execute()
        {
            if (!created) 
            {
                // Creation fails and leaves created false when the path already exists, so a later
                // Redo tries again.
                created = FileSystemOperationUtils.CreateFileOrFolder(path, isFolder);
                if (created) 
                { 
                    callback?.Invoke(created, path); 
                }
                Debug.Log($"[Tree CMD] Create Rest: {created}.  {path}");
            }
        }

        public void Undo()
        {
            if (created)
            {
                // The flag turns false only when the delete succeeds, so a failed undo leaves the
                // command still undoable.
                created = !FileSystemOperationUtils.UndoCreateFileOrFolder(path, isFolder);
                if (!created)
                {
                    callback?.Invoke(created, path);
                }
                Debug.Log($"[Tree CMD] Undo Create Rest: {!created}.  {path}");
            }
        }
    }


    // 删除文件命令
    public class DeleteFileSystemCommand : IFileSystemCommand
    {
        private string path;
        private bool isFolder;
        /// <summary>
        /// Copy of the deleted file's bytes for Undo. It stays null for folders and for files other
        /// than .txt and .py, whose contents DeleteFileOrFolder does not read.
        /// </summary>
        private byte[] bytes;
        private bool deleted;
        private Action<bool, string> callback;
        

        public DeleteFileSystemCommand(string path, Action<bool, string> callback = null)
        {
            this.path = path;
            this.isFolder = !Path.HasExtension(path);
            this.callback = callback;
        }

        public void Execute()
        {
            // 执行删除文件操作
            deleted = FileSystemOperationUtils.DeleteFileOrFolder(path, isFolder, out var contents);
            if (deleted)
            {
                // 保存旧文件数据
                if (contents != null && contents.Length > 0)
                {                   
                    // The bytes are copied into the command's own array before the callback runs.
                    bytes = new byte[contents.Length];
                    Array.Copy(contents, bytes, contents.Length);
                }
                callback?.Invoke(deleted, path);
            }
            Debug.Log("[Tree CMD] Delete: " + path);
        }

        public void Undo()
        {
            if (deleted)
            {
                // Undo recreates the path and, for .txt and .py files, writes the saved bytes
                // back. Other files come back empty, and folders come back without their contents.
                deleted = !FileSystemOperationUtils.UndoDeleteFileOrFolder(path, isFolder, bytes);
                if (!deleted)
                {
                    callback?.Invoke(deleted, path);
                }
                Debug.Log("[Tree CMD] Undo Delete: " + path);
            }
        }
    }


    // 移动文件命令
    public class MoveFileSystemCommand : IFileSystemCommand
    {
        private string sourcePath;
        private string destPath;
        /// <summary>
        /// The destination actually used, chosen at Execute time. It may carry a numeric suffix
        /// when the name is already taken in the destination directory.
        /// </summary>
        private string restPath;
        private bool isFolder;
        private bool moved;
        private Action<bool, string, string> callback;

        public MoveFileSystemCommand(string sourcePath, string destPath, Action<bool, string, string> callback = null)
        {
            this.sourcePath = sourcePath;
            this.destPath = destPath;
            this.isFolder = !Path.HasExtension(sourcePath);
            this.callback = callback;
           
        }

        public void Execute()
        {
            if (!moved)
            {
                // 执行移动文件操作
                restPath = FileSystemOperationUtils.GetNewPathByDestDirectory(sourcePath, destPath, isFolder);
                moved = FileSystemOperationUtils.MoveFileOrFolder(sourcePath, restPath, isFolder);
                if (moved)
                {
                    callback?.Invoke(moved, sourcePath, restPath);
                }
                Debug.Log($"[Tree CMD] Move Rest: {moved}. {sourcePath} -> {restPath}");
            }
        }

        public void Undo()
        {
            if (moved)
            {
                // Undo moves back from restPath, so it uses the name actually taken rather than
                // destPath.
                moved = !FileSystemOperationUtils.MoveFileOrFolder(restPath, sourcePath, isFolder);
                if (!moved)
                {
                    callback?.Invoke(moved, restPath, sourcePath);
                }
                Debug.Log($"[Tree CMD] Undo Move Rest: {!moved}. {sourcePath} -> {restPath}");
            }
        }
    }


    // 重命名文件命令
    public class RenameFileSystemCommand : IFileSystemCommand
    {
        private string sourcePath;
        private string destPath;
        private bool isFolder;
        private bool renamed;
        private Action<bool, string, string> callback;

        public RenameFileSystemCommand(string sourcePath, string destPath, Action<bool, string, string> callback = null)
        {
            this.sourcePath = sourcePath;
            this.destPath = destPath;
            this.isFolder = !Path.HasExtension(sourcePath);
            this.callback = callback;
        }

        public void Execute()
        {
            if (!renamed)
            {
                // 执行重命名文件操作
                renamed = FileSystemOperationUtils.RenameFileOrFolder(sourcePath, destPath, isFolder);
                if (renamed)
                {
                    callback?.Invoke(renamed, sourcePath, destPath);
                }
                Debug.Log($"[Tree CMD] Rename Rest: {renamed}. {sourcePath} -> {destPath}");
            }
        }

        public void Undo()
        {
            if (renamed)
            {
                renamed = !FileSystemOperationUtils.RenameFileOrFolder(destPath, sourcePath, isFolder);
                if (!renamed)
                {
                    callback?.Invoke(renamed, destPath, sourcePath);
                }
                Debug.Log($"[Tree CMD] Undo Rename: {!renamed}. {sourcePath} -> {destPath}");
            }
        }
    }
}
