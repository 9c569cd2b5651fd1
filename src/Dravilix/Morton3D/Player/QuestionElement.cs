/*
 * Base for question screens: the constructor lays out a shared FairyGUI template with full-screen
 * background loaders, a picture layer, a stem title with a voice button and an OK button, and
 * Render fills it from a Question before handing over to the subclass's OnRender. Clicking OK asks
 * the subclass's OnAnswer for a verdict and starts the feedback sequence, which masks input, plays
 * the verdict sound and answerStat state, and ends in ProcessFeedback. ProcessFeedback decides
 * finish from the verdict and the wrong-answer count, either directly or through
 * QuestionFeedbackLogic. Render must run before any answer, since the feedback path reads
 * _question and its template.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using Dravilix.Morton3D.Runtime;
using Scripts.Hotfix;
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// 答题界面
    /// </summary>
    public abstract class QuestionElement : GUIElement, IQuestionElement
    {
        /// <summary>
        /// 答对音效
        /// </summary>
        public const string AnswerRightAudioFile = "audio/answerright.mp3";

        /// <summary>
        /// 答错音效
        /// </summary>
        public const string AnswerWrongAudioFile = "audio/answerwrong.mp3";

        public const string ManFenAudioFile = "audio/manfen.mp3";


        /// <summary>
        /// Maps a zero-based option index to its letter label, 0 to "A" up to 25 to "Z"; it has 26
        /// entries, so an index of 26 or more falls outside it.
        /// </summary>
        protected readonly string[] OPTION_INDEX_MAP = new[]
        {
            "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V",
            "W", "X", "Y", "Z"
        };

        /// <summary>
        /// Background loader taken from the template's setBGLoader child; Render sets its url from
        /// the template, ClearChildren resets it, and picturesLayer is inserted directly above it.
        /// </summary>
        protected readonly GLoader _loader;
        /// <summary>
        /// Objects made by CreateImage and CreateText for the current question; ClearChildren
        /// disposes and empties it before each Render.
        /// </summary>
        protected readonly List<GObject> _children = new List<GObject>();
        private readonly GTextField _txtStem;
        private readonly GButton _btnOk;
        private readonly GComponent _questionTitle;
        /// <summary>
        /// Set by ProcessFeedback once the question is settled: true after a right answer, or after
        /// a wrong one once _wrongTimes reaches maxErrorCount.
        /// </summary>
        public bool finish = false; //关卡答题完成
        /// <summary>
        /// With the default of 1, the first wrong answer already ends the question; SetErrorCount
        /// changes it.
        /// </summary>
        private int maxErrorCount = 1; //最大错误答题次数
        protected GComponent picturesLayer;
        /// <summary>
        /// Time.realtimeSinceStartup at the moment Render ran, exposed as EnterTime.
        /// </summary>
        public float _enterTime;
        protected Question _question = null;
        private int _successTimes;
        /// <summary>
        /// Reset to 0 by Render and raised by ProcessFeedback for each wrong answer.
        /// </summary>
        public int _wrongTimes;
        /// <summary>
        /// Stem voice-over that is playing; the voice button, the answer sequence and
        /// RemoveFromStage stop it and set it to null.
        /// </summary>
        protected ISoundInstance _stemSound = null;
        /// <summary>
        /// Seconds returned by the base GetFeedbackAnimationDuration, the wait before the verdict
        /// sound.
        /// </summary>
        protected float _feedbackDelayDuration;

        /// <summary>
        /// Subclass judges the current input; its result picks the right or wrong feedback path.
        /// </summary>
        protected abstract bool OnAnswer();
        /// <summary>
        /// Subclass hook for the question-specific UI; Render calls it after the shared layout is
        /// filled and before the title and OK button are brought to the front.
        /// </summary>
        protected abstract void OnRender(Question question);

        /// <summary>
        /// Both loaders are centred on their pivot and stretched to full screen; picturesLayer goes
        /// directly above the set background so pictures draw over it but under later children,
        /// such as the texts CreateText adds.
        /// </summary>
        protected QuestionElement(string name_) : base(CreateTemplate())
        {
            var go_ = (GComponent)go;

            var loader = go_.GetChild("bgLoader").asLoader;
            loader.SetPivot(0.5f, 0.5f);
            loader.pivotAsAnchor = true;
            loader.Center();
            loader.MakeFullScreen();

            _loader = go_.GetChild("setBGLoader").asLoader;
            _loader.SetPivot(0.5f, 0.5f);
            _loader.pivotAsAnchor = true;
            _loader.Center();
            _loader.MakeFullScreen();

            _txtStem = go_.GetChildByPath("title.txtStem").asTextField;
            _btnOk = go_.GetChild("btnOk").asButton;
            // OnAnswer is evaluated once per click; the feedback sequence runs until its first
            // await, then the button is disabled so it can't be clicked again while feedback
            // plays. Nothing in this class enables it again.
            _btnOk.onClick.Add(() =>
            {
                OnAnswerRightAsync(OnAnswer());
                SetBtnOkAvailable(false);
            });
            GButton btnVoice = go_.GetChildByPath("title.btnVoice").asButton;

            // Reports the click as an analytics notification, then restarts the stem audio from
            // the beginning, stopping any instance still playing.
            btnVoice.onClick.Add(() =>
            {
                var data = new Dictionary<string, object>
                {
                    ["page_name"] = "课程页面",
                    ["refer_name"] = "章节选择页面",
                    ["block_name"] = "答题",
                    ["element_name"] = "交互语音播放"
                };
                VeryFacade.Instance.SendNotification("element_click", data);
                if (_question != null && _question.stemAudio != null)
                {
                    if (_stemSound != null)
                    {
                        _stemSound.Stop();
                        _stemSound = null;
                    }
                    _stemSound = AudioModule.PlaySound(_question.stemAudio.GetResourcePath());
                }
            });

            _questionTitle = go_.GetChild("title").asCom;

            this.name = name_;
            layer = 1;

            picturesLayer = new GComponent();
            var index = ((GComponent)go).GetChildIndex(_loader);
            ((GComponent)go).AddChildAt(picturesLayer, index + 1);
        }

        /// <summary>
        /// The 2K template is chosen when the stage design width is within one unit of 2160, e.g.
        /// 2160.4; any other width gets the standard template.
        /// </summary>
        private static GObject CreateTemplate()
        {
            return UIPackage.CreateObject("Morton",
                Mathf.Abs(AVGStage.DesignWidth - 2160f) < 1f ? "QuestionTemplete2K" : "QuestionTemplete");
        }


        public void SetErrorCount(int errorCount)
        {
            this.maxErrorCount = errorCount;
        }

        /// <summary>
        /// Subclasses override this when their answer animation needs a different wait.
        /// </summary>
        protected virtual float GetFeedbackAnimationDuration() => _feedbackDelayDuration;

        protected void SetBtnOkAvailable(bool available)
        {
            if (available)
                _btnOk.enabled = true;
            else
                _btnOk.enabled = false;
        }

        /// <summary>
        /// Runs for both verdicts: stops the stem voice, masks the content area against input,
        /// waits, plays the right or wrong sound, shows answerStat page 2 (right) or 1 (wrong) for
        /// one second, returns it to 0, then hands over to ProcessFeedback, which lifts the mask.
        /// </summary>
        protected virtual async void OnAnswerRightAsync(bool isRight)
        {
            if (_stemSound != null)
            {
                _stemSound.Stop();
                _stemSound = null;
            }
            FullScreenMask(true);
            // The cast applies before the multiply, so the delay rounds to whole seconds: 0.7 s
            // gives (int)1.2 = 1, hence 1000 ms, while 0.3 s gives 0 ms.
            int delay = (int)(GetFeedbackAnimationDuration() + 0.5f) * 1000;
            await FSTask.Delay(delay);
            var audioFile = isRight ? AnswerRightAudioFile : AnswerWrongAudioFile;
            AudioModule.PlaySound(audioFile);

            if (isRight)
            {
                go.asCom.GetController("answerStat").SetSelectedIndex(2);
                await FSTask.Delay(1000);
                go.asCom.GetController("answerStat").SetSelectedIndex(0);
            }
            else
            {
                go.asCom.GetController("answerStat").SetSelectedIndex(1);
                await FSTask.Delay(1000);
                go.asCom.GetController("answerStat").SetSelectedIndex(0);
            }

            ProcessFeedback(isRight);
        }

        /// <summary>
        /// Looks up the stage mediator by the name a fresh MortonStageMediator reports, then
        /// toggles opaque on the stage's gui child so it catches touches during feedback.
        /// </summary>
        protected void FullScreenMask(bool enable_)
        {
            PureMVC.Interfaces.IMediator mortonStageMediator =
                VeryFacade.Instance.RetrieveMediator(new MortonStageMediator().MediatorName);
            FairyGUI.GComponent mortonStage = (FairyGUI.GComponent)mortonStageMediator.ViewComponent;
            FairyGUI.GComponent contentArea = mortonStage.GetChild("gui").asCom;
            contentArea.opaque = enable_;
        }

        /// <summary>
        /// Counts a wrong answer, then settles finish. Example with maxErrorCount 3: wrong answers
        /// one and two leave finish false, the third sets it true. When the template has a
        /// commonConfig, the same rule runs in the callback given to QuestionFeedbackLogic, so
        /// finish and the mask wait for that callback; FeedbackClickCount rises only when Init
        /// returns true.
        /// </summary>
        protected void ProcessFeedback(bool isRight)
        {
            if (!isRight)
                _wrongTimes++;

            var commonConfig = (_question.template as QuestionTemplate).commonConfig;
            if (commonConfig != null)
            {
                //播放答题反馈动画
                var feedbackLogic = new QuestionFeedbackLogic(this, commonConfig, rightFlag =>
                {
                    finish = isRight;
                    FullScreenMask(false);
                    if (!isRight)
                    {
                        if (_wrongTimes >= maxErrorCount)
                        {
                            finish = true;
                        }
                    }
                });

                if (feedbackLogic.Init(isRight, null))
                {
                    _question.FeedbackClickCount++;
                }
            }
            else
            {
                finish = isRight;
                FullScreenMask(false);
                if (!isRight)
                {
                    if (_wrongTimes >= maxErrorCount)
                    {
                        finish = true;
                    }
                }
            }
        }


        /// <summary>
        /// Adds an auto-sized picture loader to picturesLayer and records it in _children so the
        /// next ClearChildren disposes it.
        /// </summary>
        private void CreateImage(string url_, Vector2 pos_, float scale_)
        {
            var pic = (GLoader)UIObjectFactory.NewObject(ObjectType.Loader);
            pic.autoSize = true;
            pic.url = url_;
            pic.xy = pos_;
            pic.SetScale(scale_, scale_);
            picturesLayer.AddChild(pic);
            _children.Add(pic);
        }

        /// <summary>
        /// Text is added to the root component rather than picturesLayer, so it draws above the
        /// pictures; the 50x50 size is only a start, since autoSize Both resizes it to the text.
        /// </summary>
        protected void CreateText(string text_, int fontSize_, Color color_, Vector2 pos_)
        {
            var textField = (GTextField)UIObjectFactory.NewObject(ObjectType.RichText);
            go.asCom.AddChild(textField);
            textField.SetSize(50, 50);
            textField.autoSize = AutoSizeType.Both;
            var textFormat = textField.textFormat;
            textFormat.color = color_;
            textFormat.size = fontSize_;
            textFormat.align = AlignType.Left;
            textField.textFormat = textFormat;
            textField.verticalAlign = VertAlignType.Middle;
            textField.text = text_;
            textField.xy = pos_;
            _children.Add(textField);
        }

        /// <summary>
        /// Resets per-question state, clears the previous question's objects and fills stem, stem
        /// audio, background, images and texts from the template before OnRender. Re-adding the
        /// title and OK button moves them to the top of the display list, over whatever OnRender
        /// created. The OK button starts disabled, and UpdateBtnOkPosition runs after AddToStage,
        /// once the element sits on the stage.
        /// </summary>
        public void Render(Question question)
        {
            _wrongTimes = 0;
            _enterTime = Time.realtimeSinceStartup;

            _question = question;
            ClearChildren();

            var template = question.template as QuestionTemplate;

            _txtStem.text = question.stem;
            ((GComponent)go).GetController("headTxtState").selectedIndex = string.IsNullOrEmpty(question.stem) ? 0 : 1;
            if (question.stemAudio != null)
            {
                _stemSound = AudioModule.PlaySound(question.stemAudio.GetResourcePath(), AudioChannel.Driving);
            }

            if (template.backgroundImage != null)
            {
                _loader.url = template.backgroundImage.GetResourcePath();
            }

            foreach (var image in template.images)
            {
                var imageUrl = image.url.GetResourcePath();
                CreateImage(imageUrl, image.pos, image.scale);
            }

            foreach (var textFiled in template.textFields)
            {
                CreateText(textFiled.text, textFiled.fontSize, textFiled.color, textFiled.pos);
            }

            ((GComponent)go).GetChild("btnReset").asCom.visible = false;

            _question.ResetTime();
            OnRender(question);
            ((GComponent)go).AddChild(_questionTitle);
            ((GComponent)go).AddChild(_btnOk);

            SetBtnOkAvailable(false);
            AddToStage();
            UpdateBtnOkPosition();
        }


        /// <summary>
        /// Disposes only objects tracked in _children; template children and picturesLayer itself
        /// stay. It also clears the background url and resets answerStat to 0.
        /// </summary>
        protected virtual void ClearChildren()
        {
            for (var i = 0; i < _children.Count; i++)
            {
                _children[i].Dispose();
            }

            _children.Clear();
            _loader.url = null;
            ((GComponent)go).GetController("answerStat").SetSelectedIndex(0);
        }

        /// <summary>
        /// Stops the stem voice so it doesn't keep playing after the element leaves the stage.
        /// </summary>
        public override void RemoveFromStage()
        {
            if (_stemSound != null)
            {
                _stemSound.Stop();
                _stemSound = null;
            }
            base.RemoveFromStage();
        }

        /// <summary>
        /// Targets a point 30 units in from the root's bottom-right corner, e.g. (1890, 1050) on a
        /// 1920x1080 root, converts it into the button parent's coordinates and adds half the
        /// parent's size.
        /// </summary>
        protected void UpdateBtnOkPosition()
        {
            var pos = new Vector2(GRoot.inst.width - 30, GRoot.inst.height - 30);
            _btnOk.position = ((GComponent)_btnOk.parent).RootToLocal(pos, GRoot.inst) +
                              new Vector2(_btnOk.parent.width / 2, _btnOk.parent.height / 2);
        }

        public float EnterTime => _enterTime;
        public int WrongTimes => _wrongTimes;
        public int SuccessTimes => _successTimes;
    }
}
