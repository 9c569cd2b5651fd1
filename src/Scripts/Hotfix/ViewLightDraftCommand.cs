/*
 * Answers a view_light_draft command message for the question currently open. Only
 * CustomQuestionTemplate questions are supported. Their light draft is uploaded to OSS as a .json
 * file; jsonUrl is set to the upload URL and url to the template's project info. A missing
 * question, an editHomework template, a missing draft or any other template type sets ParamError,
 * while a failed upload sets NetworkError. The reply is sent once at the end, unless an exception
 * occurs, which is only logged.
 */
using System;
using Cysharp.Threading.Tasks;
using Dravilix.Morton3D.Player;
using LitJson;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    public class ViewLightDraftCommand : VeryCommand
    {
        public override void Execute(INotification notification)
        {
            ExecuteAsync(notification);
        }
        
        async void ExecuteAsync(INotification notification)
        {
            // The body must be a boxed long, and this unboxing happens before the try block.
            long messageId = (long) notification.Body;
            CourseProxy courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            AppProxy appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            try
            {
                CmdMsgBody cmdMsg = new CmdMsgBody(messageId);
                cmdMsg.type = "view_light_draft";
                if (courseProxy.CurQuestion == null)
                {
                    cmdMsg.errorCode = (int) CmdMsgBody.ErrorCode.ParamError; //courseProxy.CurQuestion null，返回1.
                }
                else if (courseProxy.CurQuestion.template != null && courseProxy.CurQuestion.template.editHomework)
                {
                    cmdMsg.errorCode = (int) CmdMsgBody.ErrorCode.ParamError; //当前题型不支持.
                }
                else
                {
                    //只支持Ncraft并且ncraft支持，也只能依照ncraft返回数据
                    if (courseProxy.CurQuestion.template is CustomQuestionTemplate)
                    {
                        // A null draft from GetLightDraft is treated as a parameter error, not a
                        // network error.
                        byte[] draftData = await (courseProxy.CurQuestion.template as CustomQuestionTemplate).GetLightDraft();
                        if (draftData == null)
                        {
                            cmdMsg.errorCode = (int) CmdMsgBody.ErrorCode.ParamError; //草稿数据获取失败 返回1.
                        }
                        else 
                        {
                            //上传OSS
                            string ossUrl = await WebAPI.Instance.UploadToOss(appProxy.UserId, draftData,
                                ".json", "/onlineclass/draft", MultiCdnUpload.SceneId.Project);
                            if (string.IsNullOrEmpty(ossUrl))
                            {
                                cmdMsg.errorCode = (int) CmdMsgBody.ErrorCode.NetworkError; //ossUrl is null,返回error=6.
                            }
                            else 
                            {
                                Debug.LogFormat("ViewDraftCommand ossurl: {0}", ossUrl);
                                // The reply carries two values: jsonUrl holds the uploaded light
                                // draft and url holds the template's project info, not an upload
                                // URL.
                                cmdMsg.jsonUrl = ossUrl;
                                cmdMsg.url = (courseProxy.CurQuestion.template as CustomQuestionTemplate).GetProjectInfo();
                            }
                        }
                    }
                    else 
                    {
                        // Code question templates, and any other non-custom type, end up here.
                        cmdMsg.errorCode = (int) CmdMsgBody.ErrorCode.ParamError; //当前题型不支持.
                    }
                }
                
                // A single send covers every outcome that was recorded in cmdMsg above.
                await appProxy.SendCmdMessage(cmdMsg);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("ViewDraftCommand ExecuteAsync {0}", e.Message);
            }
        }
    }
}
