/*
 * Describes a video scene object and plays it through one shared stage element named VideoPlayer,
 * so CreateElements, LoadElements and UnloadElements do nothing. The constructor maps playPattern
 * to a SizeType and works out fullscreen or the window's centre and size. BuildTree shows and
 * configures the shared player, plays the URL and records the duration for gold-reward units. Only
 * if the player still belongs to this object does it then hide the player, end the object, mark
 * the video watched and send onComplete_ plus uniqueName. SetVideoSeek seeks at once or saves the
 * position for setup.
 */
using System.Linq;
using Dravilix.Morton3D.Runtime;
using LitJson;
using Scripts.Hotfix;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Dravilix.Morton3D.Player.Config
{
    public class SoVideo : SceneObject
    {
        public enum SizeType
        {
            Screen,
            Window,
            LargeWindow,
            View
        }

        #region Members

        public SizeType size;
        public Vector2Int pos;
        public Vector2Int viewSize;
        public bool stayEnd;
        public bool fastForward;
        public OnlineRes videoRes;
        public OnlineRes fallbackVideoRes;
        bool isFullscreen;
        float viewX;
        float viewY;
        float viewWidth;
        float viewHeight;
        
        /*
         * 支持个性化题库置换
         */
        public bool allowPersonalizedReplacement;

        /// <summary>
        /// -1 means no pending seek. SetVideoSeek stores a position here when the shared player is
        /// not on stage, and the setup step applies it once.
        /// </summary>
        public float videoPlaySeek = -1f;

        #endregion

        public SoVideo(IConfig config) : base(config)
        {
            // The config value LargeWindows maps to LargeWindow, and any unrecognised playPattern
            // throws, so construction fails.
            size = config.ReadString("playPattern") switch
            {
                "Screen" => SizeType.Screen,
                "Window" => SizeType.Window,
                "LargeWindows" => SizeType.LargeWindow,
                "View" => SizeType.View,
                _ => throw new System.ArgumentOutOfRangeException()
            };
            pos = new Vector2Int(config.Read("windowCoordinate").ReadInt("x"),
                config.Read("windowCoordinate").ReadInt("y"));
            stayEnd = config.ReadBool("isStayEnd");
            // fastForward is the negation of isForward: isForward false gives fastForward true,
            // which later feeds canFastForward.
            fastForward = !config.ReadBool("isForward");
            videoRes = new OnlineRes(config.Read("videoUrl"), false);
            // Width and height default to 1334 by 750 and are used only by the View pattern.
            viewSize = new Vector2Int(config.ReadInt("width", 1334), config.ReadInt("height", 750));
            allowPersonalizedReplacement = config.ReadBool("allowPersonalizedReplacement", false);
            if (allowPersonalizedReplacement)
            {
                // The fallback keeps the configured video, since BuildTree may replace videoRes
                // with a personalised one.
                fallbackVideoRes = new OnlineRes(config.Read("videoUrl"), false);
            }
            switch (size)
            {
                // Screen and LargeWindow both play fullscreen and leave the view rectangle at
                // zero.
                default:
                    isFullscreen = true;
                    break;
                case SizeType.LargeWindow:
                    isFullscreen = true;
                    break;
                /*
                 * If the video is not fullscreen, we need to calculate the position and size of the video player.
                 */
                case SizeType.Window:
                    isFullscreen = false;
                    viewX = AVGStage.DesignCenter.x;
                    viewY = AVGStage.DesignCenter.y;
                    viewWidth = 694;
                    viewHeight = 390;
                    break;
                case SizeType.View:
                    isFullscreen = false;
                    viewWidth = viewSize.x;
                    viewHeight = viewSize.y;
                    // View positions come from a top-left corner, but the player takes a centre.
                    // With pos (100, 50) and size 400 by 300, the centre is (300, 200).
                    viewX = pos.x + viewWidth * 0.5f;
                    viewY = pos.y + viewHeight * 0.5f;
                    break;
            }
        }

        public override void CreateElements(IPlayer player)
        {
        }

        public override void LoadElements()
        {
        }

        public override void UnloadElements()
        {
        }

        public void SetVideoSeek(float seek)
        {
            if (AVGStage.Instance.GetElement("VideoPlayer") is NewVideoPlayerElement vpe)
            {
                vpe.VideoPlayer.SeekTo(seek);
            }
            else
            {
                videoPlaySeek = seek;
            }
        }

        public void BuildTree(IPlayer player, BehaviorTreeBuilder builder)
        {
            if (allowPersonalizedReplacement)
            {
                // The replacement has to happen before the sequence is built, because PlayAction
                // below takes videoRes's URL at build time.
                var vRes = (player as MortonPlayer).GetSceneVideoRes();
                if (vRes != null)
                {
                    videoRes = vRes;
                }
            }
            builder.Sequence()
                .Do(new BeginAction(player, this, null))
                .Do(new ShowAction("VideoPlayer"))
                .Do("SetupVideoPlayer", () =>
                {
                    if (AVGStage.Instance.GetElement("VideoPlayer") is NewVideoPlayerElement vpe)
                    {
                        // Only a positive pending seek is applied, and it is then reset to -1 so
                        // it is used once.
                        if (videoPlaySeek > 0f)
                        {
                            vpe.VideoPlayer.SeekTo(videoPlaySeek);
                            videoPlaySeek = -1f;
                        }

                        if (allowPersonalizedReplacement)
                        {
                            vpe.VideoPlayer.SetVedioControllerIsShow(false);
                            VeryFacade.Instance.SendNotificationImmediately("EVENT_SET_MORTONSTAGE_COMBO_SWITCH_VP", false);
                        }
                        
                        // Fullscreen playback pauses the stage's audio elements here and resumes
                        // them in the ResumeAudioElements step.
                        if (isFullscreen)
                            AVGStage.Instance.PauseAudioElements(false);
                        vpe.videoName = uniqueName;
                        vpe.videoId = id;
                        // Fast-forward is allowed when the config permits it, when the course is
                        // completed, or when this video id is already in watchedVideos. The end of
                        // this tree fills in watchedVideos.
                        vpe.canFastForward = (fastForward || player.GetLearningProxy().CourseCompleted) ||
                                             player.GetLearningProxy().ChapterLearningProcess.watchedVideos.Contains(id);
                        // Window mode is passed as the opposite of isFullscreen, with the
                        // rectangle worked out in the constructor.
                        vpe.Setup(stayEnd, !isFullscreen, viewX, viewY, viewWidth, viewHeight);
                        if (fallbackVideoRes != null)
                        {
                            vpe.fallbackVideoUrl = fallbackVideoRes.GetURL();
                        }
                        else
                        {
                            vpe.fallbackVideoUrl = string.Empty;
                        }
                        // The shared player keeps this object as its context. The videoName set
                        // above is what the IsTheSame check compares later.
                        vpe.VideoPlayer.context = this;
                        player.VideoPlayerStreaming?.TryCacheNextVideo(this);
                    }

                    return BTNodeStatus.Succeed;
                })
                .Do(new SetGUIOrderAction("VideoPlayer", 1000))
                .Do(new PlayAction("VideoPlayer", videoRes.GetURL(), false))
                .Do("GoldRewardVideoDuration", () =>
                {
                    var lessonPro = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;
                    var appPro = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                    var lessonUnitData = appPro.GetLearningUnit()?.lessonLevelUnitData;
                    // Only gold-reward units record durations. Lengths are stored in milliseconds,
                    // so a totalLen of 12.5 seconds is saved as 12500, and the cache is written at
                    // once.
                    if (lessonPro.IsGoldRewardUnit(lessonUnitData))
                    {
                        //保存视频时长
                        if (AVGStage.Instance.GetElement("VideoPlayer") is NewVideoPlayerElement vpe && vpe.VideoPlayer != null)
                        {
                            float length = vpe.VideoPlayer.totalLen;
                            var nodeId = player.GetLearningProxy().CurrentNodeId;
                            var chapterId = player.GetLearningProxy().ChapterId;
                            GoldProxy goldProxy = VeryFacade.Instance.RetrieveProxy("GoldProxy") as GoldProxy;
                            goldProxy.model.AddOrUpdateVideoDuration(chapterId, nodeId, vpe.videoId, (long)(length * 1000), (vpe.watchedSecondsLength * 1000));
                            goldProxy.model.SaveVideoCache();
                        }
                    }

                    return BTNodeStatus.Succeed;
                })
                .Sequence("")
                .Condition("IsTheSame", () =>
                {
                    // If another video object has taken over the shared player, its videoName
                    // differs and the condition fails. This object's hide, end and completion
                    // steps are then skipped. A missing player passes the check.
                    if (AVGStage.Instance.GetElement("VideoPlayer") is NewVideoPlayerElement vpe)
                    {
                        return vpe.videoName == uniqueName;
                    }

                    return true;
                })
                .Do(new HideAction("VideoPlayer", -1,2))
                .Do(new EndAction(player, this))
                .Do("ResumeAudioElements", () =>
                {
                    if (isFullscreen)
                        AVGStage.Instance.ResumeAudioElements(false);
                    var chapterLearningProcess = player.GetLearningProxy().ChapterLearningProcess;
                    // Adding the id only once keeps watchedVideos free of duplicates, and it
                    // allows fast-forward the next time this video is set up.
                    if (!chapterLearningProcess.watchedVideos.Contains(id))
                    {
                        chapterLearningProcess.watchedVideos.Add(id);
                    }

                    return BTNodeStatus.Succeed;
                })
                .Do(new EyeProtectionAction(player, this))
                .Do(new SendEventAction(player.EventDispatcher, "onComplete_" + uniqueName, uniqueName))
                .End()
                .End();
        }

        public override void BuildEvent(IPlayer player, GUIElement element, string eventType, SceneCommand cmd, string conditionCode)
        {
            // Both event types listen on the onComplete_ event sent at the end of the inner
            // sequence.
            if (eventType == "isComplete" || eventType == "isClose")
            {
                var treeName = uniqueName + "_" + eventType;
                var builder = new BehaviorTreeBuilder(treeName);
                cmd.BuildActionNode(player, this, scene, builder);
                BehaviorTree tree = builder.Build();
                player.EventDispatcher.AddEventListener("onComplete_" + uniqueName, tree);
            }
            else
            {
                base.BuildEvent(player, element, eventType, cmd, conditionCode);
            }
        }

        public override EventBuilder.MortonObjectType SourceType => EventBuilder.MortonObjectType.Video;

        public override JsonData GetEventData()
        {
            return new JsonData
            {
                ["costSec"] = Scripts.Hotfix.TimeUtil.GetActiveTimeCostMillisecond(StartTimeActivity)
            };
        }
    }
}
