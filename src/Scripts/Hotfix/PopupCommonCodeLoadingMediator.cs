/*
 * Runs a full-screen loading popup that shows a random C++ tip, with a picture and an animation,
 * while the progress bar and title update. OnCreate binds the children and scales for narrow
 * screens and low-memory devices; on other devices it also adds an animation component. OnRegister
 * resets progress, loads the tip config once and picks an entry. If a unit config and download
 * task are passed, progress tracks downloaded bytes every frame and the popup hides with result 1
 * once the task succeeds. Notifications set progress or the title or hide the popup, and OnRemove
 * unsubscribes and records the close time.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using LitJson;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupCommonCodeLoading.Common")]
    public class PopupCommonCodeLoadingMediator : VeryMediator
    {
        private GTextField _title;
        private GLoader _loader;
        private GLoader _iconLoader;
        private GTextField _desc;
        private GProgressBar _progressBar;
        /// <summary>
        /// Static, so IsVisible reflects any instance; it is true from OnRegister until OnRemove.
        /// </summary>
        private static bool _isShow;
        private string curIdeType = string.Empty; // 当前程序语言类型, Python or C++
        public override string MediatorName { get { return "PopupCommonCodeLoadingMediator"; } }
        public static bool IsVisible { get { return _isShow; } }
        PopupWindow Window { get { return ViewComponent as PopupWindow; } }
        public class CommonLoadingContentItem
        {
            public string title;
            public string desc;
            public string pic;
            public string bg;
            public string ani_bg;
            public string ani_name;
            public int bgOffsetX;
            public int pic_width;
            public int pic_height;
        }
        List<CommonLoadingContentItem> pythonContents; // python content
        List<CommonLoadingContentItem> cppContents;  // cpp content
        List<CommonLoadingContentItem> curContents;
        /// <summary>
        /// Index into cppContents, kept between showings so that a quick reopen shows the same tip.
        /// </summary>
        int aniIndex = 0;
        float scaleSize = 1f;
        /// <summary>
        /// Starts at 0, so a first show within three seconds of startup keeps index 0 instead of
        /// picking at random.
        /// </summary>
        float closeTime = 0f; // 最近的关闭时间
        GComponent _txtMixComView;
        GComponent _aniComView;
        GButton btn_return;
        ImgTxtMixCom imgTxtMixCom;
        /// <summary>
        /// Does nothing when the timer was canceled. Otherwise it makes the content transparent,
        /// sends the chapters command with the unit config, and after 50 ms hides the window with
        /// result 1; OnRemoveDownload sets alpha back to 1.
        /// </summary>
        async void OnEnterChaptersTimer(FSTimer item)
        {
            if (!item.canceled)
            {
                Window.contentPane.alpha = 0;
                Facade.SendNotificationImmediately("CMD_ENTER_MORTON_CHAPTERS", _unitCfg);
                await FSTask.Delay(50);
                Window.result = 1;
                Window.Hide();
            }
        }

        #region AddedMethod

        private readonly string[] sNotificationInterests = new string[]
        {
            "UI_LOADING_PROGRESS",
            "UI_LOADING_TIPS",
            "UI_LOADING_TEXT",
            "EVT_HIDE_POPUP_LOADING",
            "EVT_UPDATE_UI_LOADING_DATA",
            "EVENT_UPDATE_CHAPTERDOWNLOAD"
        };

        private CourseRequestTask _requestTask;
        private UnitItemMoton _unitCfg;
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            Window.onShowAnimation = pop =>
            {
            };
            ViewComponent.MakeFullScreen();
            _progressBar = Window.contentPane.GetChild("progress").asProgress;
            _title = Window.contentPane.GetChild("title").asTextField;
            _loader = Window.contentPane.GetChild("bgLoader").asLoader;
            _iconLoader = Window.contentPane.GetChild("icon").asLoader;
            _desc = Window.contentPane.GetChild("desc").asTextField;
            // Low-memory devices get a single fitted static background and no animation component,
            // so the fit uses the content pane size.
            if (DeviceInfo.LowMemoryDevice)
            {
                SetNewScaleSize(_loader, "low_bg");
            }
            if (Screen.width / (float)Screen.height < 1.5f)
            {
                // Example: a 2048x1536 screen has a ratio of 1.33, so scaleSize is 1536/2048*0.9 =
                // 0.675 and the icon scale is 0.6075; scaleSize is also passed to ImgTxtMixCom.
                scaleSize = Screen.height / (float)Screen.width;
                scaleSize *= 0.9f;

                _iconLoader.scale = new Vector2(scaleSize * 0.9f, scaleSize * 0.9f);
            }

            _txtMixComView = Window.contentPane.GetChild("mixedText").asCom;

            var btnClose = Window.contentPane.GetChild("btn_close").asButton;
            btnClose.onClick.Set(() =>
            {
                Window.Hide();
            });

            btn_return = Window.contentPane.GetChild("btn_return").asButton;
            btn_return.onClick.Set(() =>
            {
                Window.Hide();
            });


            LoadAniForHighDevice();
        }

        private string GetContentPic(string fileName)
        {
            return $"texture/loadingContentPic/{fileName}.png";
        }

        /// <summary>
        /// An entry can only be picked once the config is loaded, so SetRandomContent waits on
        /// InitConfig.
        /// </summary>
        private async FSTask SetContent()
        {
            await InitConfig();
            SetRandomContent();
        }

        /// <summary>
        /// 初始化配置文件
        /// </summary>
        /// <returns></returns>
        async FSTask InitConfig()
        {
            // Parses the JSON only once per mediator; if the C++ array was empty, cppContents
            // stays null and the next call loads the file again.
            if (cppContents != null) return;
            AssetLoader loader = AssetLoader.StartLoad("json/loadingContent.json");

            TextAsset jsonData = await loader.WaitForCompletion() as TextAsset;
            if (jsonData != null)
            {
                JsonData jsonDataObj = JsonMapper.ToObject(jsonData.text);
                if (jsonDataObj != null)
                {
                    JsonData cppContentData = jsonDataObj["C++"];
                    if (cppContentData != null && cppContentData.Count > 0)
                    {
                        cppContents = new List<CommonLoadingContentItem>();

                        for (int i = 0; i < cppContentData.Count; i++)
                        {
                            CommonLoadingContentItem item = new CommonLoadingContentItem();
                            item.title = cppContentData[i]["title"].ToString();
                            item.desc = cppContentData[i]["desc"].ToString();
                            item.pic = cppContentData[i]["pic"].ToString();
                            item.bg = cppContentData[i]["bg"].ToString();
                            item.ani_name = cppContentData[i]["aniName"].ToString();
                            // bgOffsetX and ani_bg are optional; title, desc, pic, bg, aniName,
                            // pic_width and pic_height are read without a key check.
                            if(cppContentData[i].ContainsKey("bgOffsetX"))
                                item.bgOffsetX = (int)cppContentData[i]["bgOffsetX"];
                            if (cppContentData[i].ContainsKey("ani_bg"))
                                item.ani_bg = cppContentData[i]["ani_bg"].ToString();
                            item.pic_width = (int)cppContentData[i]["pic_width"];
                            item.pic_height = (int)cppContentData[i]["pic_height"];

                            cppContents.Add(item);
                        }
                    }

                    cppContentData = null;
                }
                jsonDataObj = null;
            }
        }

        public override async void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            _title.text = "加载中...";
            _progressBar.max = 100;
            _progressBar.value = 0;
            curIdeType = "C++";
            _isShow = true;

            // Not awaited, so OnRegister goes on to the download check while the config loads, and
            // the tip appears once it is ready.
            SetContent();
            // Two or more arguments mean a unit config and a download task were passed; only then
            // is the return button shown.
            bool isVisible = args != null && args.Length > 1;
            btn_return.visible = isVisible;
            CheckDownload(args);
        }

        /// <summary>
        /// Native pixel sizes of the known backgrounds, used for fitting that keeps the aspect
        /// ratio; unknown names return Vector2.zero.
        /// </summary>
        Vector2 GetSourceSize(string name)
        {
            Vector2 size = Vector2.zero;
            if(name == "bg1")
            {
                size = new Vector2(1200,800);
            }
            else if(name == "bg2")
            {
                size = new Vector2(936,1080);
            }
            else if(name == "ani_bg_1")
            {
                size = new Vector2(1434, 1080);
            }else if(name == "low_bg")
            {
                size = new Vector2(1406, 1080);
            }
            return size;

        }
        /// <summary>
        /// Keeps the loader hidden until the texture arrives so the unfitted image is never shown.
        /// It then scales the image to the reference height, keeping the source aspect, and aligns
        /// it to the right at y 0.
        /// </summary>
        private async void SetNewScaleSize(GLoader bgLoader,string bgName)
        {
            bgLoader.visible = false;
            bgLoader.url = GetContentPic(bgName);
            await FSTask.When(() => bgLoader.texture != null);
            bgLoader.visible = true;
            var tex = bgLoader.texture;
            if (tex != null)
            {

                Vector2 initSize = GetSourceSize(bgName);
                float originalW = initSize.x;
                float originalH = initSize.y; 

                float _aniComOrScreeH = Window.contentPane.height;
                float _aniComOrScreeW = Window.contentPane.width;
                // 有动画组件时，以动画组件的尺寸作为基准值
                if (_aniComView != null)
                {
                    _aniComOrScreeH = _aniComView.height;
                    _aniComOrScreeW = _aniComView.width;
                }

                // 计算等比缩放后的目标大小
                float targetH = _aniComOrScreeH;
                // Example: bg2 is 936x1080; with a 1920x1080 reference, targetW = 936*(1080/1080)
                // = 936 and x = 1920-936 = 984. For ani_bg_1 in a reference 1200 high, the width
                // is 1434*1200/1080, about 1593.
                float targetW = originalW * (targetH / originalH);

                // 应用到 loader（并放在右侧）
                bgLoader.width = targetW;
                bgLoader.height = targetH;

                // 右对齐
                bgLoader.x = _aniComOrScreeW - bgLoader.width;
                bgLoader.y = 0f;
            }
        }

        private void SetAniData(CommonLoadingContentItem itemData)
        {
            // Does nothing on low-memory devices, which have no animation component; the icon size
            // is then left unchanged.
            if (_aniComView == null) return;

            if (!string.IsNullOrEmpty(itemData.ani_name))
            {
                // The animation is chosen by selecting the controller page named by the entry's
                // aniName.
                _aniComView.GetController("showAniMode").SetSelectedPage(itemData.ani_name);
            }
            if (!string.IsNullOrEmpty(itemData.bg))
            {
                GLoader bgLoader = _aniComView.GetChild("bg").asLoader;
                SetNewScaleSize(bgLoader,itemData.bg);
            }
            _iconLoader.width = itemData.pic_width;
            _iconLoader.height = itemData.pic_height;

        }

        /// <summary>
        /// 添加动画组件
        /// </summary>
        private void LoadAniForHighDevice()
        {
            if (DeviceInfo.LowMemoryDevice)
                return;

            GObject go = UIPackage.CreateObjectFromURL("ui://CommonForLoading/Ani_com");
            // Inserted at index 1 so it sits just above the content pane's first child. It copies
            // pivot, size, position and relations from bgGraph so it fills the same area and
            // follows the same resizing.
            Window.contentPane.AddChildAt(go, 1);
            _aniComView = go.asCom;
            GGraph bgGraph = Window.contentPane.GetChild("bgGraph").asGraph;
            _aniComView.pivot = bgGraph.pivot;
            _aniComView.pivotAsAnchor = bgGraph.pivotAsAnchor;
            _aniComView.size = bgGraph.size;
            _aniComView.position = bgGraph.position;
            _aniComView.relations.CopyFrom(bgGraph.relations);
        }

        /// <summary>
        /// The mixed text component is built once with scaleSize and afterwards only given new
        /// content.
        /// </summary>
        private void InitImgTxt(string content)
        {
            if (imgTxtMixCom == null)
            {
                imgTxtMixCom = new ImgTxtMixCom(_txtMixComView, content, scaleSize);
            }
            else
            {
                imgTxtMixCom.SetData(content);
            }
        }
        /// <summary>
        /// 设置随机的加载内容
        /// </summary>
        private void SetRandomContent()
        {
            if (cppContents.Count <= 0) return;

            // 如果最后一次关闭时间与选择内容时间相隔太长 那么重新筛选
            if (Time.realtimeSinceStartup - closeTime > 3)
            {
                // Example: closed at 100.0 s and reopened at 101.5 s gives a gap of 1.5, so the
                // previous tip stays. Reopened at 110 s, a new index in 0..Count-1 is picked,
                // since the int overload of Range excludes the max.
                aniIndex = UnityEngine.Random.Range(0, cppContents.Count);
            }
            var itemData = cppContents[aniIndex];

            _desc.text = itemData.title;
            SetAniData(itemData);
            InitImgTxt(itemData.desc);
            _iconLoader.url = GetContentPic(itemData.pic);
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            _isShow = false;
            // Recorded for the three-second reuse check in SetRandomContent.
            closeTime = Time.realtimeSinceStartup;// 赋值最近关闭时间

            OnRemoveDownload();

            base.OnRemove();
        }

        #endregion
        public override string[] ListNotificationInterests()
        {
            return sNotificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            string name = notification.Name;
            if (name == "UI_LOADING_PROGRESS")
            {
                double value;
                // The body is parsed from its string form first, so both strings and numeric types
                // work; otherwise it is unboxed as an int.
                if (double.TryParse(notification.Body.ToString(), out value))
                {
                    _progressBar.value = value;
                }
                else
                {
                    _progressBar.value = (int)notification.Body;
                }
            }
            else if (name == "UI_LOADING_TEXT")
            {
                this._title.text = notification.Body.ToString();
            }
            else if (name == "EVT_HIDE_POPUP_LOADING")
            {
                Window.Hide();
            }
            else if (name == "EVT_UPDATE_UI_LOADING_DATA")
            {
                LoadingData data = notification.Body as LoadingData;
                if (data != null)
                {
                    // Negative progress and a null title leave the current values unchanged.
                    if (data.progress >= 0)
                    {
                        _progressBar.value = data.progress;
                    }

                    if (data.tip != null)
                    {

                    }
                    if (data.title != null)
                    {
                        _title.text = data.title;
                    }
                }

            }
            else if (name.Equals("EVENT_UPDATE_CHAPTERDOWNLOAD"))
            {
                // Only re-reads the total size, and only when a download task was passed to
                // OnRegister.
                if (_requestTask != null)
                    _progressBar.max = _requestTask.totalBytes;
            }
        }
        private void CheckDownload(object[] args)
        {
            if (args != null && args.Length > 1)
            {
                _unitCfg = args[0] as UnitItemMoton;
                _requestTask = args[1] as CourseRequestTask;
                // The bar counts bytes: max is the task's total size and OnUpdate sets the value
                // to the bytes downloaded.
                _progressBar.max = _requestTask.totalBytes;
                AppModule.onUpdate += OnUpdate;
                // Both handlers are removed again in OnRemoveDownload, which OnRemove calls.
                RequestTask.OnStatusChangedEvent += OnStatusChanged;

                // Called once right away, so a task that has already succeeded hides the popup at
                // once.
                OnStatusChanged(_requestTask);
            }
        }
        void OnUpdate()
        {
            _progressBar.value = _requestTask.downloadedBytes;
            // The title shows the task description and its speed, formatted as a human-readable
            // size per second.
            _title.text = _requestTask.desc + " " + Utils.HumanReadableSize((long)_requestTask.speed) + "/s";
        }
        /// <summary>
        /// Runs on every removal; when no task was passed, the removals are no-ops for C#
        /// delegates. Alpha returns to 1 in case OnEnterChaptersTimer set it to 0.
        /// </summary>
        void OnRemoveDownload()
        {
            RequestTask.OnStatusChangedEvent -= OnStatusChanged;
            AppModule.onUpdate -= OnUpdate;
            Window.contentPane.alpha = 1;
        }
        void OnStatusChanged(RequestTask task)
        {
            // The static event reports every task, so only the task passed to OnRegister is
            // handled; success hides the popup with result 1.
            if (task == _requestTask)
            {
                if (task.status == RequestTask.Status.Failed)
                {
                    if (!String.IsNullOrEmpty(_requestTask.error))
                    {
                    }
                    else
                    {
                    }
                }
                else if (task.status == RequestTask.Status.Success)
                {
                    Window.result = 1;
                    Window.Hide();
                }
            }
        }
        /// <summary>
        /// Asks the shared course download queue to retry.
        /// </summary>
        private void OnRetryButtonClicked()
        {
            HotLog.LogTrack(MediatorName, "Click Btn Retry");
            CourseRequestTaskQueue.Instance.Retry();
        }

    }
}
