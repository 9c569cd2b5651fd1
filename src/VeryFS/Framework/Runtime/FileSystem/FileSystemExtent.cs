using System.Collections.Generic;
using System.IO;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// The app's file store, where a file is held as one or more blocks on disk. Here each file is
    /// one block: the whole file at its path.
    /// </summary>
    public class FileSystemExtent
    {
        public static readonly FileSystemExtent Instance = new FileSystemExtent();

        /// <summary>List files only.</summary>
        public const int FILES = 1;

        /// <summary>List folders only.</summary>
        public const int DIRECTORIES = 2;

        /// <summary>
        /// The names of the files (<see cref="FILES"/>) or folders (<see cref="DIRECTORIES"/>) or
        /// both (any other value) in a folder; empty when there is no such folder.
        /// </summary>
        public List<string> GetFileOrDirectoryNames(string dirPath, out string path, int kind)
        {
            path = dirPath.Replace('\\', '/');
            var names = new List<string>();
            if (!Directory.Exists(dirPath)) return names;
            if (kind != DIRECTORIES)
            {
                foreach (string file in Directory.GetFiles(dirPath)) names.Add(Path.GetFileName(file));
            }
            if (kind != FILES)
            {
                foreach (string dir in Directory.GetDirectories(dirPath)) names.Add(Path.GetFileName(dir));
            }
            names.Sort(System.StringComparer.Ordinal);
            return names;
        }

        /// <summary>
        /// The blocks of the file at <paramref name="filePath"/> (empty when there is no such file);
        /// <paramref name="path"/> gets the file's path with forward slashes.
        /// </summary>
        public List<BlockItemInfo> GetFileBlocksInfo(string filePath, out string path)
        {
            path = filePath.Replace('\\', '/');
            var items = new List<BlockItemInfo>();
            if (File.Exists(filePath))
            {
                var item = new BlockItemInfo();
                item.BlokInfo.Add(new FileBlock { Path = path, Offset = 0, Length = new FileInfo(filePath).Length });
                items.Add(item);
            }
            return items;
        }

        /// <summary>The file's bytes, read block by block.</summary>
        public byte[] OpenFileFromBlocksInfos(List<FileBlock> blocks)
        {
            using (var output = new MemoryStream())
            {
                foreach (FileBlock block in blocks)
                {
                    using (FileStream input = File.OpenRead(block.Path))
                    {
                        input.Seek(block.Offset, SeekOrigin.Begin);
                        var buffer = new byte[block.Length];
                        int read = input.Read(buffer, 0, buffer.Length);
                        output.Write(buffer, 0, read);
                    }
                }
                return output.ToArray();
            }
        }
    }

    /// <summary>A file of the store: its blocks.</summary>
    public class BlockItemInfo
    {
        public List<FileBlock> BlokInfo { get; } = new List<FileBlock>();
    }

    /// <summary>A block of a stored file: where on disk and how long.</summary>
    public class FileBlock
    {
        public string Path;
        public long Offset;
        public long Length;
    }
}
