/*
 * Builds and drives an exam page for a recorded spoken (optionally filmed) answer. The constructor
 * stacks a background loader that fills the root and a design-sized content component that is
 * scaled to fit and centered. Render then fills the content from the RecordQuestionTemplate, and
 * when the template allows it, adds a RecordVideoFrame. That frame shows a camera preview or an
 * avatar while recording and plays back the saved answer afterwards. Record, redo, submit and next
 * clicks leave the frame only through its OnRecordState, OnQuestionAction and OnQuestionState
 * callbacks, and StartRecord or CancelRecord are separate calls. Update must run every frame: it
 * drives the frame, polls the stem audio state and refits the background.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using FairyGUI;
using Dravilix.Morton3D.Runtime;
using Scripts.Brush;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Application = UnityEngine.Application;
using GButton = FairyGUI.GButton;
using GComponent = FairyGUI.GComponent;
using GImage = FairyGUI.GImage;
using GLoader = FairyGUI.GLoader;
using GObject = FairyGUI.GObject;
using GTextField = FairyGUI.GTextField;
using GTextInput = FairyGUI.GTextInput;
using Object = UnityEngine.Object;
using Texture = UnityEngine.Texture;
using Time = UnityEngine.Time;
using Dravilix.Morton3D.Player;
using System.Text.RegularExpressions;
using Spine;
using Controller = FairyGUI.Controller;
using Font = UnityEngine.Font;
using GRichTextField = FairyGUI.GRichTextField;
using Rect = UnityEngine.Rect;
using RenderTexture = UnityEngine.RenderTexture;
using TextFormat = FairyGUI.TextFormat;
using Texture2D = UnityEngine.Texture2D;
using Vector2 = UnityEngine.Vector2;
using VideoSurface = Agora.Rtc.VideoSurface;
using MediaRecorderStreamType = Agora.Rtc.MediaRecorderStreamType;

namespace Dravilix.Morton3D.Player
{
    public class RecordQuestionContent : ExamQuestionContent
    {
        /// <summary>
        /// Values for the frame's qstate controllers. SetQuestionState, Pause and Update switch on
        /// them: recording shows the camera or avatar, while complete and replay show the saved
        /// answer.
        /// </summary>
        public const    int           QuestionStateRecord   = 0;
        public const    int           QuestionStateComplete = 1;
        public const    int           QuestionStateReplay   = 2;
        /// <summary>
        /// Codes that RecordVideoFrame passes to OnQuestionAction from its redo, submit and next
        /// buttons.
        /// </summary>
        public const    int           QuestionActionRedo    = 0;
        public const    int           QuestionActionSubmit  = 1;
        public const    int           QuestionActionNext    = 2;
        /// <summary>
        /// Codes passed to OnRecordState. Start comes from the record button. Cancel comes from the
        /// cancel button or a failed StartRecord. Complete comes from the end button or the
        /// recording time limit.
        /// </summary>
        public const    int           RecordStateStart      = 0;
        public const    int           RecordStateCancel     = 1;
        public const    int           RecordStateComplete   = 2;
        private         RecordQuestionTemplate template;
        
        private         GLoader       mBgLoader; //背景图
        private         RecordVideoFrame    mRecordVideoFrame;
        
        //保存背景图片大小，计算缩放比率
        private Vector2Int mBackgroundSize;

        /// <summary>
        /// Assigned in CreateStem. PlayAudio, StartStemAudio and Update compare curAudio.Button
        /// against it to tell the stem clip apart from other audio.
        /// </summary>
        private GButton mBtnStemVoice;
        
        //控制语音自动播放流程（提示或语音）
        private bool mIsAutoPlayingStemAudio = false;
        /// <summary>
        /// Set when the stem clip starts, either by a click through PlayAudio or automatically in
        /// StartStemAudio. Update clears it, together with the auto flag, once curAudio no longer
        /// belongs to the stem button.
        /// </summary>
        private bool mIsPlayingStemAudio = false;
        /// <summary>
        /// The first argument tells whether the stem clip was auto-played. The second is true when
        /// the stem clip is not playing or has just stopped.
        /// </summary>
        public  Action<bool, bool> OnStemAudioState;

        private CourseProxy mCourseProxy;
        private AppProxy mAppProxy;
        
        public RecordVideoFrame VideoFrame { get => mRecordVideoFrame;}
        /// <summary>
        /// The order matters: content must be scaled before CenterContent, because centering uses
        /// actualWidth and actualHeight, which include the scale.
        /// </summary>
        public RecordQuestionContent(GComponent root, Question question, EQuestionContentMode mode)
        {
            this._root = root;
            this.question = question;
            this.contentMode = mode;
            mCourseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            mAppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            template = question.template as RecordQuestionTemplate;

            mBgLoader = UIObjectFactory.NewObject(ObjectType.Loader).asLoader;
            mBgLoader.size = root.size;
            mBgLoader.align = AlignType.Center;
            mBgLoader.verticalAlign = VertAlignType.Middle;
            root.AddChild(mBgLoader);
            
            content = UIObjectFactory.NewObject(ObjectType.Component).asCom;
            content.size = new Vector2(AVGStage.DesignWidth, AVGStage.DesignHeight);
            content.name = "content";
            root.AddChild(content);
            
            // Fits the design size inside the root while keeping its aspect ratio. For example, a
            // root wider than the design aspect and twice the design height gets scale 2, with
            // empty margins left and right.
            float curScale = 1;
            if (root.width / root.height > AVGStage.DesignWidth / AVGStage.DesignHeight)
            {
                curScale = root.height / AVGStage.DesignHeight;
            }
            else
            {
                curScale = root.width / AVGStage.DesignWidth;
            }
            
            content.SetScale(curScale, curScale);
            CenterContent();
            
            // Inserted at index 0 so that pictures and the video frame draw beneath the stem and
            // text fields added later by Render.
            picturesLayer = UIObjectFactory.NewObject(ObjectType.Component).asCom;
            content.AddChildAt(picturesLayer, 0);
            
            // Seeds mBackgroundSize and the fill mode before any background texture has loaded.
            UpdateBackgroundImage((int)AVGStage.DesignWidth, (int)AVGStage.DesignHeight);
        }

        public override void Update()
        {
            base.Update();
            
            // While content is hidden, the video frame does not update and no stem-audio end is
            // detected.
            if (content.visible)
            {
                mRecordVideoFrame?.Update();

                //检查语音状态
                if (mIsPlayingStemAudio && curAudio?.Button != mBtnStemVoice)
                {
                    // The stem clip has ended or been replaced, so listeners are told it stopped,
                    // stemIsPlaying is set to page 1 (not playing), and both flags reset so this
                    // fires once.
                    OnStemAudioState?.Invoke(mIsAutoPlayingStemAudio, true);
                    mRecordVideoFrame?.record.stemIsPlayingCtrl.SetSelectedIndex(1);
                    mIsAutoPlayingStemAudio = false;
                    mIsPlayingStemAudio = false;
                }
            }
            
            //默认的背景图大小为1334x750 播放视频时因视频尺寸影响会变化，所以每帧检查大小
            UpdateBackgroundImage(((GLoader)mBgLoader).sourceWidth, ((GLoader)mBgLoader).sourceHeight);
        }
        
        public override void BeginCheckAnswer()
        {
        }

        public override void EndCheckAnswer()
        {
        }

        public override BaseQuestionAnswer GetAnswerEx()
        {
            throw new System.NotImplementedException();
        }

        public override void OnAnswer(EventBuilder.EventType eventType)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds the page from the template. Images, the stem, text fields and the optional video
        /// frame are added in an order that sets their stacking.
        /// </summary>
        public override void Render()
        {
            if (template.backgroundImage != null)
            {
                mBgLoader.url = template.backgroundImage.GetResourcePath();
            }

            // A nonzero videoFrameCoverLayer adds the images before the video frame, so the frame
            // draws over them. With zero, the same images are added after the frame (below) and
            // cover it.
            if (template.videoFrameCoverLayer != 0)
            {
                foreach (var img in template.images)
                {
                    var url = img.url.GetResourcePath();
                    CreateImage(picturesLayer, url, img.pos, img.scale);
                }
            }
            
            CreateStem(content);
            // Text is laid out at screen resolution: the font size is multiplied by the content
            // scale and the field is scaled back by its inverse. Example: content scale 0.5 and
            // fontSize 40 give a 20pt font at scale 2, which still shows as 20 screen pixels.
            float scale = 1f / content.scaleX;
            Vector2 fScale = new Vector2(scale, scale);
            foreach (var text in template.textFields)
            {
                var fontSize = (int) (text.fontSize * content.scaleX);
                var textField = CreateText(content, text.text, fontSize, text.color, text.pos);
                textField.scale = fScale;
            }

            // The frame is created against _root rather than content. Its capture code looks up
            // the child named "content" in that root.
            if (template.videoFrameAllow)
            {
                mRecordVideoFrame = new RecordQuestionContent.RecordVideoFrame(template,_root);
                if (template.separateRecordBtn)
                {
                    // Both branches size the frame to 460 units wide times videoFrameCoverScale.
                    // The vertical factor comes out as 360/518 either way, because the
                    // non-separate frame's height is set to 518.
                    mRecordVideoFrame.component.SetScale(template.videoFrameCoverScale*(460/mRecordVideoFrame.component.width),template.videoFrameCoverScale*(360f/518f));
                }
                else
                {
                    mRecordVideoFrame.component.SetScale(template.videoFrameCoverScale*(460/mRecordVideoFrame.component.width),template.videoFrameCoverScale*(360/mRecordVideoFrame.component.height));
                }
                
                // The coordinate is in content space, because the frame is a child of
                // picturesLayer.
                mRecordVideoFrame.component.xy = new Vector2(template.videoFrameCoordinate.x,template.videoFrameCoordinate.y);
                picturesLayer.AddChild(mRecordVideoFrame.component);
            }

            if (template.videoFrameCoverLayer == 0)
            {
                foreach (var img in template.images)
                {
                    var url = img.url.GetResourcePath();
                    CreateImage(picturesLayer, url, img.pos, img.scale);
                }
            }

            // The template's demonstration video is added a frame later, without blocking Render.
            if (!string.IsNullOrEmpty(template.videoUrl))
            {
                AddShowVideoPlayer().Forget();
            }
        }
        /// <summary>
        /// Yields to the LastUpdate stage of the player loop before creating the view, so it runs
        /// after the current Render call returns. The ShowVideoPlayer instance is not kept in a
        /// field here.
        /// </summary>
        public async UniTask  AddShowVideoPlayer()
        {
            await UniTask.Yield(PlayerLoopTiming.LastUpdate);
            GComponent videoComp = UIPackage.CreateObject("Morton","RQShowVideoPlayer").asCom;
            videoComp.xy = new Vector2(template.videoCoordinate.x,template.videoCoordinate.y);
            videoComp.SetScale(template.videoScale, template.videoScale);
            picturesLayer.AddChild(videoComp);
            new ShowVideoPlayer(videoComp, template.videoUrl);
        }

        protected override void OnRender()
        {
        }

        protected override void OnSetAnswer()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Releases the video frame (camera surface and playback) and the background loader before
        /// the base class disposes the rest. Both fields are nulled, so a repeated call skips them.
        /// </summary>
        public override void Dispose(bool sendEnd = true)
        {
            mRecordVideoFrame?.Dispose();
            mRecordVideoFrame = null;
            mBgLoader?.Dispose();
            mBgLoader = null;
            base.Dispose(sendEnd);
        }

        /// <summary>
        /// Only a pause is handled; on resume nothing restarts, and playback stays paused until the
        /// user acts.
        /// </summary>
        public void OnAppPause(bool pause)
        {
            if (pause)
            {
                mRecordVideoFrame?.Pause();
            }
        }

        public void PauseCurAudio(bool pause)
        {
            if (curAudio == null) return;
            curAudio.IsPaused = pause;
        }

        /// <summary>
        /// Passes the current audio's own button and URL back into PlayAudio, so the result depends
        /// on how PlayAudio treats a request for the audio already held in curAudio. Because
        /// curAudio is non-null, the recording guard in PlayAudio does not block it.
        /// </summary>
        public void StopCurAudio()
        {
            if (curAudio == null) return;
            PlayAudio(curAudio.Button, curAudio.Url);
        }

        /// <summary>
        /// A paused clip counts as not finished, so pausing during a recording does not let the
        /// base class move on as if the audio had completed.
        /// </summary>
        protected override bool IsCurAudioCompleted()
        {
            if (curAudio != null && curAudio.IsPaused) return false; //暂停时语音未播放完，录音结束
            return base.IsCurAudioCompleted();
        }

        public override void PlayAudio(GButton button, string url)
        {
            // New audio is refused only when nothing is loaded and a recording is in progress.
            // When curAudio exists, the call still reaches the base, so the current clip can be
            // acted on.
            if (curAudio == null && mAppProxy.IsRQRecording)
            {
                VeryFacade.Instance.ShowHint("请先完成录音");
                return;
            }
            
            base.PlayAudio(button, url);

            // Checked after the base call, so curAudio reflects what PlayAudio just started. Page
            // 1 of stemIsPlaying means not playing, and this sets the playing state for a manual
            // stem play.
            if (button == mBtnStemVoice && curAudio != null)
            {
                mIsPlayingStemAudio = true;
                mRecordVideoFrame?.record.stemIsPlayingCtrl.SetSelectedIndex(1);
                OnStemAudioState?.Invoke(false, false);
            }
        }

        /// <summary>
        /// Clicks land on the background loader, which sits under content and covers the whole
        /// root.
        /// </summary>
        public void RegisterClickAction( EventCallback0 action)
        {
            mBgLoader.onClick.Add(action);
        }

        public void ShowContent(bool show)
        {
            if (content.visible == show)
                return;
            
            content.visible = show;
        }
        /// <summary>
        /// Auto-plays the stem clip on first entry. In every other case it reports the stem as not
        /// playing.
        /// </summary>
        public void StartStemAudio(bool isFirst)
        {
            // With a video frame, nothing happens until the course proxy reports that recording
            // preparation has been checked. Callers must call again after that check.
            if (!mCourseProxy.RecordPrepareIsChecked && template.videoFrameAllow) return;
            
            // Auto-play needs all four conditions: not answer mode, a stem clip exists, this is
            // the first entry, and the template has no valid answer yet. Otherwise the else branch
            // sets the not-playing state.
            if (isAnswerMode == false && question.stemAudio != null && isFirst && !template.IsAnswerValid())
            {
                AddAutoAudio(mBtnStemVoice, question.stemAudio.GetResourcePath());
                if (curAudio == null)
                {
                    // The clip is queued with AddAutoAudio but started only when no other audio
                    // holds curAudio. The check after PlayAutoAudio confirms the queued stem clip
                    // is the one that actually started before flagging it as auto-playing.
                    PlayAutoAudio();

                    //检查当前播放语音是否是语音，是则更新语音播放图标状态
                    if (curAudio?.Button == mBtnStemVoice && curAudio.IsAuto)
                    {
                        mIsAutoPlayingStemAudio = true;
                        mIsPlayingStemAudio = true;
                        OnStemAudioState?.Invoke(mIsAutoPlayingStemAudio, false);
                        mRecordVideoFrame?.record.stemIsPlayingCtrl.SetSelectedIndex(0);
                    }
                }
            }
            else
            {
                // Tells listeners the stem is idle (not auto, not playing), so their icons start
                // in the stopped state.
                OnStemAudioState?.Invoke(false, true);
                mRecordVideoFrame?.record.stemIsPlayingCtrl.SetSelectedIndex(1);
            }
        }
        
        /// <summary>
        /// Creates the stem text and its voice button from the package and wires the click rules
        /// for replaying the stem audio.
        /// </summary>
        private void CreateStem(GComponent parent)
        {
            var clone       = UIPackage.CreateObject("Morton", "RQStem").asCom;
            var txtStem     = clone.GetChild("txtStem").asRichTextField;
            // Uses the same inverse-scale font trick as Render, so the stem text renders sharply
            // at the current content scale.
            var fScale      = new Vector2(1f / content.scaleX, 1f / content.scaleX);
            var fFormat     = txtStem.textFormat;
            fFormat.size    = (int) (fFormat.size * content.scaleX);
            txtStem.textFormat = fFormat;
            txtStem.scale   = fScale;
            txtStem.text    = question.stem;

            clone.xy = question.stemCoordinate;
            clone.GetController("hasAudio").SetSelectedPage(question.stemAudio != null ? "yes" : "no");
            if (question.stemAudio != null)
            {
                // The button is placed 15 units to the right of the text's actual rendered width.
                // For example, text at x 40 that is 300 wide puts the button at x 355.
                clone.GetChild("btnVoice").x = txtStem.x + txtStem.actualWidth + 15;
            }

            mBtnStemVoice = clone.GetChild("btnVoice").asButton;
            // Clicks are refused while an auto-played clip runs (tracked with code 0) and while
            // recording. Otherwise a click from idle is tracked as 1, a click while manual audio
            // plays is tracked as 2, and then the stem URL goes to PlayAudio.
            mBtnStemVoice.onClick.Add(() =>
            {
                if (curAudio != null && curAudio.IsAuto)
                {
                    VeryFacade.Instance.ShowHint("不要着急，请先听完哦~");
                    mCourseProxy.LearningProxy.TrackAudioQuestionAudioPlayClick(0);
                } 
                else if (mAppProxy.IsRQRecording)
                {
                    VeryFacade.Instance.ShowHint("请先完成录音");
                }
                else
                {
                    if (curAudio == null)
                    {
                        mCourseProxy.LearningProxy.TrackAudioQuestionAudioPlayClick(1);
                    }
                    else
                    {
                        mCourseProxy.LearningProxy.TrackAudioQuestionAudioPlayClick(2);
                    }
                    
                    PlayAudio(mBtnStemVoice, question.stemAudio.GetResourcePath());
                }
            });
            
            parent.AddChild(clone);
        }

        private void UpdateBackgroundImage(int sourceWidth, int sourceHeight)
        {
            //检查大小变化,计算缩放比率
            if (sourceWidth > 0 && sourceHeight > 0 && (mBackgroundSize.x != sourceWidth || mBackgroundSize.y != sourceHeight))
            {
                // Fill is recomputed only when a positive size differs from the stored one. A zero
                // size, for example while a texture is still loading, keeps the previous fill.
                mBackgroundSize.x = sourceWidth;
                mBackgroundSize.y = sourceHeight;

                // The image aspect is compared with the root aspect. For example, a 1334x750 image
                // (1.78) in a 1024x768 root (1.33) is wider, so it is scaled to match height and
                // spills past the sides.
                var scaleX = (float) mBackgroundSize.x / mBackgroundSize.y;
                var scaleY = _root.width / _root.height;
                
                if (scaleX > scaleY)
                {
                    mBgLoader.fill = FillType.ScaleMatchHeight;
                }
                else
                {
                    mBgLoader.fill = FillType.ScaleMatchWidth;
                }
            }
        }
        
        /// <summary>
        /// Centers the scaled content in its anchor parent, or else in its parent, or else in the
        /// stage root. An anchor parent's position is added, so the coordinates end up in that
        /// parent's space.
        /// </summary>
        private void CenterContent()
        {
            GComponent parent;
            if (content.anchorParent != null)
                parent = content.anchorParent;
            else
                parent = content.parent ?? content.root;

            // Example: parent width 1920 and content actualWidth 1600 give x = 160. The result is
            // truncated to an int.
            var x =
                (int)((parent.width - content.actualWidth) / 2 +
                            (content.anchorParent != null ? parent.position.x : 0));
            var y =
                (int)((parent.height - content.actualHeight) / 2 +
                            (content.anchorParent != null ? parent.position.y : 0));
            content.SetXY(x, y, true);
        }

        /// <summary>
        /// Reads the whole recorded file named by the template answer into memory and stamps it
        /// with local now. It returns null when that path holds no file.
        /// </summary>
        public AVUploadInfo BuildVideoUploadInfo()
        {
            if (System.IO.File.Exists(template.answer.video.url))
            {
                var avInfo = new AVUploadInfo()
                {
                    bytes = System.IO.File.ReadAllBytes(template.answer.video.url),
                    ext = System.IO.Path.GetExtension(template.answer.video.url),
                    time = DateTime.Now,
                    duration = template.answer.video.duration
                };
                return avInfo;
            }
            return null;
        }

        /// <summary>
        /// A muted, looping preview player for the template's demonstration video. Play and Pause
        /// input are ignored, and the time label is never updated.
        /// </summary>
        private class ShowVideoPlayer : VideoPlayerControl
        {
            private Controller    _controllbarBarTypeCtrl;
            private Controller    _existVideoCtrl;
            private GObject       _btnMax;

            private bool _showProgressTimeOnly;

            public Action       OnPrepared;
            public Action<bool> OnMinMax;
            public GLoader loader { get { return _videoLoader; } }

            public bool prepared { get { return _videoPlayer != null && _videoPlayer.isPrepared; } }

            /// <summary>
            /// The base constructor creates the player through the CreateVideoPlayer override
            /// below. After that, this constructor picks the compact control bar and mutes the
            /// output.
            /// </summary>
            public ShowVideoPlayer(GComponent view, string url, bool autoPlay = true,
                VideoPlayers playerType = VideoPlayers.Default) : base(view,url,autoPlay,playerType)
            {
                var controlBar = view.GetChild("videoController").asCom;
                _controllbarBarTypeCtrl = controlBar.GetController("type");
                _controllbarBarTypeCtrl.selectedIndex = 0;
                _labTime.text = "00:00";
                _autoPause = false;
                _showController = view.GetController("show");
                _loadingCtl = view.GetController("loading");
                _showProgressTimeOnly = true;
                UpdateProgressLayout();
                // Volume 0 keeps the demonstration silent, so it does not compete with the stem
                // audio or a recording.
                _videoPlayer.volume = 0f;
            }

            protected override void BeginPlay()
            {
                _isPlaying = true;
                _videoPlayer.Play();
                _loadingCtl.SetSelectedPage("false");
                _btnPlay.selected = true;
                _hideControllerTime = _settingsHideTime;
                _showController.SetSelectedPage("true");
                VideoPlayerControl.Current = this;
                RefreshTimeLabel(true);
            }

            protected override void UpdateTimeLabel()
            {
                RefreshTimeLabel();
            }

            /// <summary>
            /// Rewinds to zero and calls BeginPlay again, so OnComplete fires at the end of every
            /// pass while the video loops.
            /// </summary>
            protected override void OnVideoFinish()
            {
                _isPlaying = false;
                _videoPlayer.time = 0f;
                _videoPlayer.Pause();
                _showController.SetSelectedPage("true");
                _isTouchCompleted = true;
                _videoProgress.value = 0;
                _loadingCtl.SetSelectedPage("false");
                OnComplete?.Invoke();
                RefreshTimeLabel(true);
                BeginPlay();
            }

            /// <summary>
            /// Left empty, so a click on the play button does not stop the looping preview.
            /// </summary>
            protected override void OnClickBtnPlay()
            {
            }

            /// <summary>
            /// Left empty, so Pause calls from outside leave this preview running.
            /// </summary>
            public override void Pause()
            {
            }

            /// <summary>
            /// WAV files always use AVPro. A VLC choice, whether passed explicitly or taken from
            /// the global VideoPlayerType when Default is passed, is also replaced by AVPro, so
            /// this player is never VLC.
            /// </summary>
            protected override void CreateVideoPlayer(bool autoPlay, VideoPlayers playerType)
            {
                if (_url.EndsWith(".wav"))
                {
                    playerType = VideoPlayers.AVPro;
                }
                else
                {
                    if (playerType == VideoPlayers.Default)
                    {
                        if(VideoPlayerType.VideoPlayer == VideoPlayers.VLC)
                        {
                            playerType = VideoPlayers.VLC;
                        }
                    }

                    if (playerType == VideoPlayers.VLC)
                    {
                        playerType = VideoPlayers.AVPro;
                    }
                }

                base.CreateVideoPlayer(autoPlay, playerType);
            }

            private void RefreshTimeLabel(bool complete = false)
            {
            }

            public void UpdateProgressLayout()
            {
            }
        }
        
        /// <summary>
        /// Wraps the record, cancel and end-record controls plus the countdown ring of one record
        /// panel. The ring's time-limit callback reaches the owner through OverTimeAction.
        /// </summary>
        public class RecordComponent
        {
            public readonly    Controller       stemIsPlayingCtrl; //当Stem是语音时，检测语音是否播放：0-正在播放 1-未播放
            public readonly    GButton          btnRecord;
            public readonly    GButton          btnCancel;
            public readonly    GComponent          btnEndRecord;
            public readonly    Controller       recordCtrl; //0-未录制 1-正在录制 2-已完成录制
            public readonly    Controller       firstCtrl; //0-没点击过 1-如果可以让孩子点击一下看看
            public readonly    GImage           anim;
            public readonly    Controller       tipsCtrl;
            public readonly    GTextField       txtTips;
            private            bool             recording;
            private            float            curTime;
            public Action      OverTimeAction;
            
            //是否单独的视频录制页面 专项的有这个要求
            private            bool             isAudioStyle = false;
            
            /// <summary>
            /// Leaves every readonly control null. Only the derived RecordComponentSeparate uses
            /// it.
            /// </summary>
            public RecordComponent()
            {
            }
                
            /// <summary>
            /// The audio style takes its end control and ring from comEndRecord, and the default
            /// style from btnEndRecord. The other children and controllers have the same names in
            /// both layouts.
            /// </summary>
            public RecordComponent(GComponent root,bool _isAudioStyle = false)
            {
                isAudioStyle = _isAudioStyle;
                stemIsPlayingCtrl = root.GetController("stemIsPlaying");
                btnRecord         = root.GetChild("btnRecord").asButton;
                btnCancel         = root.GetChild("btnCancel").asButton;
                if (isAudioStyle)
                {
                    btnEndRecord = root.GetChild("comEndRecord").asCom;
                    anim=root.GetChildByPath("comEndRecord.anim").asImage;
                }
                else
                {
                    btnEndRecord = root.GetChild("btnEndRecord").asCom;
                    anim=root.GetChildByPath("btnEndRecord.anim").asImage;
                }
                
                recordCtrl        = root.GetController("state");
                firstCtrl         = root.GetController("first");
                tipsCtrl= root.GetController("tips");
                txtTips           = root.GetChild("tips").asTextField;
            }
            /// <summary>
            /// Runs an async loop about every 30 ms. The loop fills the ring in proportion to the
            /// elapsed real time and ends when StopAnim clears recording or when the time limit is
            /// reached.
            /// </summary>
            public async void PlayAnim(int _max)
            {
                recording = true;
                curTime  = Time.realtimeSinceStartup;
                // The limit is cut by 200 ms, so the ring and the timeout finish slightly early.
                // For example, a 120000 ms maximum ends after 119800 ms.
                _max -= 200;
                tipsCtrl.selectedIndex = 0;
                while (recording)
                {
                    float time = (Time.realtimeSinceStartup - curTime) * 1000;
                    anim.fillAmount = time / _max;
                    // The loop stops on timeout only when OverTimeAction is set; without it, the
                    // ring keeps running past full.
                    if (time >= _max&& OverTimeAction!=null)
                    {
                        recording = false;
                        OverTimeAction?.Invoke();
                        break;
                    }
                    // The countdown tip appears only for limits over 60 s, once fewer than 10 s
                    // remain. Example: limit 119800 at 110500 elapsed leaves 9300 ms, which shows
                    // 9 seconds.
                    if (_max>60000&&(_max-time)<10*1000)
                    {
                        tipsCtrl.selectedIndex = 1;
                        txtTips.text = $"还有{(int)(_max - time)/1000}s结束录音";
                    }
                    await  FSTask.Delay(30);
                }

            }

            /// <summary>
            /// Clearing recording ends the PlayAnim loop at its next check, within about 30 ms. The
            /// ring's fill is not reset here.
            /// </summary>
            public void StopAnim()
            {
                recording = false;
                tipsCtrl.selectedIndex = 0;
            }
        }

        public class RecordComponentSeparate : RecordComponent
        {
            public RecordComponentSeparate(GComponent root):base()
            {
                
            }
        }
        
        /// <summary>
        /// Owns the video panel of the question: a camera preview or avatar while recording,
        /// playback of the saved answer afterwards, and the action buttons. Its qstate controller
        /// decides which view shows and what Update drives.
        /// </summary>
        public class RecordVideoFrame
        {
            private GComponent _recordQuestionContentroot;
            private GComponent root;
            private GLoader    loader;
            VideoSurface m_mine_camera;

            private LivePlayerAgoraRecord m_agora;
            private Controller            stateCtrl;
            private Controller            qstateCtrl;
            private Controller            qstateCtrl2;
            private RTTComponent          rttComponent;
            private VideoAvatarPlayer     video;
            private RTTModel              mVideoAvatar;
            
            private RecordQuestionTemplate    mTemplate;
            private AppProxy mAppProxy;
           
            //保存外面的回调 state:0=录制状态，1=完成状态
            public Action<int> OnQuestionState;
            //保存外面的回调 action:0=重做，1=提交
            public Action<int> OnQuestionAction;
            //保存外面的回调 record_state:0=开始，1=取消或重制，2=录制完成
            public Action<int> OnRecordState;
            public readonly RecordComponent record;
            public Controller tipHandCtrl;
            public Transition retryHandAnim;
            public Transition submitHandAnim;
            public Controller HideSubmitCtrl;
            private          Controller        submitingCtrl;
            private Transition summitingAnim;
            private GComponent buttomComponent;
            /// <summary>
            /// These are the submit, redo and next buttons. They are made transparent while
            /// CaptureScreenshotAsTexture renders, so they do not appear in the screenshot.
            /// </summary>
            private List<GObject> captureHiddenObjects = new List<GObject>();
            public GComponent component
            {
                get { return root; }
            }

            public GComponent ButtomComponent
            {
                get { return buttomComponent; }
            }
            /// <summary>
            /// Set when the record button is clicked, not when StartRecord succeeds. The
            /// minimum-duration check in OnEndRecordButtonClicked measures from this moment.
            /// </summary>
            private long recordStartTime = 0;
            private bool isSubmitting = false;//提交动画过程中不能重做

            /// <summary>
            /// This and hasCameraDevice both read the local student's VideoWork flag. Before
            /// SetAgora is called, both report true.
            /// </summary>
            public bool hasCameraPermission
            {
                get{
                    if(m_agora!=null)
                        return m_agora.SelfStudentData.VideoWork;
                    else
                        return true;
                }   
                    
            }
            public bool hasCameraDevice
            {
                get{
                    if(m_agora!=null)
                        return m_agora.SelfStudentData.VideoWork;
                    else
                        return true;
                }   
            }
            
            /// <summary>
            /// Builds the frame from the package and chooses between two layouts: one with buttons
            /// inside the frame, and one that uses a separate bottom panel from the outer page.
            /// </summary>
            public RecordVideoFrame(RecordQuestionTemplate template,GComponent ContentRoot)
            {
                _recordQuestionContentroot = ContentRoot;
                root = UIPackage.CreateObject("Morton", "RQVideoFrame").asCom;
                mTemplate = template;
                var viewArea = root.GetChild("viewArea").asCom;
                // Separate mode looks up sepVideo in the parent of the content root, so
                // ContentRoot must already be attached to a parent when this constructor runs. The
                // frame is then cut to 380 units, which is only the view area.
                if (mTemplate.separateRecordBtn)
                {
                    buttomComponent = ContentRoot.parent.GetChild("sepVideo").asCom;
                    root.height = 380;
                }
                else
                {
                    // The integrated buttons sit inside the frame at y 380, under the view area,
                    // and the frame height 518 leaves 138 units for them.
                    buttomComponent = UIPackage.CreateObject("Morton", "RQVideoFrameButtons").asCom;
                    root.height = 518;
                    root.AddChild(buttomComponent);
                    buttomComponent.x = 0;
                    buttomComponent.y = 380;
                }
                
                loader = viewArea.GetChild("icon").asLoader;
                video = new RecordQuestionContent.VideoAvatarPlayer(viewArea.GetChild("video").asCom);
                stateCtrl  = root.GetController("state");
                qstateCtrl = root.GetController("qstate");
                qstateCtrl2 = buttomComponent.GetController("qstate");
                tipHandCtrl =buttomComponent.GetController("tipHand");
                tipHandCtrl.SetSelectedPage("hide");
                retryHandAnim = buttomComponent.GetTransition("retryHandMove");
                submitHandAnim = buttomComponent.GetTransition("submitHadMove");
                // The avatar renderer is inserted at the camera loader's index and aligned to it,
                // so the avatar and the camera preview take the same spot.
                rttComponent = new RTTComponent();
                rttComponent.OnModelPrepareFinished += HandleAvatarPrepared;
                rttComponent.AddAsChild(viewArea, viewArea.GetChildIndex(loader));
                rttComponent.AlignWith(loader);

                // Only one record panel is wired; the other panel is hidden so that it cannot
                // receive clicks.
                if (mTemplate.separateRecordBtn)
                {
                    record = new RecordComponent(buttomComponent.GetChild("audioRecord").asCom,  true);
                    buttomComponent.GetChild("record").asCom.visible = false;
                }
                else
                {
                    record = new RecordComponent(buttomComponent.GetChild("record").asCom,  false);
                    buttomComponent.GetChild("audioRecord").asCom.visible = false;
                }
                
                record.btnRecord.onClick.Set(OnRecordButtonClicked);
                record.btnCancel.onClick.Set(OnCancelButtonClicked);
                record.btnEndRecord.onClick.Set(OnEndRecordButtonClicked);
                // The first-use hint shows until the record button is first clicked.
                // OnRecordButtonClicked then stores 0 in PlayerPrefs, so the hint stays off in
                // later sessions.
                record.firstCtrl.SetSelectedIndex(PlayerPrefs.GetInt("first_enter_video_speaking", 1));
                record.OverTimeAction =new Action(_overTimeRecord);
                HideSubmitCtrl = buttomComponent.GetController("hideSubmit");
                buttomComponent.GetChild("btnSubmit").onClick.Set(OnSubmitButtonClicked);
                buttomComponent.GetChild("btnRedo").onClick.Set(OnRedoButtonClicked);
                buttomComponent.GetChild("btnRedo2").onClick.Set(OnRedoButtonClicked);
                buttomComponent.GetChild("btnNext").onClick.Set(OnNextButtonClicked);
                submitingCtrl = buttomComponent.GetChild("btnSubmit").asCom.GetController("submit");
                summitingAnim = buttomComponent.GetChild("btnSubmit").asCom.GetTransition("submitting");
                captureHiddenObjects.Add(buttomComponent.GetChild("btnSubmit"));
                captureHiddenObjects.Add(buttomComponent.GetChild("btnRedo"));
                captureHiddenObjects.Add(buttomComponent.GetChild("btnRedo2"));
                captureHiddenObjects.Add(buttomComponent.GetChild("btnNext"));

                mAppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            }

            /// <summary>
            /// With the default false argument, this hides the whole group of buttons; pass true to
            /// show it again.
            /// </summary>
            public void HideSumbitAndRedo(bool visible = false)
            {
                buttomComponent.GetChild("btnGroups").asGroup.visible = visible;
            }

            /// <summary>
            /// Toggles the submit button between its idle page and an animated submitting page. The
            /// transition is stopped before the controller is set back to page 0.
            /// </summary>
            public void SetSubmittingState(bool submitting)
            {
                if (submitting)
                {
                    submitingCtrl.SetSelectedIndex(1);
                    summitingAnim.Play();
                }
                else
                {
                    summitingAnim.Stop();
                    submitingCtrl.SetSelectedIndex(0);
                }
            }
            
            
            /// <summary>
            /// The model is kept for ActivateVideoPlayer, which hands it to the playback view when
            /// the answer is shown as an avatar.
            /// </summary>
            public void SetRttModel(RTTModel model)
            {
                mVideoAvatar = model;
                rttComponent.BindRTTModel(model);
            }

            public int GetQuestionState()
            {
                return qstateCtrl.selectedIndex;
            }
            
            /// <summary>
            /// Sets both qstate controllers (frame and button panel) and notifies listeners. It
            /// stops any countdown ring, refreshes the camera status page, and then shows either
            /// answer playback or the live camera or avatar.
            /// </summary>
            public void SetQuestionState(int state)
            {
                qstateCtrl.selectedIndex = state;
                qstateCtrl2.selectedIndex = state;
                OnQuestionState?.Invoke(state);
                record.StopAnim();
                UpdateDevice();
                // Any state other than complete or replay, including unknown values, falls back to
                // the live camera or avatar view.
                switch (state)
                {
                    case QuestionStateComplete:
                    case QuestionStateReplay:
                        ActivateVideoPlayer();
                        break;
                    default:
                        ActivateCameraOrAvatar();
                        break;
                }
            }
            /// <summary>
            /// Reapplies the camera-or-avatar choice only in the recording state, so the playback
            /// view is never replaced.
            /// </summary>
            public void RefreshCameraOrAvatar()
            {
                if (!(qstateCtrl.selectedIndex == QuestionStateComplete || qstateCtrl.selectedIndex == QuestionStateReplay))
                {
                ActivateCameraOrAvatar();
                }   
            }

            /// <summary>
            /// A missing device is reported before a missing permission, and normal shows only when
            /// neither check fails.
            /// </summary>
            public void UpdateDevice()
            {
                if (!hasCameraDevice)
                {
                    stateCtrl.SetSelectedPage("noCam");
                }
                else if (!hasCameraPermission)
                {
                    stateCtrl.SetSelectedPage("noPermission");
                }
                else
                {
                    stateCtrl.SetSelectedPage("normal");
                }
            }

            /// <summary>
            /// Hides both the camera loader and the playback view, so only the avatar renderer is
            /// visible.
            /// </summary>
            public void ActivateAvatar()
            {
                rttComponent.SetVisible(true);
                loader.visible       = false;
                video.root.visible = false;
            }

            /// <summary>
            /// Setting the engine also starts the camera preview at once when the local video
            /// works.
            /// </summary>
            public void SetAgora(LivePlayerAgoraRecord _agora)
            {
                m_agora = _agora;
                enabledCamera(true);
            }

            public void OnVideo(bool _visible)
            {
                // Attaches the video surface lazily, on the first call, to the loader's
                // GameObject, reusing an existing one. It is bound once to the loader for drawing.
                if (m_mine_camera==null)
                {
                    //加入控件的时候创建
                    m_mine_camera=loader.displayObject.gameObject.GetComponent<VideoSurface>();
                    if (m_mine_camera == null)
                        m_mine_camera = loader.displayObject.gameObject.AddComponent<VideoSurface>();
                    m_mine_camera.SetFGUILoader(loader);
                }
                if (_visible)
                {
                    // User id 0 with an empty channel shows the local user's own camera in the
                    // Agora SDK.
                    m_mine_camera.SetForUser(0, "");
                    m_mine_camera.SetEnable(true);
                }
                else
                    m_mine_camera.SetEnable(false);
            }

            public void StopPlaying()
            {
                Pause();
            }

            /// <summary>
            /// Does nothing without an engine or when local video does not work. Otherwise it
            /// starts or stops the preview and shows or hides the surface to match.
            /// </summary>
            protected void enabledCamera(bool _enable)
            {
                if (m_agora == null)
                    return;
                if (!m_agora.SelfStudentData.VideoWork)
                    return;
                
                if (_enable)
                {
                        m_agora.StartPreview();
                }
                else
                {
                    m_agora.StopPreview();
                }

                OnVideo(_enable);
            }
            /// <summary>
            /// Shows the camera preview and hides the avatar and playback views.
            /// </summary>
            public void ActivateCameraCapture()
            {
                enabledCamera(true);
                rttComponent.SetVisible(false);
                loader.visible       = true;
                video.root.visible = false;
            }

            /// <summary>
            /// Stops the camera preview and shows the saved answer. A videoStatus of 1 on the
            /// answer label selects real video; any other value selects avatar-with-audio playback.
            /// </summary>
            public void ActivateVideoPlayer()
            {
                enabledCamera(false);
                rttComponent.SetVisible(false);
                loader.visible = false;
                video.root.visible = true;
                video.ShowVideoOrAvatar(mTemplate.answer.video.url, mVideoAvatar, mTemplate.answer.label.videoStatus == 1);
            }
            
            /// <summary>
            /// Only the playback view is paused; in the recording state this does nothing.
            /// </summary>
            public void Pause()
            {
                if (qstateCtrl.selectedIndex == QuestionStateComplete || qstateCtrl.selectedIndex == QuestionStateReplay)
                {
                    video.Pause();
                }
            }

            /// <summary>
            /// The camera surface component is disabled and destroyed before the root is disposed.
            /// The saved-answer player is released too, and root becomes null, so a second call
            /// does nothing.
            /// </summary>
            public void Dispose()
            {
                if (root != null)
                {
                    if(m_mine_camera!=null)
                    {
                        m_mine_camera.SetEnable(false);
                        GameObject.Destroy(m_mine_camera);
                        m_mine_camera = null;
                    }
                    video.HideVideo();
                    root.Dispose();
                    root = null;
                }
            }

            /// <summary>
            /// During recording, the avatar is updated only while the camera loader is hidden,
            /// which is the avatar fallback. Complete and replay drive the playback view.
            /// </summary>
            public void Update()
            {
                switch (qstateCtrl.selectedIndex)
                {
                    case QuestionStateRecord:
                        if (!loader.visible)
                        {
                            rttComponent.Update();
                        }
                        break;
                    case QuestionStateComplete:
                    case QuestionStateReplay:
                        video.Update();
                        break;
                }
            }

            /// <summary>
            /// Both checks read the same VideoWork flag, so the preview is used when local video
            /// works and the avatar otherwise.
            /// </summary>
            public void ActivateCameraOrAvatar()
            {
                if (hasCameraDevice && hasCameraPermission)
                {
                    ActivateCameraCapture();
                }
                else
                {
                    ActivateAvatar();
                }
            }
            /// <summary>
            /// Requires SetAgora to have been called first, because m_agora is used without a null
            /// check. It unpauses the avatar so that it animates while recording.
            /// </summary>
            public void StartRecord()
            {
                rttComponent.IsPaused = false;
                //录制视频
                MediaRecorderStreamType type =
                    (m_agora.SelfStudentData.VideoWork ? MediaRecorderStreamType.STREAM_TYPE_BOTH :
                        MediaRecorderStreamType.STREAM_TYPE_AUDIO);
                // Records audio plus video when the camera works, and audio only otherwise. The
                // user id is passed as the second argument.
                int result = m_agora.StartRecording(type,
                    String.Format("{0}", mAppProxy.UserId));
                // A nonzero result shows the error code and is reported as RecordStateCancel, so
                // the caller treats it like a user cancel.
                if (result != 0)
                {
                    VeryFacade.Instance.ShowHint($"视频录制失败错误码{result}");
                    OnRecordState?.Invoke(RecordStateCancel);
                }
                else
                {
                    // On success, the panel switches to its recording page, and the ring counts
                    // toward the engine's MaxRecordTime in milliseconds.
                    record.recordCtrl.selectedIndex = 1;
                    record.PlayAnim( m_agora.MaxRecordTime);
                }
            }

            /// <summary>
            /// Pauses the avatar, stops the engine recording and resets the panel to not recorded.
            /// The ring loop also ends.
            /// </summary>
            public void CancelRecord()
            {
                rttComponent.IsPaused = true;
                m_agora.StopRecording();
                record.recordCtrl.selectedIndex = 0;
                record.StopAnim();
            }

            /// <summary>
            /// Runs when the ring reaches its limit and reports the recording as complete, just
            /// like the end button but without the minimum-duration check.
            /// </summary>
            private void _overTimeRecord()
            {
                OnRecordState?.Invoke(RecordStateComplete);
            }

            /// <summary>
            /// Waits until the end of the frame after the model is prepared, then renders one frame
            /// and pauses. This gives a still avatar, unless a recording is already running.
            /// </summary>
            private async void HandleAvatarPrepared()
            {
                await new UnityEngine.WaitForEndOfFrame().AsTask();
                //如果没有录制中，就应该停止播放
                if (!mAppProxy.IsRQRecording)
                {
                    rttComponent.RenderModel();
                    rttComponent.IsPaused = true;
                }
                
            }

            /// <summary>
            /// Clears the submitting flag, stamps the start time and turns off the first-use hint
            /// for good. It only reports RecordStateStart; StartRecord is a separate public call.
            /// </summary>
            private void OnRecordButtonClicked()
            {
                isSubmitting = false;
                recordStartTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                record.firstCtrl.selectedIndex = 0;
                PlayerPrefs.SetInt("first_enter_video_speaking", 0);
                    
                OnRecordState?.Invoke(RecordStateStart);
            }

            private void OnCancelButtonClicked()
            {
                OnRecordState?.Invoke(RecordStateCancel);
            }

            /// <summary>
            /// Example: with minDurationSeconds 3, pressing end 2500 ms after the record click
            /// shows a hint and changes nothing. The recording keeps running.
            /// </summary>
            private async void OnEndRecordButtonClicked()
            {
                var nowTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                if (nowTime - recordStartTime < mTemplate.minDurationSeconds * 1000)
                {
                    VeryFacade.Instance.ShowHint("录制时间过短");
                    return;
                }
                OnRecordState?.Invoke(RecordStateComplete);
            }

            /// <summary>
            /// Takes a screenshot of the whole page without its buttons, uploads it as JPG and
            /// stores the URL in the answer. Any failure leaves an empty string, and the method
            /// returns whatever URL is stored.
            /// </summary>
            public async FSTask<string> CaptureScreenshotAsTexture()
            {
                Texture2D tex = null;
                try
                {
                    // Hides the play buttons and the action buttons before the frame is rendered.
                    video.BeginCaptureScreen();
                    for (int i = 0; i < captureHiddenObjects.Count; i++)
                    {
                        captureHiddenObjects[i].alpha = 0;
                    }
                    // Waits for the end of the frame, so the alpha changes are applied before the
                    // capture draws the page.
                    await new UnityEngine.WaitForEndOfFrame().AsTask();
                    // Renders into a fixed 1334x750 temporary texture, offset by the negated
                    // position of the content child and sized by its actual height.
                    var rt = RenderTexture.GetTemporary(1334, 750);
                    var imgTarget = _recordQuestionContentroot.GetChild("content");
                    CaptureCamera.Capture(_recordQuestionContentroot.displayObject, rt, imgTarget.actualHeight,-imgTarget.xy);
                    for (int i = 0; i < captureHiddenObjects.Count; i++)
                    {
                        captureHiddenObjects[i].alpha = 1;
                    }
                    video.EndCaptureScreen();
                     // The render texture is read back into an RGB24 texture while it is the
                     // active target, and then returned to the temporary pool.
                     tex = new Texture2D(rt.width, rt.height, TextureFormat.RGB24, false);
                    RenderTexture.active = rt;
                    tex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
                    tex.Apply();
                    RenderTexture.ReleaseTemporary(rt);
                    rt = null;
                    imgTarget = null;
                }
                catch (Exception e)
                {
                    // A capture failure sets the URL to empty and skips the upload.
                    Debug.LogErrorFormat(" capture screenshot fail:{0}", e.Message);
                    mTemplate.answer.video.recordCaptureUrl = string.Empty;
                    return mTemplate.answer.video.recordCaptureUrl;
                }
                
                try
                {
                    // On low-memory devices, unused assets are freed and garbage is collected
                    // before JPG encoding and upload add more allocations.
                    if (VeryFS.Framework.App.DeviceInfo.LowMemoryDevice)
                    {
                        Resources.UnloadUnusedAssets();
                        System.GC.Collect();
                    }
                    if (tex != null)
                    {
                        var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                        var answerVideo = mTemplate.answer;
                        var video = answerVideo.video;
                        // The URL returned by the upload becomes the answer's recordCaptureUrl.
                        // OnSubmitButtonClicked polls this field.
                        mTemplate.answer.video.recordCaptureUrl = await courseProxy.LearningProxy.UploadFile(".jpg", tex.EncodeToJPG(), null, null, "");
                    }
                }
                catch (Exception e)
                {
                    mTemplate.answer.video.recordCaptureUrl = string.Empty;
                    Debug.LogErrorFormat(" upload capture fail");
                }

                return mTemplate.answer.video.recordCaptureUrl;
            }
            
            /// <summary>
            /// Submits the answer after trying to attach a screenshot URL. Repeated clicks are
            /// ignored while a submit is running.
            /// </summary>
            public async void OnSubmitButtonClicked()
            {
                //如果还在转写则弹窗停止
                if (PopupRecordMediator.inTxtTransfer)
                {
                    VeryFacade.Instance.ShowHint("正在识别文字，请稍后提交");
                    return;
                }

                // isSubmitting blocks a second submit. Record, redo and next clear it, and the
                // method clears it at its own end.
                if (isSubmitting)
                {
                    Debug.LogFormat("VideoFrame OnSubmitButtonClicked isSubmitting");
                    return;
                }
                isSubmitting = true;
                tipHandCtrl.SetSelectedPage("hide");
                if (submitHandAnim != null && submitHandAnim.playing)
                    submitHandAnim.Stop();
                if (retryHandAnim != null && retryHandAnim.playing)
                    retryHandAnim.Stop();
                // The capture is not awaited. Instead, the loop below polls the URL field 30 times
                // at 100 ms, about 3 seconds, and the submit goes ahead even if the URL is still
                // empty.
                CaptureScreenshotAsTexture();
                int loopNum = 0;
                while (string.IsNullOrEmpty(mTemplate.answer.video.recordCaptureUrl) && loopNum < 30)
                {
                    await FSTask.Delay(100);
                    loopNum++;
                }
                Debug.LogFormat("VideoFrame OnSubmitButtonClicked {0}", mTemplate.answer.video.recordCaptureUrl);
                // The outer handler receives the submit once the capture URL is set or the polling
                // time has run out.
                OnQuestionAction?.Invoke(QuestionActionSubmit);
                isSubmitting = false;
            }

            private void OnRedoButtonClicked()
            {
                isSubmitting = false;
                OnQuestionAction?.Invoke(QuestionActionRedo);
            }

            private void OnNextButtonClicked()
            {
                isSubmitting = false;
                OnQuestionAction?.Invoke(QuestionActionNext);
            }
        }

        /// <summary>
        /// Plays back the saved answer in one of three modes: real video (0), avatar only when
        /// there is no file (1), or avatar with recorded audio (2). The type controller selects the
        /// mode, and play, pause and update all switch on it.
        /// </summary>
        private class VideoAvatarPlayer
        {
            const int TypeVideo       = 0;
            const int TypeAvatar      = 1;
            const int TypeAvatarAudio = 2;

            private GComponent  _rootComponent;
            private GComponent  _videoComponent; //video默认在下面展示
            private GLoader     _captureLoader;
            private Controller _typeCtrl;
            private GObject   _playButton;
            private VideoPlayerImpl _videoPlayer;
            private RTTComponent    _avatarView;

            public GComponent root
            {
                get { return _rootComponent; }
            }

            /// <summary>
            /// The avatar renderer goes in at the video component's index and shares the
            /// play-or-pause click handler with the play button.
            /// </summary>
            public VideoAvatarPlayer(GComponent root)
            {
                _rootComponent = root;
                _captureLoader = _rootComponent.GetChild("captureLdr").asLoader;
                _videoComponent = _rootComponent.GetChild("video").asCom;
                _typeCtrl = root.GetController("type");
                _playButton = _rootComponent.GetChild("btnPlay");
                _playButton.onClick.Add(OnPlayOrPause);
                _avatarView = new RTTComponent();
                _avatarView.OnModelPrepareFinished += HandleAvatarPrepared;
                _avatarView.AddAsChild(_rootComponent, _rootComponent.GetChildIndex(_videoComponent));
                _avatarView.ui.onClick.Add(OnPlayOrPause);
            }

            /// <summary>
            /// Unsubscribes the prepared handler before disposing, so a disposed player cannot call
            /// back into this view.
            /// </summary>
            public void HideVideo()
            {
                if (_videoPlayer != null)
                {
                    _videoPlayer.OnPrepared -= HandleVideoPrepared;
                    _videoPlayer.Dispose();
                    _videoPlayer = null;
                }
            }

            /// <summary>
            /// Always disposes the previous player first, so switching answers never leaves two
            /// players alive.
            /// </summary>
            public void ShowVideoOrAvatar(string url, RTTModel avatar, bool videoWork)
            {
                HideVideo();
                if (!string.IsNullOrEmpty(url)) //有视频
                {
                    _videoPlayer = new VideoPlayerImpl(_rootComponent.GetChild("video").asCom, url);
                    _videoPlayer.OnPrepared += HandleVideoPrepared; 
                    _videoPlayer.OnMinMax += HandleVideoMinMax;
                    _videoComponent.visible = true;
                    // With working video, the avatar is hidden and the player shows its picture.
                    // Otherwise the same file is used for its audio, and the bound avatar animates
                    // in place of the picture.
                    if (videoWork)
                    {
                        _avatarView.SetVisible(false);
                        _videoPlayer.SetExistVideo(true);
                        _typeCtrl.selectedIndex = TypeVideo;
                    }
                    else
                    {
                        _typeCtrl.selectedIndex = TypeAvatarAudio;
                        _videoPlayer.SetExistVideo(false);
                        _avatarView.BindRTTModel(avatar);
                        _avatarView.SetVisible(true);
                    }
                    _videoPlayer.UpdateProgressLayout();
                }
                else //没有视频
                {
                    // Without a file, only the avatar shows, and the video component is hidden.
                    _typeCtrl.selectedIndex = TypeAvatar;
                    _avatarView.BindRTTModel(avatar);
                    _avatarView.SetVisible(true);
                    _videoComponent.visible = false;
                }
            }

            /// <summary>
            /// Makes both play buttons transparent for the screenshot. EndCaptureScreen restores
            /// them.
            /// </summary>
            public void BeginCaptureScreen()
            {
                _playButton.alpha = 0;
                if(_videoPlayer!=null)
                    _videoPlayer.bigPlayButton.alpha= 0;
            }

            public void EndCaptureScreen()
            {
                _playButton.alpha = 1;
                
                if(_videoPlayer!=null)
                    _videoPlayer.bigPlayButton.alpha= 1;
            }

            /// <summary>
            /// In avatar mode only the avatar pauses; in avatar-audio mode both pause; in video
            /// mode only the player pauses.
            /// </summary>
            public void Pause()
            {
                switch (_typeCtrl.selectedIndex)
                {
                    case TypeAvatar:
                        _avatarView.IsPaused = true;
                        break;
                    case TypeAvatarAudio:
                        _avatarView.IsPaused = true;
                        if(_videoPlayer!=null)
                            _videoPlayer.Pause();
                        break;
                    default:
                        if (_videoPlayer != null)
                            _videoPlayer.Pause();
                        break;
                }
            }

            /// <summary>
            /// On maximize, a still copy of the current video frame goes into the capture loader.
            /// This fills the small slot that the moved view leaves behind. On restore, that copy
            /// is disposed.
            /// </summary>
            private void HandleVideoMinMax(bool max)
            {
                if (max)
                {
                    var rt =RenderTexture.GetTemporary((int) _captureLoader.width,
                        (int) _captureLoader.height,0);
                    _videoPlayer.CaptureTo(rt);
                    _captureLoader.scale = _videoPlayer.loader.scale;
                    _captureLoader.texture = new NTexture(rt);
                    // ReleaseTemp returns the temporary render texture to Unity's pool when this
                    // NTexture is disposed.
                    _captureLoader.texture.destroyMethod = DestroyMethod.ReleaseTemp;
                }
                else
                {
                    if (_captureLoader.texture != null)
                    {
                        _captureLoader.texture.Dispose();
                        _captureLoader.texture = null;
                    }
                }
            }
            /// <summary>
            /// Lets playback run just until a frame is shown, then pauses, which leaves a still
            /// first frame. The loading page is forced to 0 meanwhile and restored afterwards.
            /// </summary>
            private async void HandleVideoPrepared()
            {
                var loadingIndex = _videoPlayer.LoadingCtrl.selectedIndex;
                _videoPlayer.LoadingCtrl.selectedIndex = 0;
                // WAV playback waits for more than 0.1 s to have played. Video waits for any
                // progress plus the end of a frame, so the frame is drawn before the pause.
                if (_videoPlayer.Url.EndsWith(".wav"))
                {
                    await FSTask.When(() => _videoPlayer.time > 0.1f);
                }
                else
                {
                    await FSTask.When(() => _videoPlayer.time > 0);
                    await new UnityEngine.WaitForEndOfFrame().AsTask();
                }
                _videoPlayer.LoadingCtrl.selectedIndex = loadingIndex;
                _videoPlayer.Pause();
            }

            /// <summary>
            /// Renders one frame of the newly bound avatar and pauses it, so it shows as a still
            /// until play is clicked.
            /// </summary>
            private async void HandleAvatarPrepared()
            {
                await new UnityEngine.WaitForEndOfFrame().AsTask();
                _avatarView.RenderModel();
                _avatarView.IsPaused = true;
            }

            /// <summary>
            /// Video mode is not handled here; it uses the player's own controls.
            /// </summary>
            private void OnPlayOrPause()
            {
                switch (_typeCtrl.selectedIndex)
                {
                    case TypeAvatar:
                        _avatarView.IsPaused = !_avatarView.IsPaused;
                        break;
                    case TypeAvatarAudio:
                        // Ignored until the player is prepared, so the avatar and the audio cannot
                        // drift out of step with each other.
                        if (_videoPlayer.prepared)
                        {
                            _avatarView.IsPaused = !_avatarView.IsPaused;
                            if (_videoPlayer.IsPlaying)
                                _videoPlayer.Pause();
                            else 
                                _videoPlayer.Play();
                        }
                        break;
                }
            }

            public void Update()
            {
                switch (_typeCtrl.selectedIndex)
                {
                    case TypeAvatar:
                        _avatarView.Update();
                        _playButton.visible = _avatarView.IsPaused;
                        break;
                    case TypeAvatarAudio:
                        _avatarView.Update();
                        // The play button shows only when playback is stopped and the loading page
                        // is neither 0 nor 2. The avatar is paused whenever the audio is not
                        // playing, which keeps the two together.
                        _playButton.visible = !_videoPlayer.IsPlaying && _videoPlayer.LoadingCtrl.selectedIndex != 2 && _videoPlayer.LoadingCtrl.selectedIndex != 0;
                        _avatarView.IsPaused= !_videoPlayer.IsPlaying;
                        break;
                }
            }

            /// <summary>
            /// A full-screen host for the player view. The view is placed over the anchor's rect
            /// and handed back through OnClose.
            /// </summary>
            private class VideoMaxFrame
            {
                private GComponent component;
                private GObject    anchor;
                public Action      OnClose;

                public VideoMaxFrame()
                {
                    component = UIPackage.CreateObject("Morton", "RQMaxVideoFrame").asCom;
                    anchor = component.GetChild("anchor");
                    component.GetChild("btnClose").onClick.Add(OnCloseButtonClicked);
                }
                
                /// <summary>
                /// Moves the view into this frame, adds the frame to the stage root and fits the
                /// view to the anchor. The view is removed from its previous parent when it is
                /// added here.
                /// </summary>
                public void Attach(GComponent view)
                {
                    component.AddChild(view);
                    GRoot.inst.AddChild(component);
                    component.MakeFullScreen();
                    view.xy = anchor.xy;
                    view.size = anchor.size;
                }

                /// <summary>
                /// Removes only the frame; OnClose is expected to give the view a new parent.
                /// </summary>
                private void OnCloseButtonClicked()
                {
                    component.RemoveFromParent();
                    OnClose?.Invoke();
                }
            }
            /// <summary>
            /// Player for the saved answer. It has a maximize mode, a remaining-time label and a
            /// first-frame prepared callback.
            /// </summary>
            private class VideoPlayerImpl : VideoPlayerControl
            {
                private GComponent _minParent;
                private VideoMaxFrame _maxFrame;
                private Controller    _controllbarBarTypeCtrl;
                private Controller    _existVideoCtrl;
                private GGroup        _controllBarGroup;
                private GObject       _btnMax;

                private bool _showProgressTimeOnly;
                
                public Action      OnPrepared;
                public Action<bool> OnMinMax;
                public GButton bigPlayButton { get; private set; }
                public GLoader loader { get { return _videoLoader; } }

                public bool prepared { get { return _videoPlayer != null && _videoPlayer.isPrepared; } }

                public VideoPlayerImpl(GComponent view, string url, bool autoPlay = true,
                    VideoPlayers playerType = VideoPlayers.Default) : base(view,url,autoPlay,playerType)
                {
                    // The original parent is stored so that OnMaxClosed can put the view back
                    // after full screen.
                    _minParent = view.parent;
                    _maxFrame = new VideoMaxFrame();
                    _maxFrame.OnClose += OnMaxClosed;
                    _existVideoCtrl = view.GetController("existVideo");
                    _existVideoCtrl.selectedIndex = 0;
                    
                    bigPlayButton = view.GetChild("btnBigPlay").asButton;
                
                    var controlBar = view.GetChild("videoController").asCom;
                    _controllBarGroup = _videoProgress.group;
                    _btnMax = controlBar.GetChild("btnMax");
                    _btnMax.onClick.Add(OnMaxButtonClicked);
                    _controllbarBarTypeCtrl = controlBar.GetController("type");
                    _controllbarBarTypeCtrl.selectedIndex = 0;
                    _labTime.text = "00:00";
                    // Auto-pause is on, unlike the looping preview, so the answer stops on its
                    // own.
                    _autoPause = true;
                    _showProgressTimeOnly = true;
                    UpdateProgressLayout();
                }

                /// <summary>
                /// OnPrepared fires on every BeginPlay, and VideoAvatarPlayer uses it to pause on
                /// the first frame.
                /// </summary>
                protected override void BeginPlay()
                {
                    base.BeginPlay();
                    OnPrepared?.Invoke();
                    RefreshTimeLabel(true);
                }

                protected override void UpdateTimeLabel()
                {
                    RefreshTimeLabel();
                }
                
                /// <summary>
                /// At the end, the label is reset to the full length and the player is paused,
                /// including the extra AVPro pause.
                /// </summary>
                protected override void OnVideoFinish()
                {
                    base.OnVideoFinish();
                    RefreshTimeLabel(true);
                    Pause();
                }

                /// <summary>
                /// For AVPro players, PauseEx is called after the base pause.
                /// </summary>
                public override void Pause()
                {
                    base.Pause();
                    if (_videoPlayer is AVProVideoPlayer p)
                    {
                        p.PauseEx();
                    }
                }

                /// <summary>
                /// Same player choice as the preview: WAV files and VLC choices both end up on
                /// AVPro.
                /// </summary>
                protected override void CreateVideoPlayer(bool autoPlay, VideoPlayers playerType)
                {
                    if (_url.EndsWith(".wav"))
                    {
                        playerType = VideoPlayers.AVPro;
                    }
                    else
                    {
                        if (playerType == VideoPlayers.Default)
                        {
                            if(VideoPlayerType.VideoPlayer == VideoPlayers.VLC)
                            {
                                playerType = VideoPlayers.VLC;
                            }
                        }

                        if (playerType == VideoPlayers.VLC)
                        {
                            playerType = VideoPlayers.AVPro;
                        }
                    }
                        
                    base.CreateVideoPlayer(autoPlay, playerType);
                }
                
                /// <summary>
                /// Page 0 shows the video picture and page 1 marks an audio-only answer.
                /// </summary>
                public void SetExistVideo(bool exist)
                {
                    _existVideoCtrl.selectedIndex = exist ? 0 : 1;
                }

                /// <summary>
                /// Copies the player's current target texture into rt, which is how
                /// HandleVideoMinMax makes its still.
                /// </summary>
                public void CaptureTo( RenderTexture rt)
                {
                    Graphics.Blit(_videoPlayer.targetTexture,rt );
                }
                
                private void RefreshTimeLabel(bool complete = false)
                {
                    if (_videoPlayer == null)
                        return;
                    // complete makes the label act as if time were 0, showing the full length, or
                    // 00:00 at the start in full mode.
                    var time = complete ? 0 : _videoPlayer.time;
                    if (_showProgressTimeOnly)
                    {
                        // Compact mode counts down. Example: length 95.4 and time 30.2 leave 65
                        // seconds, which shows as 01:05.
                        _minutes = (int)(_videoPlayer.length - time) / 60;
                        _seconds = (int)(_videoPlayer.length - time) % 60;
                        _labTime.text = $"{_minutes:00}:{_seconds:00}";
                    }
                    else
                    {
                        // Full-screen mode shows elapsed/total. Example: time 30.2 and length 95.4
                        // show 00:30/01:35.
                        _minutes = (int)time / 60;
                        _seconds = (int)time % 60;
                        _labTime.text = $"{_minutes:00}:{_seconds:00}/{(int) _videoPlayer.length / 60:00}:{(int) _videoPlayer.length % 60:00}";
                    }
                    
                }

                /// <summary>
                /// Switches to the full-screen bar: elapsed/total label, wider layout, and
                /// OnMinMax(true) so the owner can fill the empty slot.
                /// </summary>
                private void OnMaxButtonClicked()
                {
                    _maxFrame.Attach(ViewCom);
                    _controllbarBarTypeCtrl.selectedIndex = 1;
                    _showProgressTimeOnly = false;
                    UpdateTimeLabel();
                    UpdateProgressLayout();
                    OnMinMax?.Invoke(true);
                }

                /// <summary>
                /// Puts the view back to fill its original parent at the origin, returns to the
                /// compact countdown, and reports OnMinMax(false).
                /// </summary>
                private void OnMaxClosed()
                {
                    _minParent.AddChild(ViewCom);
                    ViewCom.size = _minParent.size;
                    ViewCom.xy = Vector2.zero;
                    _controllbarBarTypeCtrl.selectedIndex = 0;
                    _showProgressTimeOnly = true;
                    UpdateTimeLabel();
                    UpdateProgressLayout();
                    OnMinMax?.Invoke(false);
                }
                
                /// <summary>
                /// The maximize button shows only when the video picture is visible. In compact
                /// mode the progress bar is 40 units wider when the button is hidden.
                /// </summary>
                public void UpdateProgressLayout()
                {
                    var textFormat = _labTime.textFormat;
                    _btnMax.visible = _videoLoader.visible;
                    if (_controllbarBarTypeCtrl.selectedIndex == 0)
                    {
                        _videoProgress.width = _videoLoader.visible ? 440 : 480;
                        _btnPlay.size = new Vector2(24,24);
                        textFormat.size = 20;
                        _controllBarGroup.columnGap = 16;
                    }
                    else
                    {
                        // In full screen the bar grows with the view beyond 1600 units. For
                        // example, a view 1800 wide gives 1243 + 200 = 1443.
                        _videoProgress.width = 1243 + (ViewCom.width - 1600);
                        _btnPlay.size = new Vector2(30, 30);
                        textFormat.size = 22;
                        _controllBarGroup.columnGap = 40;
                    }

                    _labTime.textFormat = textFormat;
                }
            }
        }
    }
}
