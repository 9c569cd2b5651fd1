/*
 * Checks code text for sensitive words before it goes any further. It first shows a checking panel
 * through the EVT_ONLINE_COMPILE_STYLE notification. It then cuts the text into pieces of at most
 * 500 characters and posts each piece to the web API with the user id from AppProxy. The first
 * reported hit stops the loop and shows an error panel, while an API error code or an exception
 * ends the check through FailAsync. outObject carries the result: true when the text is empty or
 * clean, and every returning path also awaits base.ExecTask.
 */
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using VeryFS.Utilities;
using Scripts.Application;

namespace Scripts.Hotfix
{
    public class ChannelSensitiveWordTestTask : ChannelTask
    {
        public ChannelSensitiveWordTestTask(System.Action<int> t) : base(t)
        {

        }

        protected override async FSTask<bool> ExecTask()
        {
            LitJson.JsonData notification = new LitJson.JsonData();
            notification["style"] = (short)LiteTransferStyle.CheckingText;
            notification["progress"] = (short)0;
            notification["desc"] = "正在检测代码...";
            notification["tip"] = "说明：检测代码需要连接网络，请保持网络顺畅，完成前请勿操作硬件";
            VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE", notification);

            // inObject must hold the code as a string; any other value casts to null and is
            // handled like empty text.
            string code = inObject as string;
            // Starts false so that the failure paths leave it false.
            this.outObject = false;
            // Empty or missing text needs no request: it counts as clean and progress jumps
            // straight to 100.
            if (string.IsNullOrEmpty(code))
            {
                this.outObject = true;
                this.onProgress?.Invoke(100);
                return await base.ExecTask();
            }

            // 检测文本过长的问题
            var index = 0;
            var maxLen = 500;
            int next = index;
            var list = new List<string > ();
            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            // Example: 1,234 characters give the pieces 0–499, 500–999 and 1000–1233; Min keeps
            // the last piece from running past the end.
            while (index < code.Length)
            {
                next = Mathf.Min(index + maxLen, code.Length);
                var sub = code.Substring(index, next - index);
                list.Add(sub);
                index = next;
            }
            var hasSensitiveWord = false;
            try
            {
                foreach (var str in list)
                {
                    // Pieces are posted one at a time, in order, and each result is read from
                    // WebAPI.Instance's errorCode and requestedData before the next post.
                    await WebAPI.Instance.PostHardwareSensitiveWordTest(appProxy.UserId, str);
                    if (WebAPI.Instance.errorCode == 0)
                    {
                        // A missing hit field reads as false, so that piece counts as clean.
                        var hit = WebAPI.Instance.requestedData["data"].ReadBool("hit", false);
                        if (hit)
                        {
                            hasSensitiveWord = true;
                            // Once a hit is found, the remaining pieces are not sent.
                            break;
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.LogError("ChannelSensitiveWordTestTask ExecTask WebAPI Error:" + WebAPI.Instance.errorCode);
                        // A non-zero error code fails the whole check with the code in the
                        // message, even if earlier pieces were clean.
                        return await FailAsync($"代码敏感词检测失败[{WebAPI.Instance.errorCode}]");
                    }
                }
            }
            catch (System.Exception e)
            {
                // Any exception from a post or from reading the response fails the check with a
                // message that carries no code.
                UnityEngine.Debug.LogError("ChannelSensitiveWordTestTask ExecTask:" + e.Message);
                return await FailAsync("代码敏感词检测失败");
            }
            this.outObject = !hasSensitiveWord;

            // On a hit the error state is set here, progress is reset to 0, and after a short
            // FSTask.Delay an error panel replaces the checking panel.
            if (hasSensitiveWord)
            {
                this.errMsg = "报错信息:代码中存在敏感词，请检查";
                this.errCode = 0;
                this.isError = true;
                this.onProgress?.Invoke(0);
                await FSTask.Delay(10);
                LitJson.JsonData notification1 = new LitJson.JsonData();
                notification1["style"] = (short)LiteTransferStyle.TransferError;
                notification1["desc"] = "报错信息:代码中存在敏感词，请检查";
                notification1["title"] = "错误提示";
                notification1["tip"] = "";
                VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE", notification1);
                await base.ExecTask();
                // Returns false whatever base.ExecTask returns.
                return false;
            }
            else
            {
                return await base.ExecTask();
            }
        }

        /// <summary>
        /// Ends the check as failed: the error is shown on the compile panel and outObject stays
        /// false.
        /// </summary>
        private async FSTask<bool> FailAsync(string message)
        {
            // Uses the same panel fields as the hit path, with the message prefixed for the panel
            // but stored unprefixed in errMsg.
            LitJson.JsonData notification = new LitJson.JsonData();
            notification["style"] = (short)LiteTransferStyle.TransferError;
            notification["desc"] = "报错信息:" + message;
            notification["title"] = "错误提示";
            notification["tip"] = "";
            VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE", notification);
            this.errMsg = message;
            this.errCode = 0;
            this.isError = true;
            await base.ExecTask();
            return false;
        }
    }
}
