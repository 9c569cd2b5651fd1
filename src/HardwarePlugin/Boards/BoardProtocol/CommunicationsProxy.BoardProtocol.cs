/*
 * Routes JSON command messages from the JavaScript side to board command handlers and reports each
 * result back by running a JS callback through the host bridge. BoardCommandHandlerPipeline offers
 * a command to its handlers in order and stops at the first that claims it. BoardProtocolRuntime
 * parses the message, runs the bound handler, and for Task<int>, FSTask<int> or FSTask<JsonData>
 * results waits for completion before replying. A run generation counter is bumped by BeginRun and
 * StopRun and captured when a command arrives, so replies belonging to an earlier run are dropped.
 * Until BindHandler is called, commands are answered with -1.
 */
using System;
using System.Threading.Tasks;
using LitJson;
using HardwarePlugin.Core;
using UnityEngine;
using Hetu.Block;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace HardwarePlugin.Boards.BoardProtocol
{
    public sealed class BoardCommandHandlerPipeline : IBoardCommandHandler
    {
        private readonly IBoardCommandHandler[] _handlers;

        public BoardCommandHandlerPipeline(params IBoardCommandHandler[] handlers)
        {
            // A null array, passed explicitly instead of zero arguments, becomes an empty one, so
            // TryHandleCommand returns false instead of throwing.
            _handlers = handlers ?? new IBoardCommandHandler[0];
        }

        public bool TryHandleCommand(BoardCommand command, out object result)
        {
            for (var i = 0; i < _handlers.Length; i++)
            {
                var handler = _handlers[i];
                // Null entries are skipped, and the first handler that returns true wins, so
                // earlier handlers take priority and later ones never see that command.
                if (handler != null && handler.TryHandleCommand(command, out result)) return true;
            }

            // No handler matched, so the out value is cleared and the caller decides what to send.
            result = null;
            return false;
        }
    }
}
namespace HardwarePlugin.Boards.BoardProtocol
{
    public sealed class BoardProtocolRuntime
    {
        private const string TAG = "[BoardProtocolRuntime]";
        private const string CmdLogTag = "[DeviceCmd]";

        private readonly IHardwareHostBridge _hostBridge;
        private readonly string _jsCallbackFunction;
        /// <summary>
        /// Optional extra gate checked before every reply; when null, replies are never blocked by
        /// it.
        /// </summary>
        private readonly Func<bool> _callbackAllowed;
        private IBoardCommandHandler _handler;
        /// <summary>
        /// Shared by BeginRun and StopRun; a reply goes out only if this still equals the value
        /// captured when its command arrived.
        /// </summary>
        private int _runGeneration;
        /// <summary>
        /// Updated on every received command and read only for the dt figure in the reply log, so
        /// with overlapping commands dt is measured from the latest arrival.
        /// </summary>
        private float _lastCommandReceiveRealtime;

        public BoardProtocolRuntime(IHardwareHostBridge hostBridge, string jsCallbackFunction, Func<bool> callbackAllowed = null)
        {
            _hostBridge = hostBridge ?? throw new ArgumentNullException(nameof(hostBridge));
            // An empty name makes SendJsCallbackIfNeeded skip every reply.
            _jsCallbackFunction = jsCallbackFunction ?? string.Empty;
            _callbackAllowed = callbackAllowed;
        }

        public void BindHandler(IBoardCommandHandler handler)
        {
            _handler = handler;
        }

        /// <summary>
        /// Starting a run invalidates replies still pending from before, e.g. a command received at
        /// generation 3 whose task finishes after the counter reaches 4 sends nothing.
        /// </summary>
        public void BeginRun()
        {
            _runGeneration++;
        }

        /// <summary>
        /// Incremented just like BeginRun, so any async command still running at stop time never
        /// calls back into JS.
        /// </summary>
        public void StopRun()
        {
            _runGeneration++;
        }

        /// <summary>
        /// Returns false only when parsing fails; true means the message was consumed even if the
        /// handler was missing, declined or threw, in which case -1 is the reported result.
        /// </summary>
        public bool ReceiveJsMsg(string msgJson, out string commandName, out object result)
        {
            result = -1;
            if (!BoardCommand.TryParse(msgJson, out var command, out var error))
            {
                commandName = string.Empty;
                Debug.LogWarning(TAG + " ReceiveJsMsg: 命令解析失败，error=" + error);
                return false;
            }

            commandName = command.Command;
            // Captured before the handler runs, so a handler that starts or stops a run
            // synchronously also suppresses this command's reply.
            var commandGeneration = _runGeneration;
            _lastCommandReceiveRealtime = Time.realtimeSinceStartup;
            Debug.Log(CmdLogTag + " JS→Unity 指令: " + commandName + " 参数=" + msgJson + " t=" + _lastCommandReceiveRealtime.ToString("F3"));

            if (_handler == null)
            {
                Debug.LogWarning(TAG + " ReceiveJsMsg: handler 未绑定，command=" + commandName);
                SendJsCallbackIfNeeded(command, -1, commandGeneration);
                return true;
            }

            try
            {
                Debug.Log(CmdLogTag + " 开始执行: " + commandName);
                if (!_handler.TryHandleCommand(command, out result))
                {
                    result = -1;
                    Debug.LogWarning(TAG + " ReceiveJsMsg: command 未处理，command=" + commandName);
                    SendJsCallbackIfNeeded(command, result, commandGeneration);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning(TAG + " ReceiveJsMsg: 命令执行失败，command=" + commandName + ", error=" + ex.Message);
                result = -1;
                SendJsCallbackIfNeeded(command, result, commandGeneration);
                return true;
            }

            // For awaitable results the method returns at once with the task object in result; the
            // reply is sent when the task finishes, and the discarded task catches its own
            // exceptions.
            if (result is Task<int> asyncResult)
            {
                _ = CompleteAsyncCommand(command, asyncResult, commandGeneration);
                return true;
            }

            if (result is FSTask<int> fsTaskResult)
            {
                _ = CompleteAsyncCommand(command, fsTaskResult, commandGeneration);
                return true;
            }

            if (result is FSTask<JsonData> fsTaskJsonResult)
            {
                _ = CompleteAsyncCommand(command, fsTaskJsonResult, commandGeneration);
                return true;
            }

            // Plain values are replied to synchronously.
            SendJsCallbackIfNeeded(command, result, commandGeneration);
            return true;
        }

        /// <summary>
        /// A faulted task is logged and still answered, with -1.
        /// </summary>
        private async Task CompleteAsyncCommand(BoardCommand command, Task<int> asyncResult, int commandGeneration)
        {
            var result = -1;
            try
            {
                result = await asyncResult;
            }
            catch (Exception ex)
            {
                Debug.LogWarning(TAG + " ReceiveJsMsg: BoardProtocol 异步命令失败，command=" + command.Command + ", error=" + ex.Message);
            }

            SendJsCallbackIfNeeded(command, result, commandGeneration);
        }

        private async FSTask CompleteAsyncCommand(BoardCommand command, FSTask<int> asyncResult, int commandGeneration)
        {
            var result = -1;
            try
            {
                result = await asyncResult;
            }
            catch (Exception ex)
            {
                Debug.LogWarning(TAG + " ReceiveJsMsg: BoardProtocol FSTask 异步命令失败，command=" + command.Command + ", error=" + ex.Message);
            }

            SendJsCallbackIfNeeded(command, result, commandGeneration);
        }

        private async Task CompleteAsyncCommand(BoardCommand command, FSTask<JsonData> asyncResult, int commandGeneration)
        {
            // Typed as object so it can hold either the JsonData outcome or the -1 failure value.
            object result = -1;
            try
            {
                result = await asyncResult;
            }
            catch (Exception ex)
            {
                Debug.LogWarning(TAG + " ReceiveJsMsg: BoardProtocol 异步 JSON 命令失败，command=" + command.Command + ", error=" + ex.Message);
            }

            SendJsCallbackIfNeeded(command, result, commandGeneration);
        }

        private void SendJsCallbackIfNeeded(BoardCommand command, object result, int commandGeneration)
        {
            // Checks run from cheapest to the optional gate: a stale generation, a denied gate, a
            // missing call id or no callback name each end the method silently.
            if (command == null || commandGeneration != _runGeneration) return;
            if (_callbackAllowed != null && !_callbackAllowed()) return;
            if (!command.HasCallId()) return;
            if (string.IsNullOrWhiteSpace(_jsCallbackFunction)) return;
            var dt = Time.realtimeSinceStartup - _lastCommandReceiveRealtime;
            var resultType = result?.GetType().Name ?? "null";
            Debug.Log(CmdLogTag + " Unity→JS 结果: " + command.Command + " result=" + FormatJsResult(result) + " type=" + resultType + " dt=" + dt.ToString("F3") + "s");
            // The emitted script has the form fn('command', 'callId', literal), with both ids
            // escaped for single-quoted JS strings.
            _hostBridge.ExecuteJS(
                _jsCallbackFunction + "('" + EscapeJsString(command.Command) + "', '" + EscapeJsString(command.CallId) + "', " +
                FormatJsResult(result) + ")");
        }

        /// <summary>
        /// Turns a result into a JS literal: a string a'b becomes "a\'b", 1.5f becomes 1.5 under
        /// the invariant culture, new[]{1,2} becomes [1,2], JSON values are serialized, and -1
        /// falls through to the default and prints -1.
        /// </summary>
        private static string FormatJsResult(object result)
        {
            switch (result)
            {
                case null:
                    return "null";
                case string text:
                    return "\"" + EscapeJsString(text) + "\"";
                case bool boolValue:
                    return boolValue ? "true" : "false";
                case float floatValue:
                    return floatValue.ToString("G", System.Globalization.CultureInfo.InvariantCulture);
                case double doubleValue:
                    return doubleValue.ToString("G", System.Globalization.CultureInfo.InvariantCulture);
                case int[] arrayValue:
                    return "[" + string.Join(",", arrayValue) + "]";
                case JsonData jsonData:
                    return jsonData.ToJson();
                case Newtonsoft.Json.Linq.JToken jToken:
                    return jToken.ToString(Newtonsoft.Json.Formatting.None);
                default:
                    return Convert.ToString(result, System.Globalization.CultureInfo.InvariantCulture) ?? "null";
            }
        }

        private static string EscapeJsString(string value)
        {
            // Backslashes are doubled first so the backslashes added by later replacements are not
            // doubled again; O'Neil becomes O\'Neil.
            return (value ?? string.Empty)
                .Replace("\\", "\\\\")
                .Replace("'", "\\'")
                .Replace("\"", "\\\"")
                .Replace("\r", "\\r")
                .Replace("\n", "\\n");
        }
    }
}
