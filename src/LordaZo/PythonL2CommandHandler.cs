/*
 * Handles the board commands "color", "servoInit" and "servo" against the scene's
 * ColorSorterRuntime. For any other command name it returns false with a null result. "color" and
 * "servoInit" build their replies at once, as a JObject and a LitJson JsonData. "servo" hands back
 * a pending task that builds its JsonData reply only after the rotation finishes. Every reply
 * carries a "code" and a "result" text.
 */
using System;
using LitJson;
using Newtonsoft.Json.Linq;
using HardwarePlugin.Boards.BoardProtocol;
using HardwarePlugin.Boards.PriviLio;
using VeryFS.Utilities.Async;

namespace LordaZo
{
    /// <summary>
    /// Python L2 颜色分拣机指令处理器：
    /// color   → 同步查询 ColorSorterRuntime（本地直读）
    /// servoInit → 同步初始化（归零）
    /// servo   → 异步旋转到指定角度（RotateAsync）
    /// </summary>
    public sealed class PythonL2CommandHandler : IBoardCommandHandler
    {
        private const string TAG = "[PythonL2CommandHandler]";

        private readonly PythonL2SceneRuntime _scene;

        public PythonL2CommandHandler(PythonL2SceneRuntime scene)
        {
            _scene = scene;
        }

        public bool TryHandleCommand(BoardCommand command, out object result)
        {
            // Stays null for commands this handler doesn't claim.
            result = null;
            switch (command.Command)
            {
                case "color":
                {
                    var color = _scene.ColorSorter.QueryColor();
                    UnityEngine.Debug.Log($"{TAG} color(): QueryColor 返回 color={color ?? "null"}");
                    // A null colour is returned as code -1 with a message; otherwise code 0 with
                    // the colour name as the result.
                    result = color == null
                        ? (object)ColorResult(-1, "未识别到颜色")
                        : ColorResult(0, color);
                    return true;
                }

                case "servoInit":
                {
                    _scene.ColorSorter.ServoInit();
                    UnityEngine.Debug.Log($"{TAG} servoInit(): 已归零，返回字典");
                    // Reports code 0 without checking any outcome from ServoInit.
                    result = ServoResultJson(0, "初始化成功");
                    return true;
                }

                case "servo":
                {
                    // A missing "angle" argument rotates to 0.
                    var angle = command.GetFloat("angle", 0f);
                    UnityEngine.Debug.Log($"{TAG} servo(): angle={angle}, 开始 RotateAsync");
                    // The result is the pending task itself; whoever consumes it has to await it
                    // to get the reply.
                    result = WrapServoAsync(_scene.ColorSorter.RotateAsync(angle));
                    return true;
                }

                default:
                    return false;
            }
        }

        /// <summary>
        /// 构建返回对象：{ code: 0|-1, result: "颜色名" }
        /// </summary>
        private static JObject ColorResult(int code, string result)
        {
            return new JObject
            {
                ["code"]   = code,
                ["result"] = result,
            };
        }

        /// <summary>
        /// 等待 FSTask&lt;int&gt; 的旋转结果，再合成最终返回对象。
        /// code: 0=成功 / 其他=失败
        /// </summary>
        private static async FSTask<JsonData> WrapServoAsync(FSTask<int> rotateTask)
        {
            // Code 0 from RotateAsync counts as success; any other value gives the failure
            // message.
            var code = await rotateTask;
            UnityEngine.Debug.Log($"{TAG} servo 异步完成: code={code}");
            return ServoResultJson(code, code == 0 ? "执行成功" : "执行失败");
        }

        /// <summary>构建数值化返回字典：{ code: 0|-1, result: "消息" }</summary>
        private static JsonData ServoResultJson(int code, string result)
        {
            var obj = new JsonData();
            obj["code"]   = code;
            // A null message is stored as an empty string.
            obj["result"] = result ?? string.Empty;
            return obj;
        }
    }
}
