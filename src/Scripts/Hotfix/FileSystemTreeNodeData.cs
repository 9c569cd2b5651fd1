/*
 * Holds a tree node's file or folder info together with its long-press gesture state. Setting info
 * also refreshes isFolder and showName, so both always match it. Dispose releases the gesture.
 */
using FairyGUI;
using System.IO;

namespace Scripts.Hotfix
{
    using FairyGUI;
    using System;
    using System.IO;
    using UnityEngine;

    // 文件系统树数据
    public class FileSystemTreeNodeData : IDisposable
    {
        public LongPressGesture longPressGesture;
        public bool isLongPressed;
        public bool isDefaultFolder;

        private FileSystemInfo _info;

        public FileSystemInfo info
        {
            get => _info;
            set
            {
                _info = value;
                isFolder = _info is DirectoryInfo;
                // showName keeps the extension, e.g. "main.py", whereas nameWithoutExtension gives
                // "main".
                showName = Path.GetFileName(_info.FullName);
            }
        }
        
        public string showName { get; private set; }

        public bool isFolder { get; private set; }

        public string nameWithoutExtension => Path.GetFileNameWithoutExtension(info.FullName);

        public FileInfo fileInfo => info as FileInfo;

        /// <summary>
        /// For a file this is the parent folder, so DirectoryFullName is always the folder that
        /// contains the entry.
        /// </summary>
        public DirectoryInfo directoryInfo => isFolder ? info as DirectoryInfo : (info as FileInfo).Directory; 
        
        public string FullName => this.info.FullName;

        public string DirectoryFullName => this.directoryInfo.FullName;

        public FileSystemTreeNodeData(FileSystemInfo info)
        {
            this.info = info;
        }

        public void Dispose()
        {
            longPressGesture?.Dispose();
            longPressGesture = null;
        }
    }
}
