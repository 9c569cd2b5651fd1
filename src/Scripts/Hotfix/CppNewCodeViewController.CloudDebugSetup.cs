using System;
using LitJson;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class CppNewCodeViewController
    {
        /// <summary>
        /// The course state the IDE reads through World: how the current lesson is browsed.
        /// Nothing sets it here yet, so it stays <see cref="BrowseMode.None"/>.
        /// </summary>
        public class CourseInfo
        {
            public BrowseMode IsBrowseMode;
        }

        /// <summary>The outcome of a debug set-up message: errCode 0 is success.</summary>
        public class CCWsDebugReply
        {
            public int errCode;
            public string errMsg;
        }

        /// <summary>
        /// Sends the code that the debugger starts from (one file). The socket has no per-message
        /// replies, so the outcome is whether the message went out: errCode 0 when sent, -1 when
        /// not.
        /// </summary>
        private async FSTask<CCWsDebugReply> SendCCWsDebugInit(string filePath, string fileContent)
        {
            var fileList = new JsonData();
            fileList.Add(new JsonData { ["fileName"] = filePath, ["content"] = fileContent });
            var body = new JsonData
            {
                ["event"] = "debug_init",
                ["content"] = new JsonData
                {
                    ["codeFiles"] = fileList,
                    ["language"] = 7
                }
            };
            return await SendCCWsDebugSetup(body);
        }

        /// <summary>
        /// Sends the breakpoints of the debugger's start file: every line from firstLine to
        /// lastLine. The outcome is as for <see cref="SendCCWsDebugInit"/>.
        /// </summary>
        private async FSTask<CCWsDebugReply> SendCCWsDebugInitBreakpoint(string filePath, int firstLine, int lastLine)
        {
            var lines = new JsonData();
            lines.SetJsonType(JsonType.Array);
            for (int line = firstLine; line <= lastLine; line++)
            {
                lines.Add(line);
            }
            var body = new JsonData
            {
                ["event"] = "debug_init_breakpoint",
                ["content"] = new JsonData
                {
                    ["fileName"] = filePath,
                    ["lines"] = lines
                }
            };
            return await SendCCWsDebugSetup(body);
        }

        private async FSTask<CCWsDebugReply> SendCCWsDebugSetup(JsonData body)
        {
            await FSTask.CompletedTask;
            if (wsClient == null)
            {
                return new CCWsDebugReply { errCode = -1, errMsg = "no connection" };
            }
            var msg = GenCCWsMsg("message", body);
            bool isSend = wsClient.SendMsg(msg, false, true);
            CustomLogCC("调试初始化", msg.ToJson());
            return isSend
                ? new CCWsDebugReply { errCode = 0 }
                : new CCWsDebugReply { errCode = -1, errMsg = "not sent" };
        }
    }
}
