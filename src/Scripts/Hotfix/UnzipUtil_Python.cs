using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json.Linq;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>Zip archives of code projects: files (name → text) to an archive and back into one on disk.</summary>
    public static class UnzipUtil_Python
    {
        /// <summary>
        /// An in-memory zip of <paramref name="files"/> (entry name → UTF-8 text), each under
        /// <paramref name="rootDir"/> when one is given.
        /// </summary>
        public static FSTask<byte[]> GetArchiveZipBuffer(Dictionary<string, string> files, string rootDir)
        {
            using (var stream = new MemoryStream())
            {
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    if (files != null)
                    {
                        foreach (var kv in files)
                        {
                            WriteEntry(archive, EntryName(rootDir, kv.Key), kv.Value);
                        }
                    }
                }
                return FSTask.FromResult(stream.ToArray());
            }
        }

        /// <summary>
        /// Writes each property of <paramref name="files"/> (entry name → text) into the zip at
        /// <paramref name="zipPath"/>, replacing entries of the same name and making the archive if
        /// there is none. False when there is no path or the archive cannot be written.
        /// </summary>
        public static FSTask<bool> WriteFilesToZip(JObject files, string zipPath)
        {
            if (string.IsNullOrEmpty(zipPath) || files == null)
            {
                return FSTask.FromResult(false);
            }
            try
            {
                string dir = Path.GetDirectoryName(zipPath);
                if (!string.IsNullOrEmpty(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                using (var archive = ZipFile.Open(zipPath, File.Exists(zipPath) ? ZipArchiveMode.Update : ZipArchiveMode.Create))
                {
                    foreach (var property in files.Properties())
                    {
                        if (archive.Mode == ZipArchiveMode.Update)
                        {
                            archive.GetEntry(property.Name)?.Delete();
                        }
                        WriteEntry(archive, property.Name, property.Value.Type == JTokenType.String ? (string)property.Value : property.Value.ToString());
                    }
                }
                return FSTask.FromResult(true);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError($"WriteFilesToZip {zipPath}: {e.Message}");
                return FSTask.FromResult(false);
            }
        }

        private static string EntryName(string rootDir, string name)
        {
            name = (name ?? string.Empty).Replace('\\', '/').TrimStart('/');
            if (string.IsNullOrEmpty(rootDir))
            {
                return name;
            }
            return rootDir.Replace('\\', '/').TrimEnd('/') + "/" + name;
        }

        private static void WriteEntry(ZipArchive archive, string name, string text)
        {
            ZipArchiveEntry entry = archive.CreateEntry(name);
            using (var writer = new StreamWriter(entry.Open(), new UTF8Encoding(false)))
            {
                writer.Write(text ?? string.Empty);
            }
        }
    }
}
