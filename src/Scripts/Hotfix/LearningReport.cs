/*
 * Opens a web-based learning report for the current chapter in an in-app browser popup and handles
 * the commands the page sends back. CreateInstance either defers to a replaceable factory or
 * builds the base class. Open switches the screen to portrait, builds the report address from the
 * app proxy's current template, user, subject, class and unit, shows the popup and records the
 * start time. The browser captured when the popup opens is shared by the message handler and the
 * save and share helpers. Those helpers download images over HTTP and report results back to the
 * page by calling its JavaScript functions.
 */
using LitJson;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using ZenFulcrum.EmbeddedBrowser;
using Scripts.Application;
using Scripts.Application.Models;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    public class LearningReport
    {
        /// <summary>
        /// Set when the popup opens; until then OnMessageReceived logs an error and ignores every
        /// message.
        /// </summary>
        protected EmbeddedBrowser _browser;
        protected MortonUnitChapter _chapterData;
        protected UnitDetailViewBase _unitDetailView;
        /// <summary>
        /// Time.time at a successful Open; the "back-page" message subtracts it to report the
        /// seconds spent in the chapter.
        /// </summary>
        protected float  _chapterStartTime;

        /// <summary>
        /// Optional factory hook: when set, CreateInstance returns whatever it builds, for example
        /// a subclass overriding BuildUrl or OnMessageReceived, instead of a base instance.
        /// </summary>
        public static Func<UnitDetailViewBase, MortonUnitChapter, LearningReport> LearningReportCreator { get; set; }

        public static LearningReport CreateInstance(UnitDetailViewBase unitDetailView, MortonUnitChapter chapterData)
        {
            if (LearningReportCreator != null)
            {
                return LearningReportCreator(unitDetailView, chapterData);
            }

            return new LearningReport(unitDetailView, chapterData);
        }
        
        public LearningReport(UnitDetailViewBase unitDetailView,MortonUnitChapter chapterData)
        {
            _unitDetailView = unitDetailView;
            _chapterData = chapterData;
        }

        /// <summary>
        /// Fills the seven positional placeholders of the test or production template, chosen by
        /// WebAPI.IsTesting, then appends extra query parameters that begin with "&amp;".
        /// </summary>
        protected virtual string BuildUrl()
        {
            var app = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;

            string url = WebAPI.IsTesting ? GlobalSettings.T1LearningReportUrl : GlobalSettings.LearningReportUrl;
            
            string _url = string.Format(url,
                app.GetLearningTemplate().templateId,   //模板ID
                app.UserId,                             //用户ID
                "0",                                    //0即可
                app.GetLearningSubjectId(),             //课程ID
                app.GetLearningUnit().classId,          //班级ID
                1,                                      //取值1
                app.GetLearningUnit().unitId);          //单元ID
            
            // Passed to the page as "h" so it can offset its layout by the left inset of the safe
            // area.
            var x = Screen.safeArea.x; //刘海屏安全区域左坐标
            // isApp is 1 on Android or iOS and 2 on any other platform, such as the editor or a
            // desktop build.
            var isAPP = (UnityEngine.Application.platform == RuntimePlatform.Android || UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer) ? 1 : 2;
            // For example, a desktop run with no screen inset appends "&t=<current Unix
            // ms>&isApp=2&h=0"; t changes on every call.
            _url = string.Format("{0}&t={1}&isApp={2}&h={3}", _url, TimeSource.UnixTimeMilliseconds(), isAPP, x);
            if (WebAPI.IsTesting)
            {
                // Replace rewrites every occurrence of "testing1" in the whole address, not only
                // the host.
                _url = _url.Replace("testing1","testing");
            }
            return _url;
            
        }

        public virtual void Hide()
        {
            Debug.Log("base hide");
        }
        
        /// <summary>
        /// Returns true or rethrows; it never returns false. Portrait is set before the popup is
        /// shown, and on any exception the screen goes back to landscape before the error
        /// propagates.
        /// </summary>
        public bool Open()
        {
            try
            {
                Screen.orientation = ScreenOrientation.Portrait;

                var _url = BuildUrl();
                Debug.Log(_url);

                DesktopOpen(_url);
                _chapterStartTime = Time.time;
                return true;
            }
            catch (System.Exception e)
            {
                Debug.LogError("learning report exception : " + e.Message);
                Screen.orientation = ScreenOrientation.LandscapeLeft;
                throw e;
            }
        }

        /// <summary>
        /// Passes the title and address to the popup window as a JsonData argument, then takes the
        /// browser from the web view mediator. It also exposes window.generateQR, which decodes its
        /// first argument and shows it in a QR code popup with a caption.
        /// </summary>
        private async void DesktopOpen(string url)
        {
            JsonData param = new JsonData();
            param["title"] = "学习报告";
            param["url"] = url;

            VeryFacade.Instance.ShowWindowAsync("PopupWebView.Common", new object[] { param }, true);

            // The lookup name is read from the MediatorName of a new mediator instance.
            var mediator = VeryFacade.Instance.RetrieveMediator(new PopupWebViewMediator().MediatorName) as PopupWebViewMediator;
            _browser = mediator.Browser;
            
            _browser.RegisterFunction("window.generateQR", args =>
            {
                var qrData = Base64Decode((string)args[0]);
                VeryFacade.Instance.ShowWindowAsync("PopupQRCode.Common", new object[] { "手机微信扫码二维码，\n晒出作品吧！", qrData }, true);
            });
        }

        /// <summary>
        /// Logs the path and each argument, handles "back-page" first and dispatches the rest by
        /// name; unknown paths do nothing. The trailing argument of the share helpers is 0 for the
        /// "Friend" paths and 1 for the "Moment" paths.
        /// </summary>
        protected virtual async void OnMessageReceived(string path, Dictionary<string, string> args)
        {
            Debug.Log(path);
            if (_browser == null)
            {
                Debug.LogError("OnMessageReceived - Browser is null");
                return;
            }
            
            foreach (var k in args.Keys)
            {
                Debug.LogFormat("key:{0}, value:{1}", k, args[k]);
            }
            if (path.Equals("back-page"))
            {
                _browser.Hide();
                Screen.orientation = ScreenOrientation.LandscapeLeft;

                var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                // Elapsed time is Time.time minus the start time; for example, opened at 120.0 s
                // and closed at 300.5 s reports 180.5.
                courseProxy.ChapterEnd(this._chapterData.id, Time.time - _chapterStartTime);
            }
            else
            {
                switch (path)
                {
                    case "save":
                        await SaveZuoPin(_browser, args);
                        
                        break;
                    case "shareUrlToFriend":
                        await ShareUrl(_browser, args, 0);
                        
                        break;
                    case "shareUrlToMoment":
                        await ShareUrl(_browser, args, 1);

                        break;
                    case "sharePicToFriend":
                        await SharePic(_browser, args, 0);
                        break;
                    case "sharePicToMoment":
                        await SharePic(_browser, args, 1);
                        break;
                }
            }
        }


        /// <summary>
        /// Maps the URL-safe alphabet ("-", "_") to the standard one and pads to a multiple of
        /// four. A length of 10 gives 10 % 4 = 2, so "==" makes it 12; a length of 11 gets one "=".
        /// A remainder of 0 or 1 adds nothing. The bytes are then read as UTF-8.
        /// </summary>
        private string Base64Decode(string incoming)
        {
            incoming = incoming.Replace("-", "+");
            incoming = incoming.Replace('_', '/');
            switch (incoming.Length % 4)
            {
                case 2: incoming += "=="; break;
                case 3: incoming += "="; break;
            }
            var data = global::Base64Decoder.Decoder.GetDecoded(incoming);
            var outgoing = Encoding.UTF8.GetString(data);
            return outgoing;
        }

        /// <summary>
        /// Issues a GET request and returns the body on Success; any other result yields null. The
        /// request is disposed by the using block before the value is returned.
        /// </summary>
        async FSTask<byte[]> DownloadFile(string url)
        {
            byte[] buffer;

            using (var request = UnityWebRequest.Get(url))
            {
                await request.SendWebRequest().AsTask();

                if (request.result == UnityWebRequest.Result.Success)
                {
                    buffer = request.downloadHandler.data;
                }
                else
                {
                    buffer = null;
                }
            }

            return buffer;
        }

        /// <summary>
        /// Reads "action" and "url" before the try block, so a missing key raises
        /// KeyNotFoundException here instead of reaching the page as a failure. A failed download
        /// reports code 1 to the page.
        /// </summary>
        async FSTask SaveZuoPin(EmbeddedBrowser browser,Dictionary<string, string> args)
        {
            string action = args["action"];
            string url = "https://" + args["url"] + "?"+Base64Decode(action);
            Debug.Log(url);
            try
            {
                var buffer = await DownloadFile(url);
                if(buffer == null)
                {
                    Debug.Log("海报下载失败");
                    browser.CallFunction("onDownload(1,\"图片下载失败了\");");
                } else
                {
                    Debug.Log("海报下载成功");

                    // The name comes from the local time to the second, such as
                    // "yyyyMMddHHmmss.png", so two saves within one second get the same name.
                    string name = $"{DateTime.Now.ToString("yyyyMMddHHmmss")}.png";
                    Debug.Log(name);

                    // The callback reports 0 on success and 1 on failure through
                    // window.onDownload. A Denied permission is reported separately and straight
                    // away, right after this call returns.
                    NativeGallery.Permission permission = NativeGallery.SaveImageToGallery(buffer, "Camera", name, (success, picPath) => {
                        Debug.Log("save result:" + success);
                        if (success)
                            browser.CallFunction("window.onDownload(0,\"保存成功了\");");
                        else
                            browser.CallFunction("window.onDownload(1,\"保存失败了\");");
                    });
                    Debug.Log(permission);
                    if(permission == NativeGallery.Permission.Denied)
                    {
                        browser.CallFunction("window.onDownload(1, \"保存失败,请前往设置中允许访问相册\");");
                    }

                }
            } catch (Exception e)
            {
                Debug.LogError("Exception: "+e);
                browser.CallFunction("onDownload(1,\"保存发生异常，失败了\");");
            }
        }

        /// <summary>
        /// All four arguments are decoded inside the try block, so a missing key or malformed
        /// base64 is reported to the page as onShareResult code 1. The thumbnail is downloaded and
        /// the decoded values are logged.
        /// </summary>
        async FSTask ShareUrl(EmbeddedBrowser browser, Dictionary<string, string> args, int mode)
        {
            try
            {
                string url = Base64Decode(args["url"]);
                string title = Base64Decode(args["title"]);
                string description = Base64Decode(args["description"]);
                string thumbUrl = Base64Decode(args["thumbUrl"]);
                byte[] thumb = await DownloadFile(thumbUrl);
                
                Debug.Log(url);
                Debug.Log(title);
                Debug.Log(description);
                Debug.Log(thumbUrl);
                

            }
            catch(Exception e)
            {
                Debug.LogError("Exception: " + e);
                browser.CallFunction("onShareResult(1,\"分享失败，发生异常\");");
            }

            
        }

        /// <summary>
        /// Builds the download address the same way as SaveZuoPin. It reports code 1 when the
        /// download returns null, and code 0 once the image bytes arrive.
        /// </summary>
        async FSTask SharePic(EmbeddedBrowser browser, Dictionary<string, string> args, int mode)
        {
            string action = args["action"];
            string url = "https://" + args["url"] + "?" + Base64Decode(action);
            Debug.Log(url);
            try
            {
                var buffer = await DownloadFile(url);
                if (buffer == null)
                {
                    Debug.Log("海报分享下载失败");
                    browser.CallFunction("onShareResult(1,\"图片数据异常，分享失败\");");
                }
                else
                {
                    Debug.Log("海报分享下载成功");

                    browser.CallFunction("onShareResult(0,\"分享结束\");");
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Exception: " + e);
                browser.CallFunction("onShareResult(1,\"分享失败，发生异常\");");
            }
        }
    }
}
