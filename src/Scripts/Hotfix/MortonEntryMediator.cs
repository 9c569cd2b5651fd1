/*
 * Handles the course-entry screen. OnCreate wires the start button and shows the test group only
 * when AppDefines.IsTesting is set, and OnRegister fetches the CourseProxy that the click handler
 * later uses. On click the handler sets the IDE environment name and asset host, then reads the
 * text field. A number starts that course in debug mode through CMD_START_MORTON. Other text is
 * matched against fixed keywords to enter teacher mode, run a static-file web test, or open a
 * free-creation session with a template chosen from the text. The mediator subscribes to no
 * notifications.
 */
using FairyGUI;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using ScratchIDE.Proxy;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using UnityEngine;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    [View("Login.Common")]
    public class MortonEntryMediator : VeryMediator
    {
        override public string MediatorName => "MortonEntryMediator";

        private CourseProxy mProxy;

        private GLabel mTxtCourseId;
        public override void OnCreate()
        {
            HotLog.Trace("{0}.OnCreate()", MediatorName);

            GObject txtCourseId = ViewComponent.GetChild("txtCourseID");
            mTxtCourseId = txtCourseId.asLabel;
            GButton mBtnStartCourse = ViewComponent.GetChild("btnStartCourse").asButton;
            mBtnStartCourse.onClick.Add(OnClick);
            GGroup testGroup = ViewComponent.GetChild("testGroup").asGroup;
            testGroup.visible = AppDefines.IsTesting;
        }

        /// <summary>
        /// Runs as async void from the click event. Control returns to the caller at the first
        /// await, and the rest continues once the asset load completes.
        /// </summary>
        async void OnClick()
        {
            // The environment name is "testing0" when UseT0 is set, "testing1" for other testing
            // runs, and "product" outside testing.
            if (WebAPI.IsTesting)
            {
                if (WebAPI.UseT0)
                {
                    IDEGUI.Data.DataIDE.appEnv = "testing0";
                }
                else
                {
                    IDEGUI.Data.DataIDE.appEnv = "testing1";
                }
            }
            else
            {
                IDEGUI.Data.DataIDE.appEnv = "product";
            }
            // Reassigned on every click, replacing any earlier callback.
            IDEProxy.OnBtnMoreModuleClick = () =>
            {
                Facade.ShowWindowAsync("PopupExtend.Morton");
            };
            
            IDEGUI.Data.DataIDE.defaultAssetHost = WebAPI.Instance.AssetHost;

            // Text that parses as an int, e.g. "1024", takes the course path; anything else,
            // including empty text, takes the keyword path.
            if (int.TryParse(mTxtCourseId.text, out var id))
            {
                // The course checklist manifest is merged only when a bundle manifest is loaded
                // and assets are not loaded in editor mode; a null result from LoadManifest is
                // skipped.
                if(ABLoader.Manifest!=null&&!ResourceModule.IsEditorLoadAsset)
                {
                    var manifest = ABLoader.LoadManifest($"course/{id}/checklist", true);
                    if (manifest != null)
                    {
                        ABLoader.Manifest.Merge(manifest);
                    }
                }
                Facade.SendNotification("CMD_START_MORTON",
                    new StartMortonCommand.CommandParam { mortonId = id, parentId = 0, isDebug = true, });
            }
            else
            {
                // mProxy is set in OnRegister, so registration must come before a non-numeric
                // click.
                mProxy.IsDebug = true;
                Scratch2DMortonQuestionTemplate template = default;
                var soft = mTxtCourseId.text.ToLower();
                // Exact matches on the lower-cased text: these keywords go to teacher mode with
                // the keyword as the body and end the handler.
                var xb = soft is "ps" or "pn" or "po" or "ph" or "xbpy"
                               or "pps";
                var xb2 = soft is  "cs" or "cn" or "co" 
                                or "cs2" or "cn2" or "co2" or "cc"
                                or "cy"
                               ;
                var webTest = soft == "wb";
                
                if (xb || xb2)
                {
                    Facade.SendNotification("CMD_ENTER_SOFT_CODE_TEACHER_MODE", soft);
                    return;
                }else if (webTest)
                {
                    Debug.Log("webtest start");
                    // Starts the request coroutine on the web server singleton and ends the
                    // handler without entering free creation.
                    PythonWebServer.Instance.StartCoroutine(PythonWebServer.Instance.TestRequestAllStaticFiles());
                    return;
                }else if(mTxtCourseId.text.ToLower().Contains("ch"))
                {
                    var jsonData = default(LitJson.JsonData);
                    // Both hardware branches load json/hardware.json and read its first entry:
                    // "icon" here, and "icon" plus "project" in the Python branch.
                    var loader = AssetLoader.StartLoad("json/hardware.json");
                    var res = await loader.WaitForCompletion();
                    var asset = res as TextAsset;
                    if (asset != null)
                        jsonData = LitJson.JsonMapper.ToObject(asset.text);
                    if (jsonData != null)
                    {
                        CppHardwareQuestionTemplate ht = new CppHardwareQuestionTemplate(null);
                        ht.StartInfo.isLocal = true;
                        ht.StartInfo.freeCreationCover = (string)jsonData[0]["icon"];
                        ht.StartInfo.isFreeCreation = true;
                        ht.StartInfo.courseName = "小创客的作品";
                        ht.StartInfo.projectUrl = "rabbitrobot/pythonFreeCreationProjects/omnicore.zip.bytes";
                        ht.StartInfo.matchBoard = Hardware.DravilixOmniCore.BOARD_INFO.BoardName;
                        template = ht;
                    }
                }else if (mTxtCourseId.text.ToLower().Contains("p"))
                {
                    var jsonData = default(LitJson.JsonData);
                    var loader = AssetLoader.StartLoad("json/hardware.json");
                    var res = await loader.WaitForCompletion();
                    var asset = res as TextAsset;
                    if (asset != null)
                        jsonData = LitJson.JsonMapper.ToObject(asset.text);
                    if (jsonData != null)
                    {
                        RabbitRobotPythonTemplate ht = new RabbitRobotPythonTemplate(null);
                        ht.StartInfo.isLocal = true;
                        ht.StartInfo.freeCreationCover = (string)jsonData[0]["icon"];
                        ht.StartInfo.isFreeCreation = true;
                        ht.StartInfo.courseName = "小创客的作品";
                        ht.StartInfo.projectUrl = (string)jsonData[0]["project"];
                        template = ht;
                    }
                }else if (mTxtCourseId.text.ToLower().Contains("h"))
                {
                    template = new HardwareScratchMortonQuestionTemplate(null);
                }
                else if(mTxtCourseId.text.ToLower().Contains("s"))
                {
                    template = new Scratch2DMortonQuestionTemplate(null);
                }else if (mTxtCourseId.text.ToLower().Contains("o"))
                {
                    // Builds an in-memory config with a title, the free-creation flag and an
                    // isOfficialIDE array holding one entry, then passes it to the Scratch 2D
                    // template.
                    var jsonData = new LitJson.JsonData
                    {
                        ["title"] = "官方ide",
                        ["isFreeCreation"] = true
                    };
                    jsonData["isOfficialIDE"] = new LitJson.JsonData();
                    // {"isOfficialIDE":[{"isOfficialIDE":"true"}]};
                    jsonData["isOfficialIDE"].Add(new LitJson.JsonData
                    {
                        ["isOfficialIDE"]="true"
                    });
                    var config = new Dravilix.Morton3D.Player.Config.JsonConfig(jsonData);
                    template = new Scratch2DMortonQuestionTemplate(config);
                }else
                {
                    template = new Scratch2DMortonQuestionTemplate(null);
                }
                // Replaces whatever template the chain above picked. For example, "xb" matches
                // none of the earlier substrings, gets the default template, and is rebuilt here.
                // The bytes are loaded before registering, so GetZipData yields them, or null if
                // the load did not return a TextAsset.
                if (mTxtCourseId.text.ToLower().Contains("xb")) //加载learnpython的小布语言包
                {
                    var byts = new  XiaobuProjectData(){ zipData=null };
                    var xbLoader = AssetLoader.StartLoad("rabbitrobot/pythonFreeCreationProjects/xb.sb3.bytes");
                    var xbRes = await xbLoader.WaitForCompletion();
                    if (xbRes is TextAsset xbAsset)
                    {
                        byts.zipData = xbAsset.bytes;
                    }
                    ScratchIDEProxy.RegisterXiaobuLocalDefault(byts.GetZipData);
                    LitJson.JsonData jsonData = new LitJson.JsonData
                    {
                        ["title"] = "xb",
                        ["isFreeCreation"] = true
                    };
                    jsonData["subjectUrl"] = new LitJson.JsonData()
                    {
                        ["httpPre"] = "",
                        ["relativePath"] = "xiaobulocaldefault",
                        ["suffix"] = ""
                    };
                    var config = new Dravilix.Morton3D.Player.Config.JsonConfig(jsonData);
                    template = new HardwareScratchMortonQuestionTemplate(config);
                    // Teacher editor mode applies only to the bare two-letter keyword: "xb" gives
                    // true, "xb1" gives false.
                    if(mTxtCourseId.text.Length>2)
                    {
                        template.isTeacherEditorMode = false;
                    }
                    else
                    {
                        template.isTeacherEditorMode = true;
                    }
                }
                else if(mTxtCourseId.text.ToLower().Contains("xh"))
                {
                    var byts = new  XiaoheProjectData(){ zipData=null };
                    var xhLoader = AssetLoader.StartLoad("rabbitrobot/pythonFreeCreationProjects/xh.sb3.bytes");
                    var xhRes = await xhLoader.WaitForCompletion();
                    if (xhRes is TextAsset xhAsset)
                    {
                        byts.zipData = xhAsset.bytes;
                    }
                    ScratchIDEProxy.RegisterXiaohelocalDefault(byts.GetZipData);
                    LitJson.JsonData jsonData = new LitJson.JsonData
                    {
                        ["title"] = "xh",
                        ["isFreeCreation"] = true
                    };
                    jsonData["subjectUrl"] = new LitJson.JsonData()
                    {
                        ["httpPre"] = "",
                        ["relativePath"] = "xiaohelocaldefault",
                        ["suffix"] = ""
                    };
                    var config = new Dravilix.Morton3D.Player.Config.JsonConfig(jsonData);
                    template = new HardwareScratchMortonQuestionTemplate(config);
                    if(mTxtCourseId.text.Length>2)
                    {
                        template.isTeacherEditorMode = false;
                    }
                    else
                    {
                        template.isTeacherEditorMode = true;
                    }
                }
                else{
                   // A one-letter keyword opens teacher editor mode: "s" gives true, "s2" gives
                   // false.
                   if(mTxtCourseId.text.Length>1)
                    {
                        template.isTeacherEditorMode = false;
                    }
                    else
                    {
                        template.isTeacherEditorMode = true;
                    }
               
                }
                // Every free-creation path sends both notifications, entering free creation first
                // and then asking for auto-run.
                template.needGenTestToken = true;
            
                Facade.SendNotification(
                    "CMD_ENTER_FREE_CREATION", template);
                Facade.SendNotification("EVT_AUTO_RUN_SCRATCH");
            }
        }

        override public void OnRegister(object[] args)
        {
            HotLog.Trace("{0}.OnRegister()", MediatorName);

            mProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
        }

        void ShowMoreModuleWindow()
        {
            Facade.ShowWindowAsync("PopupExtend.Morton");
        }

        override public void OnRemove()
        {
            HotLog.Trace("{0}.OnRemove()", MediatorName);
        }

        /// <summary>
        /// Empty, so the mediator subscribes to no notifications.
        /// </summary>
        static readonly string[] notificationInterests = new string[]{
        };

        override public string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        override public void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
        }
        
        /// <summary>
        /// Holds the loaded bytes. The GetZipData method group is what gets registered, so the
        /// callback returns whatever zipData holds when it is invoked.
        /// </summary>
        private class XiaobuProjectData
        {
            public byte[] zipData;
            public byte[] GetZipData()
            {
                return zipData;
            }
        }
        
        /// <summary>
        /// Same role as XiaobuProjectData for the "xh" project bytes.
        /// </summary>
        private class XiaoheProjectData
        {
            public byte[] zipData;
            public byte[] GetZipData()
            {
                return zipData;
            }
        }
    }
}
