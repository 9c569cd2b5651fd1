/*
 * Carries the settings for building a file tree, namely the free-creation flag, the root folder,
 * the path where depth traversal starts, and names to hide, as public fields.
 */
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 构建文件树传入参数
    /// </summary>
    public class FileTreeParams
    {
        public bool isFreeCreation = false;          // 是否自由创作选择
        public string rootDirPath = "";              // 文件树根路径
        /// <summary>
        /// Null by default; the constructor sets it to whatever the caller passes, which may also
        /// be null.
        /// </summary>
        public string blackFilePath = null;          // 文件树深度遍历开始路径
        /// <summary>
        /// The constructor never sets this, so it starts empty and callers add to it afterwards.
        /// </summary>
        public List<string> invisibleFilePaths = new List<string>(); //文件树不显示的文件名

        /// <summary>
        /// 构建文件树传入参数
        /// </summary>
        /// <param name="isFreeCreation">是否自由创作选择</param>
        /// <param name="rootPath">文件树根路径</param>
        /// <param name="blackFilePath">文件树深度遍历开始路径</param>
        public FileTreeParams(bool isFreeCreation, string rootPath, string blackFilePath)
        {
            this.isFreeCreation = isFreeCreation;
            this.rootDirPath = rootPath;
            this.blackFilePath = blackFilePath;
        }
    }
}
