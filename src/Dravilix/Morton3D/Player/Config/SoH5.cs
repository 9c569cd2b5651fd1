/*
 * SoH5 is a scene object that shows a web page full screen and waits for it to load and then
 * close. Its constructor reads and trims the URLs, works out the window flags and turns each
 * "actions" entry into an OpenH5Action or a CloseH5Action. OpenH5Action calls BuildTree, which
 * builds the main sequence: begin, show, wait for load or close, wait for close, wait for the
 * walkie-talkie, prepare the transition, wait one frame, hide, end, then send
 * onComplete_<uniqueName>. CloseH5Action sets IsClosed on the stage element, and that is what lets
 * the wait-for-close step finish. BuildEvent hooks isComplete and isClose trees onto that same
 * onComplete_ event. All steps find the element on the stage by uniqueName.
 */
using System;
using System.Linq;
using Dravilix.Morton3D.Runtime;
using LitJson;
using Scripts.Hotfix;
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Player.Config
{
    public class SoH5 : SceneObject
    {
        public const string TypeName = "H5";
        public const string TAG = "[SoH5]";

        public override EventBuilder.MortonObjectType SourceType => EventBuilder.MortonObjectType.H5;

        public string kanbanUrl { get; protected set; }
        public string h5Url { get; protected set; }
        
        /// <summary>
        /// 浏览器是否在独立窗口打开(旧：）
        /// 看板模式在独立窗口打开
        /// </summary>
        private bool openInWindow = false;

        /// <summary>
        /// 直播中的时候 是否支持打开素材弹窗窗口。
        /// 用户切入到互动时， 教师端将老师视频种类到侧边窗口
        /// </summary>
        public bool liveOpenInWindow { get; private set; }

        public bool enableAnswerQuestionAnimation { get; private set; }
        
        public SoH5(IConfig config,Scene scene) : base(config)
        {
            h5Url = config.ReadString("h5Url", "");
            kanbanUrl = config.ReadString("kanbanUrl", "");
            openInWindow = config.ReadBool("openInWindow", false);
            // liveOpenInWindow is true only when all five checks hold: this scene is not itself
            // the live window, openInWindow is set in the config, a live course is running,
            // sub-window mode is on and a teacher live screen exists. If any one of them fails,
            // the flag is false.
            liveOpenInWindow = !scene.isLiveWindow && openInWindow
                               && AppModule.IsInLiveCourse
                               && UIModule.IsSubWindowMode
                               && UIModule.SubwindowTeacherLiveScreen != null;

            enableAnswerQuestionAnimation = config.ReadBool("enableAnswerQuestionAnimation",true);
            if (AppDefines.IsTesting)
            {
                Debug.Log(string.Format("{0} openInWindow: {1}, liveOpenInWindow: {2}. isInLive: {3} isSubwindow: {4} hasTeacherScreen: {5}", TAG, openInWindow, liveOpenInWindow, AppModule.IsInLiveCourse, UIModule.IsSubWindowMode, UIModule.SubwindowTeacherLiveScreen != null));
            }
            // Removes leading and trailing whitespace from both URLs. A missing key reads as ""
            // and stays "".
            h5Url = h5Url.TrimStart().TrimEnd();
            kanbanUrl = kanbanUrl.TrimStart().TrimEnd();

            // Each entry must have actionType "Open" or "Close". Any other value throws
            // NotSupportedException inside the constructor, and ToArray makes the whole array
            // build at once, so one bad entry fails the whole object.
            actions = config.ReadArray("actions")
                .Select<IConfig, ObjectAction>((i) =>
                {
                    var actionType = i.ReadString("actionType");
                    switch (actionType)
                    {
                        case "Open":
                            return new OpenH5Action(this, i);
                        case "Close":
                            return new CloseH5Action(this, i);
                        default:
                            throw new NotSupportedException("Not support action type: " + actionType);
                    }
                }).ToArray();
        }

        /// <summary>
        /// Does nothing if the stage has no H5Element under this object's uniqueName.
        /// </summary>
        public void Retry(IPlayer player)
        {
            var element = player.GetElementFromStage(this.uniqueName) as H5Element;
            if (element != null)
            {
                element.Retry();
            }
        }

        public override void CreateElements(IPlayer player)
        {
            var element = new H5Element(this, player);
            element.id = this.id;
            element.name = this.uniqueName;
            element.MakeFullScreen();// 全屏互动
            
            player.AddElementToStage(element);
        }
        
        
        public override void BuildEvent(IPlayer player, GUIElement element, string eventType, SceneCommand cmd, string conditionCode)
        {
            // isComplete and isClose both register on onComplete_<uniqueName>, which BuildTree
            // sends as its last step. Only the tree name differs, for example "page1_isClose".
            // Every other event type goes to the base class.
            if (eventType == "isComplete" || eventType == "isClose")
            {
                string treeName = this.uniqueName + "_" + eventType;
                var builder2 = new BehaviorTreeBuilder(treeName);
                cmd.BuildActionNode(player, this, scene, builder2, true);
                var tree = builder2.Build();
                player.EventDispatcher.AddEventListener("onComplete_" + this.uniqueName, tree);
            }
            else
            {
                base.BuildEvent(player, element, eventType, cmd, conditionCode);
            }
        }

        /// <summary>
        /// Virtual so subclasses can replace the whole sequence. Each step starts only after the
        /// one before it returns Success.
        /// </summary>
        public virtual void BuildTree(IPlayer player, BehaviorTreeBuilder builder)
        {
            //播放动作 - 素材动作
            builder.Sequence("Sequence")
                //1.素材发送begin事件 触发结算的弹窗，记录认知和能力值变更
                .Do(new BeginAction(player, this))
                .Do(new ShowAction(this.uniqueName))
                //2.waitSuccess h5element是否成功加载好
                .Do("WaitSuccessOrClose", () =>
                {
                    // 尝试播放下一个视频
                    player.VideoPlayerStreaming?.TryCacheNextVideo(this);
                    var element = player.GetElementFromStage(this.uniqueName) as H5Element;
                    // Keeps running while the element exists, is not closed and has not loaded. It
                    // succeeds in three cases: the element is missing, the element was closed
                    // before loading, or the page has loaded. Only the loaded case reports
                    // LoadSuccess and may capture the webview.
                    if (element is { IsClosed: false } && !element.IsPageLoaded)
                    {
                        return BTNodeStatus.Running;
                    }
                    else
                    {
                        if(element is { IsPageLoaded: true })
                        {
                            player.GetLearningProxy()?.ReportLearningEvent(
                                EventBuilder.BuildEventJson(EventBuilder.EventType.LoadSuccess,
                                    SourceType, SourceId, ParentType, ParentId,GetEventData()), false,null);
                            
                            //移动端 淡出时 插入全屏截图
                            if (AVGStage.Instance.IsMobileFading())
                            {
                                // CaptureWebview is async void and is not awaited, so the tree
                                // goes on at once while the capture finishes over later frames.
                                CaptureWebview(player);
                            }
                        }

                        return BTNodeStatus.Success;
                    }
                })
                //3.waitFinish h5 clickClose之后才将H5chong element中移除
                .Do("WaitingH5Close", () =>
                {
                    var element = player.GetElementFromStage(this.uniqueName) as H5Element;
                    // Waits here until SetIsClosed(true) is called, for example by CloseH5Action.
                    // A missing element counts as closed.
                    if (element is { IsClosed: false })
                    {
                        return BTNodeStatus.Running;
                    }

                    return BTNodeStatus.Success;
                })
                // 等待对讲机播放停止
                .Do("WaitWalkieTalkieStop", () =>
                {
                    AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                    bool isQueueFinish = appProxy != null && appProxy.IsConnectFromQueue;
                    // Stays Running while a walkie-talkie clip plays or while
                    // appProxy.IsConnectFromQueue is true. A missing AppProxy counts as false for
                    // the second check.
                    return (WalkieTalkieManager.IsPlaying || isQueueFinish) ? BTNodeStatus.Running : BTNodeStatus.Success;
                })
                .Do("PrepareTransition", () =>
                {
                    // 在素材销毁前 创建要用到纹理
                    AVGStage.Instance.PrepareTexture4Transition(this);
                    // Runs while the element is still shown, before the one-frame delay and
                    // HideAction, so the transition textures are built from a live page.
                    return BTNodeStatus.Success;
                })
                //2第二帧执行，销毁webview
                .Do(new DelayFrameAction(1))
                // 5. history
                .Do(new HideAction(this.uniqueName))
                .Do(new EndAction(player, this))
                .Do(new SendEventAction(player.EventDispatcher, "onComplete_" + this.uniqueName, this.uniqueName)) // 类回调，触发素材之后的逻辑执行
                .End();
        }

        public override JsonData GetEventData()
        {
            JsonData data = new JsonData();
            // The costSec key holds the value returned by GetActiveTimeCostMillisecond for
            // StartTimeActivity.
            data["costSec"] = TimeUtil.GetActiveTimeCostMillisecond(StartTimeActivity);
            return data;
        }

        /// <summary>
        /// IsWaitCapture is true only while the capture is taken. After that the browser is moved
        /// out and made transparent so the capture shows in its place. The capture ends and alpha
        /// goes back to 1 only once the mobile fade has finished.
        /// </summary>
        async void CaptureWebview(IPlayer player)
        {
            var element = player.GetElementFromStage(this.uniqueName) as H5Element;
            HotLog.Debug($"{TAG}CaptureWebview begin at ={Time.frameCount}");
            element.IsWaitCapture = true;
            const string captureId = "FadeH5Element";
            await UIUtil.BeginCaptureWebView(captureId);
            element.IsWaitCapture = false;
            element.MoveOutBrowser(true);
            element.SetWebviewAlpha(0);
            HotLog.Debug($"{TAG}CaptureWebview end at ={Time.frameCount}");

            await AVGStage.Instance.WaitMobileFading();
            UIUtil.EndCaptureWebView(captureId);

            element.SetWebviewAlpha(1);
        }
    }

    public class OpenH5Action : ObjectAction
    {
        public OpenH5Action(SceneObject o, IConfig config) : base(o, config)
        {
        }

        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            // Only an SoH5 target adds nodes; any other target just logs and leaves the builder
            // unchanged.
            if (obj is SoH5 h5)
            {
                h5.BuildTree(player, builder);
            }
            else
            {
                Debug.Log(SoH5.TAG + "action target is not h5 object, it can not be true!");
            }
        }

        public override bool IsImmediately()
        {
            // The subtree this action builds runs across many frames, until the page closes.
            return false;
        }
    }
    
    public class CloseH5Action : ObjectAction
    {
        public CloseH5Action(SceneObject o, IConfig config) : base(o, config)
        {
        }

        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            // Always returns Success, even when no element is found; in that case it logs "NULL"
            // as the name.
            builder.Do("CloseH5", () =>
            {
                var e = player.GetElementFromStage(obj.uniqueName) as H5Element;
                string name = e != null ? e.name : "NULL";
                Debug.Log(SoH5.TAG + "Close action is called, element=" + name);
                if(e!=null)
                {
                    // Setting IsClosed lets both wait steps in BuildTree complete.
                    e.SetIsClosed(true);
                }
                return BTNodeStatus.Success;
            });
        }
    }
}
