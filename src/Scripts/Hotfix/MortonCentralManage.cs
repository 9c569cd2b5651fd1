using System;
using System.IO;
using System.IO.Compression;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Fetches and unpacks the resources of a course unit into its root folder
    /// (<see cref="UnitPathUtils.GetRootPath"/>). A file manifest is a JSON array of objects with
    /// "path" (relative to the unit root) and "url".
    /// </summary>
    public class MortonCentralManage
    {
        public static MortonCentralManage Instance { get; } = new MortonCentralManage();

        /// <summary>
        /// Unpacks a unit's package (a zip at a local path or a url) into the unit root and gives
        /// the root, or null when the package can't be had.
        /// </summary>
        public async FSTask<string> LoadUnitResource(int subjectId, int unitId, string packPath)
        {
            var root = UnitPathUtils.GetRootPath(subjectId, unitId);
            byte[] bytes = null;
            if (File.Exists(packPath))
            {
                bytes = File.ReadAllBytes(packPath);
            }
            else if (!string.IsNullOrEmpty(packPath))
            {
                bytes = await Fetch(packPath);
            }
            if (bytes == null)
            {
                return null;
            }
            try
            {
                Directory.CreateDirectory(root);
                using (var archive = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
                {
                    archive.ExtractToDirectory(root, true);
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"[Morton] unpack {packPath} failed: {e.Message}");
                return null;
            }
            return root;
        }

        /// <summary>
        /// Downloads every file of the unit's manifest into the unit root, reporting
        /// (progress, files done, file count, extract rate, extracting) after each file.
        /// </summary>
        public async FSTask FullDownloadUnit(int subjectId, int templateId, int levelId, int unitId,
            Action<float, int, int, float, bool> onProgress, bool force, string fileManifestJson = null,
            Action<float, int, int, float, bool> progressCB = null)
        {
            var root = UnitPathUtils.GetRootPath(subjectId, unitId);
            Directory.CreateDirectory(root);
            var files = ReadManifest(fileManifestJson);
            int total = files == null ? 0 : files.Count;
            for (int i = 0; i < total; i++)
            {
                var entry = files[i];
                string rel = entry.ReadString("path");
                string url = entry.ReadString("url");
                if (string.IsNullOrEmpty(rel) || string.IsNullOrEmpty(url))
                {
                    continue;
                }
                var target = Path.Combine(root, rel);
                if (!force && File.Exists(target))
                {
                    continue;
                }
                var bytes = await Fetch(url);
                if (bytes != null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.WriteAllBytes(target, bytes);
                }
                float progress = (i + 1) / (float)total;
                onProgress?.Invoke(progress, i + 1, total, 0f, false);
                progressCB?.Invoke(progress, i + 1, total, 0f, false);
            }
            onProgress?.Invoke(1f, total, total, 1f, false);
            progressCB?.Invoke(1f, total, total, 1f, false);
        }

        /// <summary>True when every file of the manifest is in the unit root (an empty manifest
        /// asks for the root folder only).</summary>
        public bool CheckIntegrity(int subjectId, int unitId, string fileManifestJson)
        {
            var root = UnitPathUtils.GetRootPath(subjectId, unitId);
            if (!Directory.Exists(root))
            {
                return false;
            }
            var files = ReadManifest(fileManifestJson);
            if (files == null)
            {
                return true;
            }
            for (int i = 0; i < files.Count; i++)
            {
                string rel = files[i].ReadString("path");
                if (!string.IsNullOrEmpty(rel) && !File.Exists(Path.Combine(root, rel)))
                {
                    return false;
                }
            }
            return true;
        }

        private static JsonData ReadManifest(string fileManifestJson)
        {
            if (string.IsNullOrEmpty(fileManifestJson))
            {
                return null;
            }
            try
            {
                var data = JsonMapper.ToObject(fileManifestJson);
                return data != null && data.IsArray ? data : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static async FSTask<byte[]> Fetch(string url)
        {
            var result = await HttpRequest.Instance.AsyncRequest(url);
            return result?.handler?.data;
        }
    }
}
