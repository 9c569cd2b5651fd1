/*
 * Answers a view_draft command message identified by the long in the notification body. It takes
 * the draft bytes from the current question's custom or code template and uploads them to OSS. The
 * reply URL is the template's draft header followed by the OSS URL. When the question is missing,
 * the template is marked editHomework, has no draft or is of another type, errorCode becomes
 * ParamError; a failed upload gives NetworkError. The reply goes out through one SendCmdMessage
 * call. If an exception occurs it is only logged, and no reply is sent.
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
    public class ViewDraftCommand : VeryCommand
    {
        public override void Execute(INotification notification)
        {
            ExecuteAsync(notification);
        }
        
        async void ExecuteAsync(INotification notification)
        {
            //查看本题草稿
            bool callbackFlag = false;

            // The body must be a boxed long. This unboxing sits outside the try, so a body of any
            // other type throws here, uncaught.
            long messageId = (long) notification.Body;
            CourseProxy courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            AppProxy appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            try
            {
                CmdMsgBody cmdMsg = new CmdMsgBody(messageId);
                cmdMsg.type = "view_draft";
                // The null check comes first, so the later branches can safely read
                // CurQuestion.template.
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
                    // A null template passes the editHomework check and reaches here. Both type
                    // tests below then fail, so it ends in the unsupported ParamError branch.
                    GamePlayTemplate question = courseProxy.CurQuestion.template;
                    if(question is CustomQuestionTemplate template)
                    {
                        // Custom templates provide the draft through GetDraft and its extension
                        // through GetDraftExtension. Code templates use GetDraftEx and
                        // GetCodeFileSuffix instead.
                        byte[] draftData = await template.GetDraft();
                        if (draftData == null)
                        {
                            cmdMsg.errorCode = (int) CmdMsgBody.ErrorCode.ParamError; //草稿数据获取失败 返回1.
                        }
                        else
                        {
                            //上传OSS
                            string ossUrl = await WebAPI.Instance.UploadToOss(appProxy.UserId, draftData, 
                                template.GetDraftExtension(), "/onlineclass/draft",
                                MultiCdnUpload.SceneId.Project);
                            if (string.IsNullOrEmpty(ossUrl))
                            {
                                // A failed upload is reported as NetworkError, which keeps it
                                // apart from ParamError for a missing question or missing draft.
                                cmdMsg.errorCode = (int) CmdMsgBody.ErrorCode.NetworkError; //ossUrl is null,返回error=6.
                            }
                            else
                            {
                                Debug.LogFormat("ViewDraftCommand ossurl: {0}", ossUrl);
                                // The header and the URL are joined with no separator, so any
                                // separator must already be part of the header.
                                cmdMsg.url = template.GetDraftHeader() + ossUrl;
                            }
                        }
                    }
                    else if (courseProxy.CurQuestion.template is CodeQuestionTemplate)
                    {
                        CodeQuestionTemplate codeTemplate = courseProxy.CurQuestion.template as CodeQuestionTemplate;
                        byte[] draftData = await codeTemplate.GetDraftEx();
                        if (draftData == null)
                        {
                            cmdMsg.errorCode = (int) CmdMsgBody.ErrorCode.ParamError; //草稿数据获取失败 返回1.
                        }
                        else
                        {
                            //上传OSS
                            string ossUrl = await WebAPI.Instance.UploadToOss(appProxy.UserId, draftData,
                                codeTemplate.GetCodeFileSuffix(), "/onlineclass/draft",
                                MultiCdnUpload.SceneId.Project);
                            if (string.IsNullOrEmpty(ossUrl))
                            {
                                cmdMsg.errorCode = (int) CmdMsgBody.ErrorCode.NetworkError; //ossUrl is null,返回error=6.
                            }
                            else
                            {
                                Debug.LogFormat("ViewDraftCommand ossurl: {0}", ossUrl);
                                // Same layout as the custom branch: the code template's draft
                                // header followed directly by the upload URL.
                                cmdMsg.url = ((CodeQuestionTemplate) courseProxy.CurQuestion.template).GetDraftHeader() + ossUrl;
                            }
                        }
                    }
                    else 
                    {
                        cmdMsg.errorCode = (int) CmdMsgBody.ErrorCode.ParamError; //当前题型不支持.
                    }
                }
                
                // Every branch only fills in cmdMsg, so this single send replies whether the
                // request succeeded or failed.
                await appProxy.SendCmdMessage(cmdMsg);
            }
            catch (Exception e)
            {
                // Only the message is logged, so the requester gets no reply when an exception
                // occurs.
                Debug.LogErrorFormat("ViewDraftCommand ExecuteAsync {0}", e.Message);
            }
        }
    }
}
