/*
 * Runs a full-screen popup where the learner submits a photo as a homework or question answer. On
 * mobile the photo comes from the gallery or the camera; on desktop it comes from a file dialog,
 * or from a phone that scans a QR code and uploads. OnCreate wires the widgets once, and
 * OnRegister resets the state each time the popup is shown. Unless the popup is in photo-reading
 * mode, OnRegister also loads the previous submission. The chosen image bytes sit in picData until
 * OnSubmit sends them, and one msgbox, switched by its mode controller, shows every prompt while
 * OKCallback holds the action for its OK buttons.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Framework.App;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Dravilix.Morton3D.Player;
using System.IO;

namespace Scripts.Hotfix
{
    [View("PopupTakePhoto.Morton")]
    public class PopupTakePhotoMediator : VeryMediator
    {
        /// <summary>
        /// Notifications routed to HandleNotification: leaving the question, the commit result,
        /// polling for a QR upload, and IM message events.
        /// </summary>
        private static readonly string[] notificationInterests = {
            "EVENT_LEAVE_QUESTION",
            "EVENT_COMMIT_HOMEWORK",
            "EVENT_CHECK_UPLOAD_HOMEWORK",
            "EVT_IM_HAVE_UNREAD_MESSAGE",
            "EVT_IM_POPUPVIEW_CLOSED",
            "EVT_IM_MESSAGE_ARRIVED"
        };

        /// <summary>
        /// Where the chosen image came from; UpdateImage uses it to pick the decoding path and the
        /// file extension.
        /// </summary>
        private enum EImageSource
        {
            File,
            Gallery,
            Camera,
        }
        
        public override string MediatorName => "PopupTakePhotoMediator";
        private PopupWindow Window => ViewComponent as PopupWindow;

        private GLoader image;
        private Controller hasImage;
        private GButton btnSubmit; // 提交
        private GButton btnContinue; // 已上传，继续学习 
        private GButton btnReUpload; // 重新上传(retry)
        private GButton btnContinueLearning; // 继续拍照学习
        private Controller status; // 交互指导
        private GLoader lastImage;
        
        private Scripts.Hotfix.Proxies.CourseProxy mProxy;
        private AppProxy mAppProxy;
        
        // 题目通用按钮
        private QuestionCommonButtons questionCommonButtons;
        
        // 消息提示框
        private GComponent msgbox;
        private Controller msgboxMode;
        
        // 扫码提交相关
        // PC端显示二维码，pc截图上传，手机端会更新
        private GComponent qrcodePanel;
        private GLoader qrcode;
        
        // IM入口
        private GButton btnIM;
        private Controller newIMMsg;
        
        /// <summary>
        /// Bytes of the chosen image; null means nothing to submit, so OnSubmit ignores clicks
        /// until UpdateImage fills it.
        /// </summary>
        private byte[] picData;
        /// <summary>
        /// "png" for gallery and camera images because they are re-encoded; for a desktop file it
        /// comes from Path.GetExtension, which keeps the dot, e.g. "C:\a\b.jpg" gives ".jpg".
        /// </summary>
        private string fileExt;
        /// <summary>
        /// Shared by okButton and ok2Button; each prompt that needs a confirm action overwrites it,
        /// while ShowSubmitWait and ShowSubmitSuccess leave the previous one in place.
        /// </summary>
        private Action OKCallback;

        /// <summary>
        /// Stays 0 until InitHomeworkStatus finds a first homework item with a positive id; used
        /// for the QR upload URL and for upload polling.
        /// </summary>
        private int homeworkId;
        /// <summary>
        /// Image URL of the previous submission, parsed from the homework's userAnswer; sent along
        /// with CheckUploadHomework.
        /// </summary>
        private string lastAnswer;
        
        /// <summary>
        /// Taken from args[0] on register; when true, no homework status is fetched, no QR code is
        /// shown and submission uploads directly through SubmitFile.
        /// </summary>
        private bool isReadingPhoto;
        /// <summary>
        /// True only when InitHomeworkStatus finds no earlier homework (status page 0), so the
        /// achievement guide is checked only on a first submission.
        /// </summary>
        private bool needCheckAchievement = false;
        
        /// <summary>
        /// Looks up the children once and binds handlers; per-show state is reset in OnRegister
        /// instead.
        /// </summary>
        public override void OnCreate()
        {
            Window.MakeFullScreen();

            var content = Window.contentPane;
            image = content.GetChild("image").asLoader;
            lastImage = content.GetChild("lastImage").asLoader;
            var btnBrowse = content.GetChild("btnBrowse").asButton;
            // Gallery and camera both go through a one-time explanation prompt before the real
            // picker opens.
            btnBrowse.onClick.Add(() =>
            {
                ShowOpenGallaryPermission();
            });
            var btnTakePhoto = content.GetChild("btnTakePhoto").asButton;
            btnTakePhoto.onClick.Add(() =>
            {
                // Analytics payload sent as an "element_click" notification before the camera flow
                // starts.
                var data = new Dictionary<string, object>()
                {
                    ["page_name"] = "提交作业",
                    ["refer_name"] = "课程页面",
                    ["block_name"] = "提交作业",
                    ["element_name"] = "拍照按钮",
                };
                VeryFacade.Instance.SendNotification("element_click", data);
                ShowOpenCameraPermission();
            });
            btnSubmit = content.GetChild("btnSubmit").asButton;
            btnSubmit.onClick.Add(() => { OnSubmit(); });
            btnContinue = content.GetChild("btnContinue").asButton;
            btnContinue.onClick.Add(OnContinue);
            btnReUpload = content.GetChild("btnReUpload").asButton;
            btnReUpload.onClick.Add(OnReUpload);
            btnContinueLearning = content.GetChild("btnContinueLearning").asButton;
            btnContinueLearning.onClick.Add(OnContinue);
            hasImage = content.GetController("hasImage");
            status = content.GetController("status");

            var questionButtons = content.GetChild("questionButtons").asCom;
            questionCommonButtons = new QuestionCommonButtons(questionButtons);
            
            // The QR panel is optional in the layout; when absent qrcodePanel stays null and every
            // QR path checks for that.
            var qrcodeObj = content.GetChild("qrcode");
            if (qrcodeObj != null)
            {
                qrcodePanel = qrcodeObj.asCom;
                qrcode = qrcodePanel.GetChildByPath("qrcode.qrcode").asLoader;
                GButton closeQRCodeButtonn = qrcodePanel.GetChildByPath("qrcode.btnClose").asButton;
                closeQRCodeButtonn.onClick.Add(CloseQRCode);
            }

            // 消息提示框
            this.msgbox = content.GetChild("msgbox").asCom;
            msgboxMode = msgbox.GetController("mode");
            msgbox.visible = false;
            GObject okButton = msgbox.GetChild("okButton");
            okButton.onClick.Add(() =>
            {
                this.OKCallback?.Invoke();
            });
            GObject closeButton = msgbox.GetChild("closeButton");
            // Closing only hides the box and does not run OKCallback.
            closeButton.onClick.Add(() =>
            {
                msgbox.visible = false;
            });
            GObject ok2Button = msgbox.GetChild("ok2Button");
            ok2Button.onClick.Add(() =>
            {
                this.OKCallback?.Invoke();
            });
            
            // IM入口  
            btnIM = content.GetChild("btnIM").asButton;
            btnIM.onClick.Add(ShowIMView);

            newIMMsg = btnIM.GetController("NewMsg");  // 是否存在新IM的Controller
        }

        /// <summary>
        /// Reads an optional bool from args[0]; a value of another type throws inside the try and
        /// leaves isReadingPhoto false.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            isReadingPhoto = false;
            if (args != null && args.Length > 0)
            {
                try
                {
                    isReadingPhoto = (bool)args[0];
                }
                catch
                {
                    
                }
            }
            
            mProxy = Facade.RetrieveProxy("CourseProxy") as Scripts.Hotfix.Proxies.CourseProxy;
            mAppProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            
            // Back to the first status page, with no image shown and submit disabled until
            // UpdateImage loads a picture.
            status.SetSelectedIndex(0);
            hasImage.SetSelectedIndex(0);
            questionCommonButtons.OnShow();

            msgbox.visible = false;
            picData = null;
            btnSubmit.touchable = false;
            btnSubmit.grayed = true;

            // Cleared before the async status fetch refills them, so values from an earlier show
            // do not carry over.
            homeworkId = 0;
            lastAnswer = "";
            if (qrcodePanel != null)
                qrcodePanel.visible = false;

            // 教师点入口进来的时候，只看最新的作业
            if (!isReadingPhoto)
                InitHomeworkStatus();
            
            //IM入口
            btnIM.visible = btnIM.visible && !AppModule.IsAudit;
            // Requests the first page of 15 IM messages; whether any are unread comes back through
            // the IM notifications.
            if (btnIM.visible && !mProxy.IsDebug)
                // 是否存在新私聊信息，15条一组缓存在本地
                mAppProxy.GetHistoryIMMessage(1, 15, "", 0, 0);
        }

        public override void OnRemove()
        {
            HotLog.Trace("{0}.OnRemove()", MediatorName);
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
            switch (notification.Name)
            {
                case "EVENT_LEAVE_QUESTION":
                    Window.Hide();
                    break;
                // Body is an int: 0 means accepted, 1 means the homework was already marked, and
                // any other value is treated as a failure.
                case "EVENT_COMMIT_HOMEWORK":
                {
                    int result = (int)(notification.Body);
                    if (result == 0)
                    {
                        ShowSubmitSuccess();
                    }
                    else
                    {
                        if (result == 1)
                        {
                            ShowSubmitRemarked();
                        }
                        else
                        {
                            ShowSubmitFail();
                        }
                    }
                }
                    break;
                case "EVENT_CHECK_UPLOAD_HOMEWORK":
                {
                    // body 是否检测到新提交
                    bool hasNewSubmission = (bool)(notification.Body);
                    // Without a new submission, the next check is requested only while the QR
                    // panel is open, so the CheckUploadHomework → EVENT_CHECK_UPLOAD_HOMEWORK loop
                    // stops once the panel closes.
                    if (hasNewSubmission)
                        ShowSubmitSuccess();
                    else
                    {
                        // 如果二维码打开，继续检查
                        // 如果窗口关闭，也会主动触发FinishQuestion
                        if (qrcodePanel != null && qrcodePanel.visible)
                            mProxy.CheckUploadHomework(homeworkId, lastAnswer);
                    }
                }
                    break;
                case "EVT_IM_HAVE_UNREAD_MESSAGE":
                {
                    OnReceiveNewMsg((NewMsgTipType)notification.Body);
                }
                    break;
                case "EVT_IM_MESSAGE_ARRIVED":
                {
                    // A single arriving message always counts as the sound-and-bounce kind of
                    // alert.
                    OnReceiveNewMsg(NewMsgTipType.SOUND, (IMMessage)notification.Body);
                }
                break;
                case "EVT_IM_POPUPVIEW_CLOSED":
                {
                    Debug.Log("关闭IM");
                    // Clears the unread marker on the IM button once the IM popup closes.
                    newIMMsg.SetSelectedPage("false");
                }
                    break;
            }
        }

        /// <summary>
        /// Drops alerts while IM receiving is paused or the button is hidden. A specific message
        /// must come from the current teacher, and its id is stored in the message database. The
        /// button is then marked as unread, and for SOUND alerts it bounces three times and a sound
        /// plays.
        /// </summary>
        private async void OnReceiveNewMsg(NewMsgTipType msgTipType, IMMessage message = null)
        {
            //  1.弹窗在关闭中 2.弹窗被隐藏
            if (IMHelper.Instance.PauseReceiveMsg || !btnIM.visible) return;
            if (message != null)
            {
                if (!mAppProxy.IsCurrentTeacherMsg(message.sender)) return; 
                
                // 判断不是已经提示过的信息
                IMHelper.Instance.MsgDatabase.AddMsgId(message.msgId);
            }
            
            if (btnIM != null)
            {
                newIMMsg.SetSelectedPage("true");
                if (msgTipType == NewMsgTipType.SOUND)
                    btnIM.TweenScale(new Vector2(1.1f, 1.2f), 0.2f).SetRepeat(3, true);
            }

            if (msgTipType == NewMsgTipType.SOUND)
                VeryFS.Framework.Runtime.AudioModule.PlaySound(OnlineClassConst.NewMsgNotificationSound);
        }

        /// <summary>
        /// In debug mode nothing opens; otherwise the unread marker is cleared before the IM window
        /// opens.
        /// </summary>
        private async void ShowIMView()
        {
            if (mProxy.IsDebug)
            {
                return;
            }
            
            newIMMsg.SetSelectedPage("false");
            var result = await Facade.ShowWindowAsync("PopupIMView.PCIM");
        } 

        /// <summary>
        /// Mobile checks gallery read permission first and sends a denied user to the settings
        /// prompt; an empty path (picker cancelled) is ignored. Desktop opens a single-selection
        /// jpg/png file panel and uses the first file.
        /// </summary>
        private void OnBrowseImage()
        {
            if (UnityEngine.Application.isMobilePlatform)
            {
                var permission = NativeGallery.CheckPermission(NativeGallery.PermissionType.Read, NativeGallery.MediaType.Image);
                if (permission == NativeGallery.Permission.Denied)
                {
                    ShowSetGallery();
                }
                else
                {
                    NativeGallery.GetImageFromGallery(path =>
                    {
                        if (!string.IsNullOrEmpty(path))
                            UpdateImage(path, EImageSource.Gallery);
                    });
                }
            }
            else
            {
                SFB.StandaloneFileBrowser.OpenFilePanelAsync("ChoosePhoto".Str(), "", 
                    new [] {
                        new SFB.ExtensionFilter("Image Files", "jpg", "png" )
                    }
                    , false, (string[] files) =>
                    {
                        if (files == null || files.Length == 0)
                            return;
                        UpdateImage(files[0], EImageSource.File);
                    });
            }
        }

        /// <summary>
        /// Gallery and camera images load at up to 1024 px and are re-encoded to PNG bytes. A
        /// desktop file is sent as its raw bytes, decoded into a 1x1 texture that LoadImage
        /// resizes. Failures are only logged, which leaves the submit button as it was.
        /// </summary>
        private void UpdateImage(string filePath, EImageSource from = EImageSource.File)
        {
            try
            {
                Texture2D newTex;
                if (from == EImageSource.Gallery)
                {
                    newTex = NativeGallery.LoadImageAtPath(filePath, 1024, false);
                    picData = newTex.EncodeToPNG();
                    fileExt = "png";
                }
                else if (from == EImageSource.Camera)
                {
                    newTex = NativeCamera.LoadImageAtPath(filePath, 1024, false);
                    picData = newTex.EncodeToPNG();
                    fileExt = "png";
                }
                else
                {
                    newTex = new Texture2D(1, 1);
                    picData = File.ReadAllBytes(filePath);
                    fileExt = Path.GetExtension(filePath);
                    newTex.LoadImage(picData);
                }

                // The previous picture's native texture is destroyed before the new one replaces
                // it, so repeated picks do not pile up textures.
                if (image.texture != null && image.texture.nativeTexture != null)
                    UnityEngine.Object.Destroy(image.texture.nativeTexture);
                image.texture = new NTexture(newTex);
                hasImage.SetSelectedIndex(1);
                btnSubmit.touchable = true;
                btnSubmit.grayed = false;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("UpdateImage {0}, Exception: {1}", filePath, e);
            }
        }

        /// <summary>
        /// Mobile with a camera opens the camera, or the settings prompt if permission is denied.
        /// Desktop shows the QR code so a phone can upload, except in photo-reading mode, where
        /// nothing happens.
        /// </summary>
        private void OnTakePhoto()
        {
            if (UnityEngine.Application.isMobilePlatform)
            {
                if (NativeCamera.DeviceHasCamera())
                {
                    var permission = NativeCamera.CheckPermission();
                    if (permission == NativeCamera.Permission.Denied)
                    {
                        ShowSetCamera();
                    }
                    else
                    {
                        NativeCamera.TakePicture(path =>
                        {
                            if (!string.IsNullOrEmpty(path))
                                // Load the image at the requested maximum size (1024px)
                                UpdateImage(path, EImageSource.Camera);
                        }, -1);
                    }
                }
                else
                {
                    HotLog.Error("Device does not have a camera");
                }
            }
            else
            {
                // PC 拍照先用二维码上传
                if (!isReadingPhoto)
                    ShowQRCode();
            }
        }

        /// <summary>
        /// Does nothing without picData. Photo-reading mode uploads here and commits the answer
        /// itself. Otherwise the proxy uploads, builds a TakePhotoAnswer from the resulting URL,
        /// and reports back through EVENT_COMMIT_HOMEWORK.
        /// </summary>
        private void OnSubmit()
        {
            if (picData != null)
            {
                if (isReadingPhoto)
                {
                    ShowSubmitWait();
                    SubmitFile(fileExt, picData);
                }
                else
                {
                    mProxy.SubmitCustomHomework(fileExt, picData,
                        (string url) => { return new TakePhotoAnswer(url); }, false);
                    ShowSubmitWait();
                }
            }
        }

        /// <summary>
        /// Uploads to OSS under "/appUploads". An empty URL shows the failure prompt, whose OK
        /// calls OnSubmit again with the same picData; a URL is committed to the current question,
        /// if there is one.
        /// </summary>
        private async void SubmitFile(string ext, byte[] data)
        {
            string url = await WebAPI.Instance.UploadToOss(mAppProxy.UserId, data, ext, "/appUploads", MultiCdnUpload.SceneId.OnlineClass);
            if (String.IsNullOrEmpty(url))
            {
                ShowSubmitFail();
            }
            else
            {
                // 提交拍照判断题答案
                if (mProxy.CurQuestion != null)
                    mProxy.CurQuestion.CommitAnswer(new TakePhotoAnswer(url));
                ShowSubmitSuccess();
            }
        }

        private void OnContinue()
        {
            mProxy.FinishQuestion();
        }

        // 重新上传
        // 恢复成选择图片前的状态
        private void OnReUpload()
        {
            status.SetSelectedIndex(0);
            hasImage.SetSelectedIndex(1);
            image.url = lastImage.url;
            picData = null;
            btnSubmit.touchable = false;
            btnSubmit.grayed = true;
            if (!UnityEngine.Application.isMobilePlatform)
            {
                ShowQRCode();
            }
        }

        /// <summary>
        /// Shows the success mode and, on a first submission only, checks the achievement guide for
        /// the current learning unit. After one second it finishes the question without waiting for
        /// the user.
        /// </summary>
        private async void ShowSubmitSuccess()
        {
            msgbox.visible = true;
            msgboxMode.SetSelectedIndex(1);

            AppProxy proxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            if (needCheckAchievement)
                proxy.CheckUnlockAchievementGuide(proxy.GetLearningUnit().unitId);
            await FSTask.Delay(1000);
            mProxy.FinishQuestion();
        }

        /// <summary>
        /// Failure mode; OK hides the box and resubmits the bytes still held in picData.
        /// </summary>
        private void ShowSubmitFail()
        {
            msgbox.visible = true;
            msgboxMode.SetSelectedIndex(2);
            this.OKCallback = () =>
           {
               msgbox.visible = false;
               OnSubmit();
           };
        }

        /// <summary>
        /// Already-marked mode; OK hides the box and finishes the question.
        /// </summary>
        private void ShowSubmitRemarked()
        {
            msgbox.visible = true;
            msgboxMode.SetSelectedIndex(3);
            this.OKCallback = () =>
           {
               msgbox.visible = false;
               mProxy.FinishQuestion();
           };
        }

        /// <summary>
        /// Waiting mode while an upload runs; OKCallback is not changed.
        /// </summary>
        private void ShowSubmitWait()
        {
            msgbox.visible = true;
            msgboxMode.SetSelectedIndex(0);
        }

        /// <summary>
        /// Camera-denied mode; OK opens the system settings for the camera permission.
        /// </summary>
        private void ShowSetCamera()
        {
            msgbox.visible = true;
            msgboxMode.SetSelectedIndex(4);
            this.OKCallback = () =>
            {
                msgbox.visible = false;
                NativeCamera.OpenSettings();
            };
        }

        /// <summary>
        /// Gallery-denied mode; OK opens the system settings for the gallery permission.
        /// </summary>
        private void ShowSetGallery()
        {
            msgbox.visible = true;
            msgboxMode.SetSelectedIndex(5);
            this.OKCallback = () =>
            {
                msgbox.visible = false;
                NativeGallery.OpenSettings();
            };
        }

        /// <summary>
        /// needShown is true once the explanation has been confirmed. On mobile the first tap shows
        /// mode 6, and OK stores the flag and then opens the camera. Closing instead leaves the
        /// flag unset, so the prompt comes back next time. Desktop always skips the prompt.
        /// </summary>
        private void ShowOpenCameraPermission()
        {
            bool needShown = false;
            if (PlayerPrefs.HasKey("CAMERA_PERMISSION_SHOWN"))
            {
                needShown = PlayerPrefs.GetInt("CAMERA_PERMISSION_SHOWN", 0) == 1;
            }

            if (!UnityEngine.Application.isMobilePlatform)
            {
                needShown = true;
            }
            if (!needShown)
            {
                msgbox.visible = true;
                msgboxMode.SetSelectedIndex(6);
                this.OKCallback = () =>
                {
                    PlayerPrefs.SetInt("CAMERA_PERMISSION_SHOWN", 1);
                    msgbox.visible = false;
                    OnTakePhoto();
                };
            }
            else
            {
                OnTakePhoto();
            }
        }

        /// <summary>
        /// Same one-time flow as the camera prompt, using mode 7, its own PlayerPrefs key, and
        /// OnBrowseImage after OK.
        /// </summary>
        private void ShowOpenGallaryPermission()
        {
            bool needShown = false;
            if (PlayerPrefs.HasKey("GALLARY_PERMISSION_SHOWN"))
            {
                needShown = PlayerPrefs.GetInt("GALLARY_PERMISSION_SHOWN", 0) == 1;
            }

            if (!UnityEngine.Application.isMobilePlatform)
            {
                needShown = true;
            }
            if (!needShown)
            {
                msgbox.visible = true;
                msgboxMode.SetSelectedIndex(7);
                this.OKCallback = () =>
                {
                    PlayerPrefs.SetInt("GALLARY_PERMISSION_SHOWN", 1);
                    msgbox.visible = false;
                    OnBrowseImage();
                };
            }
            else
            {
                OnBrowseImage();
            }
        }

        /// <summary>
        /// Only the first homework item counts. The status page is 0 when there is no homework with
        /// a positive id, 1 when it is waiting to be marked (homeworkCorrectStatus 0), and 2 for
        /// any other correct status.
        /// </summary>
        private async void InitHomeworkStatus()
        {
            MortonHomework homework = await mProxy.GetHomeworkStatus();
            int homeworkStatus = 0;
            string answer = "";
            if (homework != null)
            {
                if (homework.homeworkItems != null && homework.homeworkItems.Count > 0)
                {
                    // 根据作业Id来判断有没有homework信息
                    if (homework.homeworkItems[0].homeworkId > 0)
                    {
                        homeworkId = homework.homeworkItems[0].homeworkId;
                        // 批改状态，0代表待批改，1代表批改完成
                        homeworkStatus = homework.homeworkItems[0].homeworkCorrectStatus == 0 ? 1 : 2;
                        string answerString = homework.homeworkItems[0].userAnswer;
                        try
                        {
                            // userAnswer is JSON whose "data" field is itself a JSON string
                            // holding an array; its first element is taken as the image URL. If
                            // parsing fails, answer stays empty and no previous image is shown.
                            var data = LitJson.JsonMapper.ToObject(answerString);
                            var answerData = LitJson.JsonMapper.ToObject((string)data["data"]);
                            answer = (string)answerData[0];
                            lastAnswer = answer;
                        }
                        catch
                        {
                            // 解析失败就显示答案不存在
                            Debug.LogError("Parse answer error: " + answerString);
                        }
                    }
                }
            }

            status.SetSelectedIndex(homeworkStatus);
            needCheckAchievement = homeworkStatus == 0;

            if (!String.IsNullOrEmpty(answer))
            {
                // Clearing first makes the loader load again even when the URL equals the one
                // already set.
                lastImage.url = "";
                lastImage.url = answer;
            }
            // 如果是电脑端，直接显示二维码
            if (homeworkStatus == 0 && !UnityEngine.Application.isMobilePlatform)
            {
                ShowQRCode();            
            }
        }

        /// <summary>
        /// Builds the phone upload URL for homeworkId, draws it as a 320-size QR texture and starts
        /// the upload polling. Without the panel, the URL is only logged.
        /// </summary>
        private void ShowQRCode()
        {
            string uploadUrl = mProxy.GetUploadHomeworkUrlForPC(homeworkId);
            Log.Info(uploadUrl);
            if (qrcodePanel != null)
            {
                qrcodePanel.visible = true;
                var tex = QRCodeTool.QRCode.Encode(uploadUrl, 320);
                qrcode.texture = new NTexture(tex);
                mProxy.CheckUploadHomework(homeworkId, lastAnswer);
            }
        }

        private void CloseQRCode()
        {
            if (qrcodePanel != null)
            {
                qrcodePanel.visible = false;
            }
        }
    }
}
