using System;
using System.Collections.Generic;
using System.Text;
using LitJson;
using Scripts.Hotfix;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace VeryFS.Utilities
{
    /// <summary>
    /// The game log: the lines the engine console has written (kept from the first use of the
    /// app's log system on, the last <see cref="MaxLines"/> of them), for error reports; and the
    /// uploader of info events (<see cref="infoUploader"/>), which writes each event to the console
    /// (and so into the game log) and hands it to the app's event tracking upload (WebAPI.TrackU3D)
    /// once the app proxy is registered.
    /// </summary>
    public static class Logger
    {
        /// <summary>How many of the latest lines the game log keeps.</summary>
        public const int MaxLines = 5000;

        private static readonly object Gate = new object();
        private static readonly Queue<string> Lines = new Queue<string>();
        private static bool _collecting;

        /// <summary>The game log collected so far, oldest line first.</summary>
        public static string GetGameLog()
        {
            StartCollecting();
            lock (Gate)
            {
                var text = new StringBuilder();
                foreach (string line in Lines)
                {
                    text.Append(line).Append('\n');
                }
                return text.ToString();
            }
        }

        /// <summary>Starts keeping the console's lines (once; later calls do nothing).</summary>
        internal static void StartCollecting()
        {
            lock (Gate)
            {
                if (_collecting)
                {
                    return;
                }
                _collecting = true;
            }
            Debug.MessageLogged += OnMessage;
        }

        private static void OnMessage(string text, string stackTrace, LogType type)
        {
            string line = DateTime.Now.ToString("HH:mm:ss.fff") + " [" + type + "] " + text;
            if (!string.IsNullOrEmpty(stackTrace))
            {
                line += "\n" + stackTrace;
            }
            lock (Gate)
            {
                Lines.Enqueue(line);
                while (Lines.Count > MaxLines)
                {
                    Lines.Dequeue();
                }
            }
        }
    }
}
