/*
 * Stores downloaded plugin resources under persistentDataPath in versioned folders per board and
 * per unit. A static process-wide index maps file names to their absolute paths. The public
 * members cover the whole cycle: build version folder paths, test files against a manifest with
 * IsManifestSatisfied, flag a folder with MarkComplete, register its files with RegisterToIndex,
 * prune sibling folders with CleanupOldVersions, and resolve names with GetLocalPath. Every key,
 * whether it is being stored or looked up, passes through NormalizeLocalFileName. That method
 * rejects anything that is not a single file name and maps .gif to .bytes, so registration and
 * lookup agree. The index ignores case, is never cleared here, and a later registration of the
 * same key replaces the earlier path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace HardwarePlugin.ResourceUpdate
{
    /// <summary>
    /// Walnut插件热更新资源存储与文件名核对
    /// 维护本地索引 Entity.unit.res_name -> 绝对路径
    /// 版本目录结构：
    ///   persistentDataPath/privilio/board/{boardName}/v{resourceVersion}/   — 场景基础资源
    ///   persistentDataPath/privilio/unit/{unitId}/v{unitVersion}/          — 单元资源
    ///   每个版本目录下有 .complete 标记文件，缺失视为不完整
    /// </summary>
    public static class PriviLioResourceStore
    {
        private const string TAG = "[HwResUpdate]";

        private const string RootDirName = "privilio";
        /// <summary>
        /// The marker file is written empty; its presence alone means complete.
        /// </summary>
        private const string CompleteMarkerName = ".complete";

        /// <summary>
        /// 本地索引：Entity.unit.res_name -> 绝对路径
        /// Entity.unit.res_name 约定为带扩展名的完整文件名（如 2.gif / red_white_circle.png）
        /// </summary>
        private static readonly Dictionary<string, string> Index =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>索引中资源总数（调试用）</summary>
        public static int IndexCount
        {
            get { return Index.Count; }
        }

        /// <summary>索引查询回退链：GIF 在本地会转为 .bytes，所以索引里实际登记的是 .bytes 名</summary>
        private static readonly string[] LookupExtensions = { ".png", ".bytes", ".wav", ".jpg", ".jpeg", ".mp3" };

        /// <summary>
        /// board 场景资源根目录（不含版本号段）：privilio/board/{name}/
        /// </summary>
        public static string GetBoardParentDir(string boardName)
        {
            // The board name is sanitized first; a blank name becomes "unknown", so all blank
            // names share one folder.
            return Path.Combine(Application.persistentDataPath, RootDirName, "board", Sanitize(boardName));
        }

        /// <summary>
        /// board 场景资源版本目录：privilio/board/{name}/v{resourceVersion}/
        /// </summary>
        public static string GetBoardVersionDir(string boardName, int resourceVersion)
        {
            // Example: board "desk", version 3 gives persistentDataPath/privilio/board/desk/v3.
            return Path.Combine(GetBoardParentDir(boardName), "v" + resourceVersion);
        }

        /// <summary>
        /// unit 资源根目录（不含版本号段）：privilio/unit/{id}/
        /// </summary>
        public static string GetUnitParentDir(int unitId)
        {
            // The unit id goes in as its decimal text unchanged, e.g. 12 gives privilio/unit/12.
            return Path.Combine(Application.persistentDataPath, RootDirName, "unit", unitId.ToString());
        }

        /// <summary>
        /// unit 资源版本目录：privilio/unit/{id}/v{unitVersion}/
        /// </summary>
        public static string GetUnitVersionDir(int unitId, int unitVersion)
        {
            // Example: unit 12, version 4 gives persistentDataPath/privilio/unit/12/v4.
            return Path.Combine(GetUnitParentDir(unitId), "v" + unitVersion);
        }

        /// <summary>
        /// 将资源下载文件名归一化为本地实际存放的文件名。
        /// GIF 以 .bytes 存放，非法文件名返回 null。
        /// </summary>
        public static string NormalizeLocalFileName(string fileName)
        {
            // Null, empty or whitespace input returns null.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return null;
            }

            // The name is trimmed before checking. Example: " 2.GIF " becomes "2.GIF", which
            // matches .gif ignoring case and becomes "2.bytes". Other names come back trimmed but
            // with their case unchanged.
            string value = fileName.Trim();
            if (!IsSimpleFileName(value))
            {
                return null;
            }

            return value.EndsWith(".gif", StringComparison.OrdinalIgnoreCase)
                ? Path.ChangeExtension(value, ".bytes")
                : value;
        }

        /// <summary>
        /// Accepts only a single path segment: blank, ".", "..", either slash, and any character
        /// the platform forbids in file names are all rejected.
        /// </summary>
        private static bool IsSimpleFileName(string value)
        {
            if (string.IsNullOrWhiteSpace(value) || value == "." || value == ".." ||
                value.IndexOf('/') >= 0 || value.IndexOf('\\') >= 0)
            {
                return false;
            }

            return value.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>判断版本目录是否已标记完整（.complete 存在）</summary>
        public static bool IsComplete(string versionDir)
        {
            // A null or empty folder returns false instead of throwing.
            return !string.IsNullOrEmpty(versionDir) &&
                   File.Exists(Path.Combine(versionDir, CompleteMarkerName));
        }

        /// <summary>标记版本目录完整</summary>
        public static void MarkComplete(string versionDir)
        {
            // Creates the folder if needed. A failure is only logged and the caller is not told,
            // but IsComplete will then keep returning false.
            try
            {
                Directory.CreateDirectory(versionDir);
                File.WriteAllText(Path.Combine(versionDir, CompleteMarkerName), string.Empty);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"{TAG} MarkComplete failed: {versionDir}, error={e.Message}");
            }
        }

        /// <summary>
        /// 检查文件是否存在且大小正确（expectedSize 不大于 0 时只检查存在）
        /// </summary>
        public static bool IsFileValid(string filePath, long expectedSize)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath)) return false;
            // A size of zero or less means only existence is checked.
            if (expectedSize <= 0) return true;
            try
            {
                FileInfo info = new FileInfo(filePath);
                return info.Length == expectedSize;
            }
            catch
            {
                // Any error reading the file length counts as invalid.
                return false;
            }
        }

        /// <summary>
        /// 检查版本目录下所有资源是否到位且大小一致
        /// </summary>
        public static bool IsManifestSatisfied(string versionDir, IList<PriviLioResourceItem> items)
        {
            // A null or empty manifest is satisfied even when the folder does not exist.
            if (items == null || items.Count == 0) return true;
            if (string.IsNullOrEmpty(versionDir) || !Directory.Exists(versionDir)) return false;

            for (int i = 0; i < items.Count; i++)
            {
                PriviLioResourceItem it = items[i];
                // Null items and items whose IsValid is false are skipped and do not affect the
                // result.
                if (it == null || !it.IsValid) continue;
                string localFileName = NormalizeLocalFileName(it.FileName);
                // An unusable name fails the whole manifest, whereas RegisterToIndex only skips
                // it.
                if (localFileName == null) return false;
                string path = Path.Combine(versionDir, localFileName);
                if (!IsFileValid(path, it.FileSize)) return false;
            }
            return true;
        }

        /// <summary>
        /// 把下载好的文件登记到索引（key = Entity 里的 file_name）
        /// </summary>
        public static void RegisterToIndex(string versionDir, IList<PriviLioResourceItem> items)
        {
            if (string.IsNullOrEmpty(versionDir) || items == null) return;
            for (int i = 0; i < items.Count; i++)
            {
                PriviLioResourceItem it = items[i];
                // Blank file names are skipped with no log; IsValid is not checked here.
                if (it == null || string.IsNullOrWhiteSpace(it.FileName)) continue;
                string localFileName = NormalizeLocalFileName(it.FileName);
                if (localFileName == null)
                {
                    Debug.LogWarning($"{TAG} index skip (invalid file name): {it.FileName}");
                    continue;
                }
                string path = Path.Combine(versionDir, localFileName);
                // Only files present on disk are indexed; missing ones are logged and left out.
                if (File.Exists(path))
                {
                    // ① 本地文件名
                    RegisterIndexAlias(localFileName, path);
                    // Example: FileName "2.gif" is stored as "2.bytes" with extension ".bytes". An
                    // Id of "abc" then registers "abc.bytes", while a Name of "flag.png" keeps its
                    // own extension as the key "flag.png".
                    string extension = Path.GetExtension(localFileName);
                    // ② 资源 ID
                    RegisterIndexAliasWithExtension(it.Id, extension, path);
                    // ③ 资源原名
                    RegisterIndexAliasWithExtension(it.Name, extension, path);
                    Debug.Log($"{TAG} index += {localFileName} -> {path}");
                }
                else
                {
                    Debug.LogWarning($"{TAG} index skip (file missing): {path}");
                }
            }
        }

        /// <summary>
        /// 查询索引（Entity.unit.res_name）。
        /// 约定：res_name 应是带扩展名的完整文件名，如 "2.gif"、"red_white_circle.png"。
        /// 找不到返回 null。
        /// </summary>
        public static string GetLocalPath(string fileName)
        {
            // The lookup key is normalized the same way as during registration, so asking for
            // "2.gif" finds the "2.bytes" entry.
            if (string.IsNullOrWhiteSpace(fileName)) return null;
            string key = NormalizeLocalFileName(fileName.Trim());
            if (key == null) return null;
            // The indexed path is checked on disk again, so an entry whose file was deleted yields
            // null and not a dead path.
            string resolved = TryGetExistingIndexedPath(key);
            if (!string.IsNullOrEmpty(resolved)) return resolved;

            // 兜底：只传名字没扩展名时，按常见扩展顺序匹配
            if (!Path.HasExtension(key))
            {
                // Extensions are tried in LookupExtensions order, so "star" resolves to star.png
                // before star.bytes when both are indexed.
                for (int i = 0; i < LookupExtensions.Length; i++)
                {
                    resolved = TryGetExistingIndexedPath(key + LookupExtensions[i]);
                    if (!string.IsNullOrEmpty(resolved)) return resolved;
                }
            }

            return null;
        }

        /// <summary>
        /// 为后端字段登记跨扩展名别名：只有不带扩展名时才补当前扩展名。
        /// </summary>
        private static void RegisterIndexAliasWithExtension(string alias, string extension, string absolutePath)
        {
            if (string.IsNullOrWhiteSpace(alias)) return;
            string key = NormalizeLocalFileName(alias.Trim());
            if (key == null) return;
            // An alias that already has an extension keeps it after normalization; otherwise the
            // stored file's extension is appended. A blank extension adds nothing.
            if (Path.HasExtension(key))
            {
                RegisterIndexAlias(key, absolutePath);
            }
            else if (!string.IsNullOrEmpty(extension))
            {
                RegisterIndexAlias(key + extension, absolutePath);
            }
        }

        /// <summary>
        /// 向索引登记一个查询键（key 应为带扩展名的完整文件名）
        /// 同一资源可能被多个字段引用，登记多个 key 指向同一绝对路径
        /// </summary>
        private static void RegisterIndexAlias(string key, string absolutePath)
        {
            if (string.IsNullOrWhiteSpace(key) || string.IsNullOrEmpty(absolutePath)) return;
            // Normalizing an already normalized key leaves it unchanged, so every stored key has
            // the form GetLocalPath looks up.
            string normalizedKey = NormalizeLocalFileName(key.Trim());
            if (normalizedKey == null) return;
            // The indexer overwrites, so when two items share an Id, Name or file name, the last
            // one registered wins.
            Index[normalizedKey] = absolutePath;
        }

        private static string TryGetExistingIndexedPath(string key)
        {
            string path;
            if (!string.IsNullOrEmpty(key) && Index.TryGetValue(key, out path) && File.Exists(path))
            {
                return path;
            }
            return null;
        }

        // ==================== 清理旧版本资源目录 ====================

        /// <summary>
        /// 清理 parentDir 下除 keepVersionDir 之外的所有版本子目录（v{N} 旧版本）
        /// keepVersionDir 形如 privilio/board/{name}/v{N}，parentDir 是其父目录
        /// </summary>
        public static void CleanupOldVersions(string parentDir, string keepVersionDir)
        {
            if (string.IsNullOrEmpty(parentDir) || !Directory.Exists(parentDir)) return;

            // Full paths are compared so that relative and absolute forms of the folder to keep
            // still match. A null or empty keep value deletes every subfolder.
            string keepFull = string.IsNullOrEmpty(keepVersionDir) ? null : Path.GetFullPath(keepVersionDir);

            string[] dirs;
            try
            {
                dirs = Directory.GetDirectories(parentDir);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"{TAG} CleanupOldVersions list failed: {parentDir}, error={e.Message}");
                return;
            }

            foreach (string dir in dirs)
            {
                // The comparison ignores case.
                if (keepFull != null && string.Equals(Path.GetFullPath(dir), keepFull, StringComparison.OrdinalIgnoreCase))
                    continue;

                try
                {
                    // Every other subfolder is deleted recursively, whether or not it is named
                    // v{N}. Each failure is logged and the loop moves on.
                    Directory.Delete(dir, true);
                    Debug.Log($"{TAG} removed old version dir: {dir}");
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"{TAG} remove old version dir failed: {dir}, error={e.Message}");
                }
            }
        }

        /// <summary>
        /// 路径安全化：去掉首尾空白，替换文件名非法字符，避免写出非法路径
        /// </summary>
        private static string Sanitize(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return "unknown";
            string s = name.Trim();
            char[] invalid = Path.GetInvalidFileNameChars();
            for (int i = 0; i < invalid.Length; i++)
            {
                // Each forbidden character becomes '_', e.g. "a/b" becomes "a_b".
                s = s.Replace(invalid[i], '_');
            }
            return s;
        }
    }
}
