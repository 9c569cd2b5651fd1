using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using DG.Tweening;
using UnityEngine;
using VeryFS.Framework.Runtime;

namespace VeryFS.Framework.Utility
{
    /// <summary>Small helpers of the app: saved settings, hashes, time texts, delayed calls, start-up timing.</summary>
    public static class UtilityHelper
    {
        private static readonly Dictionary<string, Stopwatch> LogClocks = new Dictionary<string, Stopwatch>();

        /// <summary>Whether a request that timed out logs its host (see <see cref="CalculateHostAddresses"/>).</summary>
        public static bool EnableCalculateAddresses { get; set; }

        // ----- saved settings -----

        public static bool HasKey(string key)
        {
            return PlayerPrefs.HasKey(key);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return PlayerPrefs.GetInt(key, defaultValue);
        }

        public static void SetInt(string key, int value)
        {
            PlayerPrefs.SetInt(key, value);
            PlayerPrefs.Save();
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return PlayerPrefs.GetString(key, defaultValue);
        }

        public static void SetString(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
            PlayerPrefs.Save();
        }

        // ----- texts and hashes -----

        /// <summary>Seconds as "mm:ss", or "h:mm:ss" from an hour on.</summary>
        public static string ConvertTimeToString(int seconds)
        {
            if (seconds < 0)
            {
                seconds = 0;
            }
            int hours = seconds / 3600;
            int minutes = seconds % 3600 / 60;
            int secs = seconds % 60;
            return hours > 0 ? string.Format("{0}:{1:D2}:{2:D2}", hours, minutes, secs) : string.Format("{0:D2}:{1:D2}", minutes, secs);
        }

        /// <summary>The lower-case hex MD5 of the bytes.</summary>
        public static string GetMD5(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(data ?? new byte[0]);
                StringBuilder builder = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    builder.Append(b.ToString("x2"));
                }
                return builder.ToString();
            }
        }

        /// <summary>The lower-case hex MD5 of the text's UTF-8 bytes.</summary>
        public static string GetMD5(string text)
        {
            return GetMD5(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        /// <summary>The file name at the end of a storage URL's path (query and fragment left out).</summary>
        public static string GetOssUrlFileName(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return string.Empty;
            }
            int cut = url.IndexOfAny(new[] { '?', '#' });
            string path = cut >= 0 ? url.Substring(0, cut) : url;
            int slash = path.LastIndexOf('/');
            return slash >= 0 ? path.Substring(slash + 1) : path;
        }

        // ----- actions -----

        /// <summary>Opens a URL with the system.</summary>
        public static void OpenURL(string url)
        {
            UnityEngine.Application.OpenURL(url);
        }

        /// <summary>Calls <paramref name="callback"/> after <paramref name="delay"/> seconds; kill the sequence to cancel.</summary>
        public static Sequence DelayedCall(float delay, Action callback)
        {
            Sequence sequence = DOTween.Sequence();
            sequence.AppendInterval(delay);
            sequence.AppendCallback(() => callback?.Invoke());
            return sequence;
        }

        /// <summary>Brings sound back after the app's audio was interrupted.</summary>
        public static void AudioReactivate()
        {
            AudioModule.PauseMixer(false);
        }

        /// <summary>
        /// Deletes everything inside <paramref name="path"/> (the folder itself stays), keeping the
        /// files whose names end with <paramref name="keepSuffix"/> if one is given. False if the
        /// folder is missing or something could not be deleted.
        /// </summary>
        public static bool DeleteDirectory(string path, string keepSuffix = null)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return false;
            }
            try
            {
                foreach (string file in Directory.GetFiles(path))
                {
                    if (!string.IsNullOrEmpty(keepSuffix) && file.EndsWith(keepSuffix, StringComparison.Ordinal))
                    {
                        continue;
                    }
                    File.Delete(file);
                }
                foreach (string folder in Directory.GetDirectories(path))
                {
                    Directory.Delete(folder, true);
                }
                return true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("[UtilityHelper] DeleteDirectory " + path + ": " + e.Message);
                return false;
            }
        }

        /// <summary>Logs the host of a request that timed out (when <see cref="EnableCalculateAddresses"/>).</summary>
        public static void CalculateHostAddresses(string url)
        {
            if (!EnableCalculateAddresses || string.IsNullOrEmpty(url))
            {
                return;
            }
            Uri uri;
            string host = Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.Host : url;
            UnityEngine.Debug.Log("[UtilityHelper] request to host " + host + " timed out");
        }

        // ----- start-up timing -----

        /// <summary>Starts timing the step <paramref name="tag"/>.</summary>
        public static void DoLogStart(string tag)
        {
            LogClocks[tag] = Stopwatch.StartNew();
            UnityEngine.Debug.Log(tag + " start");
        }

        /// <summary>Logs how long the step <paramref name="tag"/> took since <see cref="DoLogStart"/>.</summary>
        public static void DoLogEnd(string tag)
        {
            Stopwatch clock;
            if (LogClocks.TryGetValue(tag, out clock))
            {
                LogClocks.Remove(tag);
                UnityEngine.Debug.Log(tag + " end, " + clock.ElapsedMilliseconds + " ms");
            }
            else
            {
                UnityEngine.Debug.Log(tag + " end");
            }
        }
    }
}
