/*
 * Builds and runs one exam question view in FairyGUI, with subclasses supplying the answer area
 * through the abstract hooks. The constructor picks a template view from the layout type, adds it
 * under the root and sizes it in design units. It then scales it to the root width and, in answer
 * mode, adds a separate analysis root. Render fills the stem, template images, text and rich text,
 * calls the subclass's OnRender, adds the analysis in answer mode, scrolls and starts the queued
 * auto audio. Update, called each frame, refits the content when flagged and moves the audio queue
 * on. Dispose tears down the detail, the audio, the content, the stem renderer and the analysis
 * root, and ends the answer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FairyGUI;
using Dravilix.Morton3D.Player.Config;
using RDO.Player;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using EventContext = FairyGUI.EventContext;
using Image = FairyGUI.Image;
using Margin = FairyGUI.Margin;
using Random = UnityEngine.Random;

namespace Dravilix.Morton3D.Player
{
    public abstract class ExamQuestionContent
    {
        /// <summary>
        /// Created on first access and kept in a static field, so every question instance shares
        /// one player wrapping the first AudioSource Unity finds in the scene.
        /// </summary>
        public static AudioPlayer AudioPlayer
        {
            get
            {
                if (_audioPlayer == null)
                {
                    AudioSource audioSource = MonoBehaviour.FindObjectOfType<AudioSource>() as AudioSource;
                    _audioPlayer = new AudioPlayer(audioSource);

                }
                return _audioPlayer;
            }
            
        }
        
        /// <summary>
        /// Log tag passed to HotLog and Debug calls; subclasses override it to tell their logs
        /// apart.
        /// </summary>
        protected virtual string TAG => "ExamQuestionContent";
        private static AudioPlayer _audioPlayer;
        public string curPauseUrl;
        /// <summary>
        /// Set by RenderQuestionDetail to dispose the HTML detail view; Dispose runs it unless
        /// SkipDisposeDetail is set.
        /// </summary>
        protected Action disposeDetailEvent;
        /// <summary>
        /// 是否跳过Detail渲染
        /// </summary>
        public bool SkipRenderDetail { get; set; } = false; 
        /// <summary>
        /// 是否跳过Detail释放
        /// </summary>
        public bool SkipDisposeDetail { get; set; } = false; 
        
        /// <summary>
        /// Maps a zero-based option index to its letter, so index 0 gives "A" and index 25 gives
        /// "Z"; it holds 26 entries.
        /// </summary>
        protected readonly string[] OPTION_INDEX_MAP = new string[] { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z" };

        /// <summary>
        /// Both the scaled width and the scaled height of an analysis image must reach this value
        /// before its zoom button is enabled; a 200x100 source at scale 1 fails on height.
        /// </summary>
        private const float MORTON_MIN_SHOW_IMAGESIZE = 120f;

        /// <summary>
        /// Created by RenderFunCLayoutStem. It is disposed before each re-render and again in
        /// Dispose.
        /// </summary>
        private QuestionStemRenderer _stemRenderer;
        /// <summary>
        /// 最顶层的节点都会Add进Root
        /// </summary>
        protected GComponent _root;

        protected Question question = null;
        
        /// <summary>
        /// 用作显示区域的Container
        /// </summary>
        public GComponent viewComponent;
        /// <summary>
        /// 作答区域
        /// </summary>
        protected GComponent content;
        
        /// <summary>
        /// Render clears this in question mode. EndAnswer sets it when it first runs, so the End
        /// event is reported at most once per render.
        /// </summary>
        public bool finish = false;

        /// <summary>
        /// 释放资源回调
        /// </summary>
        protected Action disposeEvent;

        protected int _answerCount = 0;
        private bool isAnswerReady = false;

        /// <summary>
        /// Stays Default unless the template's common config names HORIZONTAL or VERTICAL; it picks
        /// the view, the stem path and the analysis placement.
        /// </summary>
        protected Config.Question.LayOutType _layOutType = Config.Question.LayOutType.Default;

        /// <summary>
        /// Raised on every assignment to IsAnswerReady, including one that repeats the current
        /// value.
        /// </summary>
        public Action<bool> OnAnswerReady = null;

        /// <summary>
        /// Subscribed to content size changes only for HORIZONTAL and VERTICAL layouts, so it never
        /// fires in the Default layout.
        /// </summary>
        public Action<FairyGUI.EventContext> OnContentSizeChanged;

        public Action<bool> OnShowScrollDown = null;

        /// <summary>
        /// Clips queued by AddAutoAudio are played one after another by PlayAutoAudio and Update. A
        /// manual PlayAudio or EndAnswer empties the queue.
        /// </summary>
        private Queue<EQAudioItem> autoAudioQueue = new Queue<EQAudioItem>();
        public EQAudioItem curAudio = null;

        public EQuestionContentMode contentMode = EQuestionContentMode.Question;

        public bool IsAnswerReady
        {
            get => isAnswerReady;
            // Each set notifies OnAnswerReady with the new value.
            protected set
            {
                isAnswerReady = value;
                OnAnswerReady?.Invoke(isAnswerReady);   
            }
        }

        protected bool isAnswerMode => contentMode == EQuestionContentMode.ExamAnswer;

        public virtual string NoAnswerHintText { get { return "请先选择答案"; } }

        /// <summary>
        /// Subclasses set this delay; callers read it through FeedbackDelayDuration.
        /// </summary>
        protected float feedbackDelayDuration = 0; 
        
        /// <summary>
        /// Per-question state read by GetVarValue and written by SetVarValue; keys are variable
        /// names.
        /// </summary>
        public Dictionary<string, object> VarDic = new Dictionary<string, object>();

        public ExamQuestionContent()
        {
            
        }
        
        /// <summary>
        /// Inserted at child index 0 of content, so template images draw beneath every other
        /// element.
        /// </summary>
        protected GComponent picturesLayer;
        public GComponent QuestionContent
        {
            get => content;
        }

        public GComponent QuestionDetailRoot
        {
            get;
            set;
        }


        /// <summary>
        /// Takes the scrolling root that hosts the view, the question data and the display mode;
        /// the mode decides whether an analysis root is built.
        /// </summary>
        public ExamQuestionContent(GComponent root, Question question, EQuestionContentMode mode)
        {
            HotLog.LogTrack(TAG, GetType().ToString(), $"QuestionId:{question.id}");
            _root = root;
            this.question = question;
            contentMode = mode;

            string viewName = "ExamQuestionTemplete";
            var commonConfig = (question.template as QuestionTemplate)?.commonConfig;
            if (commonConfig != null)
            {
                _layOutType = commonConfig.layOutType;
                switch (commonConfig.layOutType)
                {
                    case Config.Question.LayOutType.HORIZONTAL:
                        viewName = "ExamQuestionTemplete_LeftRightLayOut";
                        break;
                    case Config.Question.LayOutType.VERTICAL:
                        viewName = "ExamQuestionTemplete_UpDownLayOut";
                        break;
                }
            }
            
            // Built from the "Morton" package. Any layout other than HORIZONTAL or VERTICAL keeps
            // the plain template view.
            GObject questionContent = UIPackage.CreateObject("Morton", viewName);
            content = questionContent.asCom;
            root.AddChild(content);
            
            if (_layOutType==Config.Question.LayOutType.HORIZONTAL || _layOutType==Config.Question.LayOutType.VERTICAL)
            {
                // Only the two side layouts listen, because only they keep the analysis in
                // _analyzeRoot below the content.
                content.onSizeChanged.Add((context)=> {
                    
                   OnContentSizeChanged?.Invoke(context);
                   if(isAnswerMode)
                   {
                       // Keeps the analysis 20 units below the content's actual bottom, but never
                       // above the first screen. With content.y 0, actualHeight 900 and root
                       // height 1000, the value 920 is raised to 1000. This needs the _analyzeRoot
                       // built below in answer mode.
                       _analyzeRoot.y = content.y  + content.actualHeight + 20;
                        if (_analyzeRoot.y < root.height)
                        {
                            _analyzeRoot.y = root.height;
                        }
                   }
                } );
            }
            
            Vector2 stemRealSize = Vector2.zero;

            if (isAnswerMode)
            {
                _analyzeRoot = new GComponent();
                _analyzeRoot.name = "analyzeRoot";
                root.AddChild(_analyzeRoot);
                // Starts exactly one root height down, so the analysis begins just past the first
                // visible screen.
                _analyzeRoot.y = root.height;
                _analyzeRoot.size = root.size;
            }
            

            // stemRealSize is the template's design size. The scale maps the design width onto the
            // root width, so a 1440-wide view in a 1080-wide root gets 0.75.
            stemRealSize = content.size;
            float scale = root.size.x / content.size.x;
            
            if (_layOutType == Config.Question.LayOutType.Default)
            {
                _oneScreenSize = stemRealSize;
                // Root height expressed in design units: a 1440 design width in a 1080x1920 root
                // gives 1440*1920/1080 = 2560.
                _adaptedHeight = (stemRealSize.x * root.size.y) / root.size.x;
                _safeSpaceHeight = 0;

                Debug.Log(TAG+"RightDownPos : "+question.RightDownPos.ToString());
                
                //如果在一屏高度外有内容, 增加滚动范围
                if (question.RightDownPos.y + 20 > _adaptedHeight)
                {
                    // Extra scroll room for content below the first screen, with a 20-unit margin.
                    // A RightDownPos.y of 2700 against 2560 adds 160.
                    _safeSpaceHeight = question.RightDownPos.y + 20 - _adaptedHeight;
                }
                
                if (isAnswerMode)
                {
                    // Answer mode leaves room for the analysis below the question. It takes the
                    // larger of one screen plus overflow plus the design height plus 100, and two
                    // screens plus overflow. With 2560, 160 and a 2000 design height that is
                    // max(4820, 5280) = 5280.
                    stemRealSize.y = Mathf.Max(_adaptedHeight + _safeSpaceHeight + _oneScreenSize.y + 100, _adaptedHeight * 2 + _safeSpaceHeight);
                    content.size = stemRealSize;
                }
                else
                {
                    //现在是将实际外部传入的状态 嵌入进 尺寸缩放到非缩放状态的参考坐标系中
                    //这样后续的渲染和模板信息没有任何关系 绝对坐标
                    stemRealSize.y = _adaptedHeight + _safeSpaceHeight;
                    // Question mode is exactly one screen plus the overflow, in design units.
                    content.size = stemRealSize;
                    if (question.fullScreen)
                    {
                        content.height -= 20;
                    }
                }
            }
            
            // Scaling comes after sizing, so every size and position set on content stays in
            // design units.
            content.SetScale(scale, scale);
            content.SetXY(0, 0);
            picturesLayer = new GComponent();
            picturesLayer.name = "picturesLayer";
            content.AddChildAt(picturesLayer, 0);
        }
        
        public virtual void Update()
        {
            // Only does work when _autoContentSize has been flagged.
            UpdateContentSize();
            if (curAudio != null)
            {
                // A finished clip is stopped and cleared. If it came from the auto queue, the next
                // queued clip starts, which chains the auto clips in order.
                if (IsCurAudioCompleted())
                {
                    curAudio.Stop();
                    bool isAuto = curAudio.IsAuto;
                    curAudio = null;
                    if (isAuto)
                    {
                        PlayAutoAudio();
                    }
                }
            }
        }

        /// <summary>
        /// Runs disposeEvent first, then the detail disposal, then stops audio. The content is
        /// removed and disposed before EndAnswer, which uses only audio state, finish and question
        /// data.
        /// </summary>
        public virtual void Dispose(bool sendEnd = true)
        {
            disposeEvent?.Invoke();
            if (!SkipDisposeDetail)
            {
                disposeDetailEvent?.Invoke();
            }
            
            if (curAudio != null)
            {
                curAudio.Stop();
                curAudio = null;
            }
            content?.RemoveFromParent();
            content?.Dispose();
            content = null;
            EndAnswer(sendEnd);
            _stemRenderer?.Dispose();
            _analyzeRoot?.RemoveFromParent();
            _analyzeRoot?.Dispose();
            _analyzeRoot = null;

        }

        public virtual void Remove()
        {

        }

        /// <summary>
        /// Pauses the shared player, which affects every question instance.
        /// </summary>
        public virtual void PuaseAudio()
        {
            AudioPlayer.Pause();
        }

        public virtual void PauseVideo(string videoUrl = "")
        {
            
        }

        public virtual void StopAudio(string audioName = "")
        {
            // Stops the shared player unless the clip with the given name is the one playing.
            if (AudioPlayer.PlayingVoiceName != audioName)
            {
                AudioPlayer.Stop();
            }
        }
        public virtual void StopVideo()
        {
        }

        public virtual void ResumeVideo()
        {
        }

        public virtual void ResumeAudio()
        {
            AudioPlayer.UnPause();
        }

        public bool pauseAudioAutoPlay = false;

        protected virtual bool IsCurAudioCompleted()
        {
            if (curAudio == null)
            {
                return true;
            }

            // A clip that is still loading is not ready, so it does not count as finished even
            // though it isn't playing.
            return !curAudio.IsPlaying && curAudio.IsReady;
        }

        protected void PlayAutoAudio()
        {
            // Starts at most one clip; Update starts each following one when the current clip
            // completes.
            if (autoAudioQueue.Count > 0)
            {
                curAudio = autoAudioQueue.Dequeue();
                curAudio.Play(true);
            }
        }

        /// <summary>
        /// Acts as a toggle: pressing the button whose clip is playing stops it and returns. Any
        /// other button replaces the current clip. The auto queue is always cleared, so a manual
        /// play ends the auto sequence.
        /// </summary>
        public virtual void PlayAudio(GButton button, string url)
        {
            autoAudioQueue.Clear();

            bool isSameButton = false;
            if (curAudio != null)
            {
                if (curAudio.Button == button) isSameButton = true;
                curAudio.Stop();
                curAudio = null;
            }

            if (isSameButton)
            {
                return;
            }

            curAudio = new EQAudioItem(button, url, false);
            curAudio.Play(false);
        }


        protected void AddAutoAudio(GButton button, string url)
        {
            autoAudioQueue.Enqueue(new EQAudioItem(button, url, true));
        }

        /// <summary>
        /// The loader auto-sizes, and its size-change handler refits the parent through
        /// UpdateComponentSize. The URL is assigned last, after the handler is in place, so the
        /// handler sees the loaded size.
        /// </summary>
        protected GLoader CreateImage(GComponent parent, string url, Vector2 pos, float scale)
        {
            GLoader picture= (UIObjectFactory.NewObject(ObjectType.Loader) as GLoader);
            picture.autoSize = true;
            picture.xy = pos;
            picture.SetScale(scale, scale);
            parent.AddChild(picture);
            picture.onSizeChanged.Add(() => {
                UpdateComponentSize(parent);
            });
            picture.url = url;
            return picture;
        }

        /// <summary>
        /// The scale goes on the icon, not the wrapper. Once the icon loads, the wrapper is set to
        /// the scaled source size so layout and hit area match the visible image.
        /// </summary>
        private GComponent CreateImageWithZoomButton(GComponent parent, Vector2 pos, float scale)
        {
            GComponent com = UIPackage.CreateObject("Morton", "ImageWithZoomButton").asCom;
            com.xy = pos;
            GLoader iconLoader = com.GetChild("icon").asLoader;
            iconLoader.SetScale(scale, scale);
            iconLoader.onSizeChanged.Add(() =>
            {
                com.SetSize(iconLoader.sourceWidth * scale, iconLoader.sourceHeight * scale); 
            });
            parent.AddChild(com);
            return com;
        }

        protected GTextField CreateText(GComponent parent, string text, int fontSize, Color color, Vector2 pos, float charAdvanceOffset = 0)
        {
            GTextField staticText = (UIObjectFactory.NewObject(ObjectType.Text) as GTextField);
            parent.AddChild(staticText);
            // The initial size is set before auto-size is switched on; auto-size then fits the box
            // to the text.
            staticText.SetSize(50,50);
            staticText.autoSize = AutoSizeType.Both;
            
            if (_layOutType != Config.Question.LayOutType.Default)
            {
                // Outside the Default layout, text may not exceed the parent's width and wraps
                // instead.
                staticText.maxWidth = (int)parent.width;
            }
            
            // The format is read, changed and assigned back so the field applies the new advance,
            // color, size and alignment.
            TextFormat textFormat = staticText.textFormat;
            textFormat.advanceOffset = charAdvanceOffset;
            textFormat.color = color;
            textFormat.size = fontSize;
            textFormat.align = AlignType.Left;
            staticText.textFormat = textFormat;
            staticText.verticalAlign = VertAlignType.Middle;
            staticText.text = text;
            staticText.xy = pos;
            return staticText;
        }

        protected RichTextComponent CreateRichText(GComponent parent, QuestionTemplate.RichTextDefine define, int fontSize)
        {
            int deltaX = 4; //多出一个字的宽度的空间以避免显示截断
            RichTextComponent richTextComponent = new RichTextComponent(fontSize, deltaX);
            richTextComponent.xy = define.pos;

            var size = new Vector2((int)define.size.x, (int)define.size.y);

            // Auto-height fills from the define's y down to the parent's bottom. A parent 2560
            // tall with pos.y 300 gives 2260.
            if (define.autoHeight)
            {
                float remainSpace = (0);
                size.y = parent.height - remainSpace - define.pos.y;
            }
            richTextComponent.size = size;
            richTextComponent.AttachTo(parent, define.autoHeight);
            // Adds font size, free-height and offset attributes to class-tagged code blocks. Plain
            // code tags get fix_color="false".
            richTextComponent.text = define.content.Replace("<code class", 
                $"<code size=\"{fontSize}\" freeheight=\"true\" offset_x=\"-14\" offset_y=\"-10\" class").Replace("<code>", "<code fix_color=\"false\">");
            return richTextComponent;
        }

        protected void CreateAnalyze()
        {

            // The Default layout uses the plain bar; the side layouts use the FunC variant.
            string viewName = _layOutType == Config.Question.LayOutType.Default ? "EQAnswerBar" : "EQAnswerBar_FunC";
            GObject analyzeBar = UIPackage.CreateObject("Morton", viewName); //解析条
            GComponent analyzeBarCom = analyzeBar.asCom;
            GComponent analyzePanel = new GComponent();//解析容器
            analyzePanel.name = "analyzePanel";
            GComponent anaContentContainer = content;
            float analyzePanelY = 0f; 
            
            if (_layOutType == Config.Question.LayOutType.Default)
            {
                // In Default the bar sits 20 below the first screen plus overflow, at 0.75 scale.
                // The panel sits 80 further down, and both live inside content.
                content.AddChild(analyzeBarCom);
                analyzeBarCom.SetScale(0.75f, 0.75f);
                analyzeBarCom.SetXY(0, _adaptedHeight + _safeSpaceHeight + 20);
                content.AddChild(analyzePanel);
                analyzePanel.SetXY(0, _adaptedHeight + _safeSpaceHeight + 100);
                analyzePanelY = analyzePanel.y;
            }
            else
            {
                // In side layouts the bar and panel go into _analyzeRoot. The panel copies the
                // content's scale and becomes the container whose height grows.
                GComponent analyzeRoot = _analyzeRoot;
                analyzeBarCom.width = analyzeRoot.width;
                analyzeRoot.AddChild(analyzeBarCom);
                analyzeRoot.AddChild(analyzePanel);
                analyzePanel.y = 80;
                analyzePanel.scale = content.scale;
                anaContentContainer = analyzePanel;
                analyzePanel.onSizeChanged.Add(() =>
                {
                    // Grows the analysis root to fit the panel's scaled bottom; it never shrinks.
                    float panelRealH = analyzePanel.actualHeight + analyzePanel.y;
                    if (panelRealH > analyzeRoot.height)
                    {
                        analyzeRoot.height = panelRealH;
                    }
                } );
            }
            
            analyzePanel.size = _oneScreenSize;

            bool added = false;
            
            if(question.analyze != null)
            {
                foreach (var def in question.analyze.images)
                {
                    added = true;
                    string imageUrl = def.pictureRes.GetResourcePath();
                    GComponent com = CreateImageWithZoomButton(analyzePanel, def.pos, def.scale);

                    GLoader iconLoader = com.GetChild("icon").asLoader;
                    iconLoader.onSizeChanged.Add((() => {
                        // The image bottom is measured in the container's coordinates.
                        // analyzePanelY stays 0 when the panel itself is the container. The
                        // container's height is only ever increased.
                        float imageBottom = analyzePanelY + def.pos.y + (iconLoader.sourceHeight * def.scale);
                        if (imageBottom > anaContentContainer.height)
                        {
                            anaContentContainer.height += imageBottom - anaContentContainer.height;
                        }

                        // The zoom page and click handler are set only when both scaled dimensions
                        // reach the 120 minimum.
                        if (iconLoader.sourceWidth * def.scale >= MORTON_MIN_SHOW_IMAGESIZE &&
                            iconLoader.sourceHeight * def.scale >= MORTON_MIN_SHOW_IMAGESIZE)
                        {
                            
                            Controller controller = com.GetController("zoom");
                            controller.SetSelectedPage("true");
                            com.GetChild("btnZoom").asButton.onClick.Set(() =>
                            {
                                VeryFacade.Instance.ShowWindowAsync("PopupViewImageView.Common", new object[] { imageUrl }, true);
                            });
                        }
                    }));
                    iconLoader.url = imageUrl;
                }

                foreach (var def in question.analyze.contents)
                {
                    added = true;
                    GTextField text = CreateText(analyzePanel, def.content, def.fontSize, def.color, def.pos);
                    // Text height is known right after creation because the field auto-sizes, so
                    // the container grows at once.
                    float bottom = analyzePanelY + def.pos.y + text.height;
                    if (bottom > anaContentContainer.height)
                    {
                        anaContentContainer.height += bottom - anaContentContainer.height;
                    }
                }
                //注册下语音播放按钮事件
                GButton btnVoice = analyzeBar.asCom.GetChild("btnVoice").asButton;
                btnVoice.visible = question.analyze.audioUrl != null;
                if (question.analyze.audioUrl != null)
                {
                    // The analysis audio is queued for auto play and can also be replayed by hand
                    // with the same button.
                    AddAutoAudio(btnVoice, question.analyze.audioUrl.GetResourcePath());
                   btnVoice.onClick.Add(() =>
                    {
                        PlayAudio(btnVoice, question.analyze.audioUrl.GetResourcePath());
                    });
                }
            }

            // In Default, the 100 units held for an empty analysis are removed. added stays false
            // when there is no analysis or its image and text lists are empty.
            if (!added && _layOutType == Config.Question.LayOutType.Default)
            {
                content.height -= 100;
            }
            
        }

        public virtual void RefreshResetButton(GButton btnReset)
        {
            // The base class has no reset, so it hides the button and drops its handlers;
            // subclasses override to enable it.
            if (btnReset != null)
            {
                btnReset.visible = false;
                btnReset.onClick.Clear();
            }
        }

        public virtual void SetVarValues()
        {
        }


        /// <summary>
        /// 题目状态变量，用于练习题跳转控制显示条目
        /// </summary>
        /// <param name="varName"></param>
        /// <returns></returns>
        public object GetVarValue(string varName)
        {
            // Returns null for an unknown name, which callers cannot tell apart from a stored
            // null.
            if (VarDic.ContainsKey(varName))
            {
                return VarDic[varName];
            }
            else
                return null;
        }

        protected void SetVarValue(string varName, object value)
        {
            // Overwrites an existing entry or adds a new one, so a name maps to one value.
            if (VarDic.ContainsKey(varName))
            {
                VarDic[varName] = value;
            }
            else
                VarDic.Add(varName, value);
        }

        public Question GetQuestion()
        {
            return question;
        }
        public float FeedbackDelayDuration => feedbackDelayDuration;

        protected abstract void OnRender();

        protected abstract void OnSetAnswer();

        public abstract void OnAnswer(EventBuilder.EventType eventType);

        public abstract BaseQuestionAnswer GetAnswerEx();
        public abstract void BeginCheckAnswer();

        public abstract void EndCheckAnswer();
        /// <summary>
        /// 携带解析
        /// </summary>
        public void RenderAnswer()
        {
            // Delegates to the subclass to show the given answer.
            OnSetAnswer();
        }

        /// <summary>
        /// 用于常规只读解析界面（无作答区域）
        /// </summary>
        public void RenderAnalyze()
        {
            // Builds a read-only analysis: the bar at y 20 and the panel at y 100 inside content.
            // Content is reset to one screen tall and then grown to fit images and text. It uses
            // the one-screen sizes the constructor sets only for the Default layout, and the
            // template must contain btnOnlyVoice.
            GObject analyzeBar = UIPackage.CreateObject("Morton", "EQAnswerBar"); //解析条
            GComponent analyzeBarCom = analyzeBar.asCom;
            content.AddChild(analyzeBarCom);
            analyzeBarCom.SetScale(0.75f, 0.75f);
            analyzeBarCom.SetXY(0, 20);
            var btnVoice = analyzeBarCom.GetChild("btnVoice").asButton;//语音播放按钮
            GComponent analyzePanel = new GComponent();//解析容器
            analyzePanel.name = "analyzePanel";
            analyzePanel.size = _oneScreenSize;
            content.AddChild(analyzePanel);
            analyzePanel.SetXY(0, 100);
            content.size = new Vector2(content.size.x, _adaptedHeight);
            GButton _btnOnlyVoice = content.GetChildByPath("btnOnlyVoice").asButton;
            _btnOnlyVoice.visible = false;
            
            if(question.analyze != null)
            {
                foreach (var def in question.analyze.images)
                {
                    string imageUrl = def.pictureRes.GetResourcePath();
                    GComponent com = CreateImageWithZoomButton(analyzePanel, def.pos, def.scale);
                    GLoader iconLoader = com.GetChild("icon").asLoader;
                    iconLoader.onSizeChanged.Add((() => {
                        float imageBottom = analyzePanel.y + def.pos.y + (iconLoader.sourceHeight * def.scale);
                        if (imageBottom > content.height)
                        {
                            content.height += imageBottom - content.height;
                        }
                        if (iconLoader.sourceWidth * def.scale >= MORTON_MIN_SHOW_IMAGESIZE &&
                            iconLoader.sourceHeight * def.scale >= MORTON_MIN_SHOW_IMAGESIZE)
                        {
                            
                            var controller = com.GetController("zoom");
                            controller.SetSelectedPage("true");

                            com.GetChild("btnZoom").asButton.onClick.Set(() =>
                            {
                                VeryFacade.Instance.ShowWindowAsync("PopupViewImageView.Common", new object[] { imageUrl }, true);
                            });
                            
                        }
                    }));
                    iconLoader.url = imageUrl;

                }

                foreach (var def in question.analyze.contents)
                {
                    // Analysis text here is always black, whatever color the define carries.
                    GTextField text = CreateText(analyzePanel, def.content, def.fontSize, Color.black, def.pos);
                    float bottom = analyzePanel.y + def.pos.y + text.height;
                    if (bottom > content.height)
                    {
                        content.height += bottom - content.height;
                    }
                }
                //注册下语音播放按钮事件
                btnVoice.visible = question.analyze.audioUrl != null;
                if (question.analyze.audioUrl != null)
                {
                    AddAutoAudio(btnVoice, question.analyze.audioUrl.GetResourcePath());
                    btnVoice.onClick.Add(() =>
                    {
                        PlayAudio(btnVoice, question.analyze.audioUrl.GetResourcePath());
                    });
                }
            }
        }
        
        /// <summary>
        /// 设置题干状态显示和隐藏
        /// </summary>
        /// <param name="isVisible"></param>
        public void SetStemShow(bool isVisible)
        {
            // content is null after Dispose, so the call then does nothing.
            if (content != null)
            {
                GComponent title = content.GetChild("title").asCom;
                title.visible = isVisible;
                content.GetChildByPath("btnOnlyVoice").asButton.visible = false;
            }
        }

        public virtual void Render()
        {
            AppProxy HelperProxy = VeryFacade.Instance.RetrieveProxy(nameof(AppProxy)) as AppProxy;
            //默认题目未作答状态
            IsAnswerReady = question.HasAnswer;

            // Entry time in active seconds, logged for tracking.
            _enterTime = TimeUtil.GetActiveTimeSecond();
            HotLog.LogTrack(TAG, "Render", "enterTime", _enterTime.ToString());

            
            if (_layOutType == Config.Question.LayOutType.Default)
            {
                RenderDefaultLayoutStem();
            }
            else
            {
                // Side layouts take the stem from the root's "stem" child and place the content
                // directly below it.
                GComponent stem = _root.GetChild("stem").asCom;
                RenderFunCLayoutStem(stem);
                content.y = stem.height;

                if (_layOutType == Config.Question.LayOutType.HORIZONTAL)
                {
                    RenderQuestionDetail(QuestionDetailRoot);
                }
                else if (_layOutType == Config.Question.LayOutType.VERTICAL)
                {

                    //Vertical cannot do any render and layout in the stem panel
                    //stem using absolutely content height to set question board.
                    if (content.parent!=null && content.scale.y>0)
                    {
                        // Fills the remaining parent height, in design units. With a parent 1920
                        // tall, a stem 400 tall and scale 0.75: (1920 - 400) / 0.75 ≈ 2026.7.
                        content.height = (content.parent.height - content.y) / content.scale.y;
                    }
                }
            }
            
            QuestionTemplate template = question.template as QuestionTemplate;
            // Template images go into picturesLayer so they stay beneath text and answer controls.
            foreach (var def in template.images)
            {
                string url = def.url.GetResourcePath();
                CreateImage(picturesLayer, url, def.pos, def.scale);

            }

            // Declared outside the loop, so an offset computed for one field carries into later
            // fields; in the Default layout it stays 0.
            float charAdvanceOffset = 0;
            foreach (var def in template.textFields)
            {
                switch (_layOutType)
                {
                    case Config.Question.LayOutType.Default:
                        break;
                    case Config.Question.LayOutType.HORIZONTAL:
                    case Config.Question.LayOutType.VERTICAL:
                        if (template is CompletionQuestionTemplate)
                        {
                            var actualFontSize = def.fontSize * UIContentScaler.scaleFactor;
                            // Takes the fractional part of the scaled font size times 0.9. Font 15
                            // at scaleFactor 1.5 gives 22.5, so the offset is 0.5 * 0.9 = 0.45.
                            charAdvanceOffset = (actualFontSize - Mathf.FloorToInt(actualFontSize)) * 0.9f;                            
                        }
                        break;
                }

                CreateText(content, def.text, def.fontSize, def.color, def.pos, charAdvanceOffset);
            }

            foreach (var def in template.richTexts)
            {
                // Rich text always uses font size 15, whatever the define holds.
                CreateRichText(content, def, 15);
            }

            // Runs after the base content exists, so the subclass's answer area draws above it.
            OnRender();
            
            if (isAnswerMode)
            {
                CreateAnalyze();
            }
            else
            {
                finish = false;
            }

            // Resets to the top without animation. In answer mode outside exam papers,
            // ScrollToAnswer then scrolls to the analysis after its delay.
            _root.scrollPane.SetPosY(0, false);
            if (isAnswerMode && !HelperProxy.IsExamPaper())
            {
                ScrollToAnswer();
            }

            // Starts the first queued clip; the stem and analysis voices may both be queued by
            // this point.
            PlayAutoAudio();
        }

        /// <summary>
        /// 中间行布局的Stem；
        /// </summary>
        /// <param name="stem"></param>
        private void RenderFunCLayoutStem(GComponent stem)
        {
            // Disposes any earlier renderer first, so re-rendering doesn't leave two stem
            // renderers alive.
            _stemRenderer?.Dispose();
            
            if (stem == null)
                return;

            // The renderer receives PlayAudio, so its voice buttons use the same toggle and queue
            // logic.
            _stemRenderer = new QuestionStemRenderer(stem, question, PlayAudio);
            _stemRenderer.Render();
            
            GButton _btnOnlyVoice = stem.GetChild("btnVoice").asButton;
            // The stem voice is queued only in question mode and when the question is not quick
            // QA.
            if (!isAnswerMode && CheckQuickQA() && _btnOnlyVoice != null && question.stemAudio != null)
            {
                AddAutoAudio(_btnOnlyVoice, question.stemAudio?.GetResourcePath());
            }
        }

        /// <summary>
        /// 中间行布局，解析区在右侧；
        /// </summary>
        /// <param name="detailRoot"></param>
        private void RenderQuestionDetail(GComponent detailRoot)
        {
            // No detail root means no detail, and no disposal is registered.
            if (detailRoot == null)
                return;
                
            HtmlCodeQuestionContent htmlContent = null;
            GObject htmlVoViewGo = detailRoot.GetChild("detailContainer");
            // Reuses a detail view already attached under "detailContainer" through its data
            // field, or creates one with 32-unit margins. Either way the disposal is registered
            // before the skip check, so a skipped render can still dispose the view.
            if (htmlVoViewGo == null)
            {
                htmlContent = new HtmlCodeQuestionContent("detailContainer");
                htmlContent.AttachTo(detailRoot, new Margin() { left=32, right=32, top=32, bottom=32});
                disposeDetailEvent = () =>
                {
                    htmlContent.Dispose();
                };
            }
            else
            {
                htmlContent = htmlVoViewGo.data as HtmlCodeQuestionContent;
                disposeDetailEvent = () =>
                {
                    htmlContent.Dispose();
                };
            }

            if (SkipRenderDetail)
            {
                return;
            }
            var richText = (question.template as QuestionTemplate)?.commonConfig?.stem?.detailDescriptionRichText;
            // Only the first rich-text entry is shown; without one the detail is cleared.
            if(richText != null && richText.Length > 0)
            {
                htmlContent.SetContent(richText[0].content);
            }
            else
            {
                htmlContent.SetContent(string.Empty);
            }
        }


        private void OnClickStemVoice(EventContext context)
        {
            var btn = (GButton)context.sender;
            if (btn != null && question != null && question.stemAudio != null)
            {
                PlayAudio(btn, question.stemAudio.GetResourcePath());
            }
        }
        
        private void RenderDefaultLayoutStem()
        {
            GButton btnVoice = null;

            // With no stem text the title is hidden, and the standalone voice button shows only
            // when stem audio exists.
            if (String.IsNullOrEmpty(question.stem))
            {
                content.GetChild("title").asCom.visible = false;
                btnVoice = content.GetChildByPath("btnOnlyVoice").asButton;
                btnVoice.visible = question.stemAudio != null;
            }
            else
            {
                // SCALE questions leave the title untouched and btnVoice null, so no stem-voice
                // handler or auto audio is set up.
                if (question.QuestionType != "SCALE")
                {
                    content.GetChildByPath("btnOnlyVoice").asButton.visible = false;
                    GComponent title = content.GetChild("title").asCom;
                    GTextField txtStem = content.GetChildByPath("title.txtStem").asTextField;
                    btnVoice = content.GetChildByPath("title.btnVoice").asButton;
                    btnVoice.visible = question.stemAudio != null;
                    txtStem.text = string.IsNullOrEmpty(question.stem) ? "请听题" : question.stem;
                    content.GetController("headTxtState").selectedIndex = string.IsNullOrEmpty(question.stem) ? 0 : 1;
                    title.visible = true;
                    // The title is the text height plus 30, but at least 96. Text taller than 40
                    // moves up to y 19, otherwise it sits at 33.
                    title.height = Mathf.Max(txtStem.height + 30, 96);
                    title.GetController("haveVoice").SetSelectedPage(btnVoice.visible ? "true" : "false");
                    txtStem.y = txtStem.height > 40 ? 19 : 33;
                }
            }

            if(question.stemAudio != null && btnVoice != null)
            {
                btnVoice.onClick.Add(OnClickStemVoice);
                if (!isAnswerMode && CheckQuickQA()) AddAutoAudio(btnVoice, question.stemAudio.GetResourcePath());
            }

            // Shifts the visible voice button 45 left and 45 down while the popup is visible for a
            // full-screen question.
            if(PopupMortonQuestionMediator.IsVisible && question.fullScreen && btnVoice != null && btnVoice.visible)
            {
                btnVoice.position = btnVoice.position + new Vector3(-45, 45, 0);
            }
        }

        public bool CheckQuickQA()
        {
            // No examination counts as not quick QA, so the result is true; only a quick-QA
            // examination gives false.
            if (question.examination == null)
                return true;
            if (question.examination.isQuickQA)
                return false;
            return true;
        }

        public float _enterTime;
        private GComponent _analyzeRoot;
        /// <summary>
        /// Set by EnableAutoContentSize, child size changes and ForceUpdateContentSize; cleared by
        /// UpdateContentSize when it runs.
        /// </summary>
        private bool _autoContentSize;
        /// <summary>
        /// _oneScreenSize, _adaptedHeight and _safeSpaceHeight are set only for the Default layout,
        /// in design units.
        /// </summary>
        private Vector2 _oneScreenSize;
        private float _adaptedHeight;
        private float _safeSpaceHeight;

        
        //滚动到答案
        public async FSTask ScrollToAnswer()
        {
            // Waits 200 ms through the parallel executor before scrolling.
            await HotUpdateLogic.Instance.ParallelTaskExecutor.RunAsync(FSTask.Delay(200));
            if (_layOutType == Config.Question.LayOutType.Default)
            {
                // Scrolls to the analysis bar's design y, converted by the content scale. With
                // 2560 + 160 + 20 at 0.75 the target is 2055.
                _root.scrollPane.SetPosY((_adaptedHeight + _safeSpaceHeight + 20) * content.scaleY, true);
            }
            else
            {
                // Side layouts scroll _analyzeRoot into view, which exists only in answer mode.
                _root.scrollPane.ScrollToView(_analyzeRoot, true, true);
            }
        }

        public void ScrollToBottom()
        {
            _root.scrollPane.ScrollBottom(true);
        }
		
		 public void ScroolDown(float ratio, bool ani)
        {
            _root.scrollPane.ScrollDown(ratio, ani);
		}

        public void EndAnswer(bool sendEnd = true)
        {
            // Audio is stopped in every mode, while the End report below happens only outside
            // answer mode.
            autoAudioQueue.Clear();
            if (curAudio != null)
            {
                curAudio.Stop();
                curAudio = null;
            }

            if (!isAnswerMode)  // 避免退答题解析的时重复发送end事件
            {
                // Reports End once per render, and only when sendEnd is true and the current
                // learning object is an Examination.
                if (!finish)
                {
                    finish = true;
                    var courseProxy = VeryFacade.Instance.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
                    if (sendEnd && courseProxy.LearningProxy.ActionObject is Examination)
                    {
                        Debug.LogFormat("devlog--- send cal question end when exam question end answer");
                        courseProxy?.LearningProxy.ReportLearningEvent(EventBuilder.BuildEventJson(
                                EventBuilder.EventType.End,
                                EventBuilder.MortonObjectType.Question, question.id,
                                EventBuilder.MortonObjectType.CalculusBoard,
                                courseProxy.LearningProxy.ActionObject.SourceId,
                                question.GetQuestionEndData()));
                    }
                }
            }
        }

        public void EnableAutoContentSize()
        {
            _autoContentSize = true;
            // Only children present at this call get the handler; children added later don't set
            // the flag again.
            for (int i = 0; i < content.numChildren; i++)
            {
                content.GetChildAt(i).onSizeChanged.Add(() =>
                {
                    _autoContentSize = true;
                });
            }
            
        }
        
        /// <summary>
        /// Sizes the component to the far right and bottom edges of its children, because xMin +
        /// (xMax - xMin) is just xMax. Children at (10,20) 100x50 and (200,0) 40x300 give 240x300.
        /// Invisible children count, and no children gives 0x0.
        /// </summary>
        private void UpdateComponentSize(FairyGUI.GComponent targetComponent)
        {
            float xMin;
            float yMin;
            float w;
            float h;
            
            if (targetComponent.numChildren > 0)
            {
                xMin = int.MaxValue;
                yMin = int.MaxValue;
                float xMax = int.MinValue;
                float yMax = int.MinValue;
                float tmp;

                int cnt = targetComponent.numChildren;
                for (int i = 0; i < cnt; ++i)
                {
                    var child = targetComponent.GetChildAt(i);
                    
                    tmp = child.x;
                    if (tmp < xMin)
                        xMin = tmp;
                    tmp = child.y;
                    if (tmp < yMin)
                        yMin = tmp;
                    tmp = child.x + child.actualWidth;
                    if (tmp > xMax)
                        xMax = tmp;
                    tmp = child.y + child.actualHeight;
                    if (tmp > yMax)
                        yMax = tmp;

                }

                w = xMax - xMin;
                h = yMax - yMin;
            }
            else
            {
                xMin = 0;
                yMin = 0;
                w = 0;
                h = 0;
            }

            // Rounds to whole units.
            targetComponent.size = new Vector2(Mathf.RoundToInt(xMin + w), Mathf.RoundToInt(yMin + h));
        }

        /// <summary>
        /// Refits immediately instead of waiting for the next Update.
        /// </summary>
        public void ForceUpdateContentSize()
        {
            _autoContentSize = true;
            UpdateContentSize();
        }
        
        private void UpdateContentSize()
        {
            if (!_autoContentSize)
                return;
            // The flag is cleared first, so one request gives one refit until something sets it
            // again.
            _autoContentSize = false;
            float xMin;
            float yMin;
            float w;
            float h;
            if (content.numChildren > 0)
            {

                xMin = int.MaxValue;
                yMin = int.MaxValue;
                float xMax = int.MinValue;
                float yMax = int.MinValue;
                float tmp;

                int cnt = content.numChildren;
                for (int i = 0; i < cnt; ++i)
                {
                    var child = content.GetChildAt(i);
                    // Unlike UpdateComponentSize, hidden children such as a hidden title don't
                    // enlarge the content.
                    if (!child.visible)
                        continue;
                    tmp = child.x;
                    if (tmp < xMin)
                        xMin = tmp;
                    tmp = child.y;
                    if (tmp < yMin)
                        yMin = tmp;
                    tmp = child.x + child.actualWidth;
                    if (tmp > xMax)
                        xMax = tmp;
                    tmp = child.y + child.actualHeight;
                    if (tmp > yMax)
                        yMax = tmp;

                }

                w = xMax - xMin;
                h = yMax - yMin;
            }
            else
            {
                xMin = 0;
                yMin = 0;
                w = 0;
                h = 0;
            }

            // The new size covers the farthest visible right and bottom edges, in design units.
            content.size = new Vector2(Mathf.RoundToInt(xMin + w), Mathf.RoundToInt(yMin + h));
        }
    }
    
}
