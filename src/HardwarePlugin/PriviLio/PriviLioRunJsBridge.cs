/*
 * Sends run and kill commands for user code to the page through the host bridge's ExecuteJS, and
 * tracks the current run's id. When HardwareDebugFlags.UseTestCode is set, ResolveCodeAsync
 * substitutes code read from a local file and falls back to the given code if the read fails.
 * StartRun base64-encodes the code and passes the board name and a fresh run id; StopRun kills by
 * that id and clears it.
 */
using System;
using System.IO;
using System.Text;
using VeryFS.Utilities.Async;
using HardwarePlugin.Core;
using HardwarePlugin.PriviLio.Common;
using Scripts.Hotfix;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace HardwarePlugin.PriviLio
{
    public sealed class PriviLioRunJsBridge
    {
        public const string JsStartRunEntry = "window.RunPriviLioVirtualCode";
        public const string JsStopRunEntry = "window.KillPriviLioVirtualCode";

        private const string TestCodeFilePath = "/Users/tester/Downloads/main_assembled.py";

        private readonly IHardwareHostBridge _hostBridge;
        /// <summary>
        /// Null before the first run and after StopRun. CurrentRunId reports it as an empty string.
        /// </summary>
        private string _currentRunId;

        public string CurrentRunId => _currentRunId ?? string.Empty;

        public PriviLioRunJsBridge(IHardwareHostBridge hostBridge)
        {
            _hostBridge = hostBridge;
        }

        public async FSTask<string> ResolveCodeAsync(string code)
        {
            if (!HardwareDebugFlags.UseTestCode)
            {
                return code;
            }

            try
            {
                string fileCode = File.ReadAllText(
                    TestCodeFilePath,
                    Encoding.UTF8);
                string testCode = fileCode;
                Debug.Log($"{PriviLioLog.Tag} 使用本地测试代码: {TestCodeFilePath}, 长度={testCode?.Length ?? 0}");
                return testCode;
            }
            catch (Exception e)
            {
                Debug.LogError($"{PriviLioLog.Tag} 读取本地测试代码失败: {TestCodeFilePath}, {e.Message}，回退到传入代码");
                return code;
            }
        }

        public void StartRun(string boardName, string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                Debug.LogWarning($"{PriviLioLog.Tag} StartRun: code is empty, skipping.");
                return;
            }

            // The "N" format gives 32 hex digits with no hyphens.
            _currentRunId = Guid.NewGuid().ToString("N");
            // Base64 output holds only letters, digits, + / and =, so the code cannot end the
            // quoted JS argument.
            string encodedCode = Convert.ToBase64String(Encoding.UTF8.GetBytes(code));
            _hostBridge?.ExecuteJS(
                $"window.RunPriviLioVirtualCode('{EscapeJs(boardName)}', '{encodedCode}', '{EscapeJs(_currentRunId)}');");
        }

        public void StopRun()
        {
            // The kill is sent even when no run exists. A null id is escaped to an empty string.
            string runId = _currentRunId;
            _currentRunId = null;
            _hostBridge?.ExecuteJS($"window.KillPriviLioVirtualCode('{EscapeJs(runId)}');");
        }

        /// <summary>
        /// Backslashes are doubled first, so the backslashes added before quotes are not doubled
        /// again.
        /// </summary>
        private static string EscapeJs(string value)
        {
            return (value ?? string.Empty)
                .Replace("\\", "\\\\")
                .Replace("'", "\\'");
        }
    }
}
