/*
 * Shared base for program-reading questions: it binds the frame's content area, commit button,
 * controllers and result effect, and runs the submit flow that subclasses plug into. A commit
 * click calls BeginCheckAnswer and BuildTrackAnswer, tracks the result and raises OnSubmit. It
 * then plays a Spine result animation whose completion routes to RightFeedback or WrongFeedback.
 * Subclasses fill _varDic and _answerDetails and override UpdateCommitBtnState to enable commit;
 * CreateRichText turns question HTML into FairyGUI rich text.
 */
using FairyGUI;
using Dravilix.Morton3D.Player;
using LitJson;
using Scripts.Hotfix.Proxies;
using System;
using System.Collections.Generic;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class PBQuestionContent
    {
        protected const string TAG = "[PBQuestionContent]";

        public virtual string QuizType => "none";
        /// <summary>
        /// Set on each commit from the grading result, before OnSubmit is raised.
        /// </summary>
        public virtual bool IsRight { get; protected set; }
        public GButton CommitButton => _commitBtn;
        private GLoader3D _resultEffLoader;

        protected GComponent _questionFrame;            // 界面主GComponent
        protected GComponent _contentRoot;        // 内容区域
        protected GButton _commitBtn;        // 提交按钮
        protected Controller _questionTypeCtrl;
        protected Controller _commitBtnCtrl;
        protected Controller _commitingCtrl;
        protected ProgramReadingTemplate _questionTemplate;   // 当前题目
        /// <summary>
        /// Height cap that subclass layout applies to the content root.
        /// </summary>
        protected const int contentMaxHeight = 305;
        public GComponent Frame => _questionFrame;
        public GComponent Content => _contentRoot;
        public Action RightCompleted;
        public Action WrongCompleted;
        public Action OnSubmit;

        /// <summary>
        /// Filled by subclasses during grading; only WrongFeedback hands it to the mediator, and
        /// RightFeedback passes null.
        /// </summary>
        protected Dictionary<string, object> _varDic = new Dictionary<string, object>();
        /// <summary>
        /// Per-option grading details keyed by option uuid.
        /// </summary>
        protected Dictionary<string, JsonData> _answerDetails = new Dictionary<string, JsonData>();
        private UISpineLoader _resultEffSpine;


        // 构造函数
        public PBQuestionContent(GComponent frame, ProgramReadingTemplate readingTemplate)
        {
            // Looks up the named children and controllers once, so the frame must contain content,
            // resultEff and btnCommit. The commitVisible page starts at "false", which
            // OnClickCommit treats as no commit until a subclass changes it.
            _questionFrame = frame;
            _questionTemplate = readingTemplate;
            _contentRoot = frame.GetChild("content").asCom;
            _questionTypeCtrl = _questionFrame.GetController("questionType");
            _resultEffLoader = _questionFrame.GetChild("resultEff").asLoader3D;
            _commitBtnCtrl = _questionFrame.GetController("commitVisible");
            _commitingCtrl = _questionFrame.GetController("commiting");
            _commitBtn = _questionFrame.GetChild("btnCommit").asButton;
            _commitBtn.onClick.Add(OnClickCommit);
            _commitBtnCtrl.SetSelectedPage("false");
            _commitingCtrl.SetSelectedPage("false");
            _commitBtn.visible = true;
        }

        // 渲染内容
        public virtual void Render()
        {
            HotLog.LogTrack(TAG, "EnterQuestion, id:" + _questionTemplate.commonConfig.questionId);
            var singleInputFrame = _contentRoot.GetChild("singleInputContainer").asCom;
            singleInputFrame.visible = false;
            LoadSpine();
            _contentRoot.scrollPane.ScrollTop();
            // Only these two answer modes get the title set here.
            if (_questionTemplate.answerMode == eAnswerMode.COMPLETION_ONE || _questionTemplate.answerMode == eAnswerMode.CHOICE)
            {
                RenderTitle();
            }
        }
       
        public void HideContentAni()
        {
            _questionFrame.parent.GetTransition("t0").PlayReverse();
        }

        public virtual void OnUpdate()
        {
            
        }

        /// <summary>
        /// Releases the result effect and unhooks the commit handler; the frame's button keeps no
        /// link to this instance afterwards.
        /// </summary>
        public virtual void OnRemove()
        {
            _resultEffSpine?.Dispose();
            _resultEffSpine = null;
            _commitBtn.onClick.Remove(OnClickCommit);
        }

        /// <summary>
        /// Ignores clicks while commitVisible is "false". On mobile it first hides the keyboard
        /// mediator and waits 200 ms. It then grades, tracks and shows the result; IsRight is set
        /// before OnSubmit so listeners can read it.
        /// </summary>
        private async void OnClickCommit()
        {
            if (_commitBtnCtrl.selectedPage == "false") return;
            if (UnityEngine.Application.isMobilePlatform)
            {
                var keyboardMediator = VeryFacade.Instance.RetrieveMediator(PopupDiyKeyboardMediator.NAME) as PopupDiyKeyboardMediator;
                if (keyboardMediator != null)
                {
                    keyboardMediator.Hide();
                    await FSTask.Delay(200);
                }
            }
            var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            bool isRight = BeginCheckAnswer();
            string content = BuildTrackAnswer().ToJson();
            courseProxy.LearningProxy.TrackCodingMortonQuestionAnswerSubmitPR(isRight, content, QuizType);
            IsRight = isRight;
            OnSubmit?.Invoke();
            ShowResultAnim(isRight);
        }

        public virtual bool BeginCheckAnswer()
        {
            return true;
        }

        public virtual JsonData BuildEventAnswer()
        {
            return new JsonData();
        }
        
        private void RenderTitle()
        {
            GTextField titleLabel = _questionFrame.GetChild("title").asTextField;
            string str = CreateRichText(_questionTemplate.GetQuestionTitleHtml());
            titleLabel.text = str;
        }

        /// <summary>
        /// Converts question HTML to FairyGUI markup. Each text run is wrapped as
        /// [b][color][size]…[/size][/color][/b], leaving out unused parts, and paragraphs are
        /// joined by newlines with none after the last. Brackets in the text are escaped so they
        /// cannot open tags. Null, empty input or any exception gives an empty string. Example: a
        /// bold red run "a[1]" becomes [b][color=#FF0000]a&amp;#91;1&amp;#93;[/color][/b].
        /// </summary>
        protected string CreateRichText(string html)
        {
            try
            {
                if (string.IsNullOrEmpty(html))
                {
                    return "";
                }
                html = html.Replace("<br>", "\n");
                List<ParagraphInfo> paragraphInfos = ProgramReadingUtil.ExtractParagraphs(html);
                string outputtext = "";
                int i = -1;
                foreach (ParagraphInfo data in paragraphInfos)
                {
                    i++;
                    foreach (ContentInfo info2 in data.ContentInfos)
                    {
                        if (!string.IsNullOrEmpty(info2.Text))
                        {
                            string boldPrefix = info2.IsBold ? "[b]" : "";
                            string boldSuffix = info2.IsBold ? "[/b]" : "";
                            string colorPrefix = "[color=#" + UnityEngine.ColorUtility.ToHtmlStringRGB(info2.UColor) + "]";
                            string colorSuffix = "[/color]";
                            string sizePrefix = info2.FontSize.HasValue ? $"[size={info2.FontSize}]" : "";
                            string sizeSuffix = info2.FontSize.HasValue ? "[/size]" : "";
                            //escape < and >
                            string text = info2.Text.Replace("<", "&lt;");
                            text = text.Replace(">", "&gt;");
                            //escape [ and ]
                            text = text.Replace("[", "&#91;");
                            text = text.Replace("]", "&#93;");
                            outputtext += boldPrefix + colorPrefix + sizePrefix + text + sizeSuffix + colorSuffix + boldSuffix;
                        }
                    }
                    //换行
                    if(i < paragraphInfos.Count - 1) outputtext += "\n";
                }
                return outputtext;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.Log($"{TAG}CreateRichText exception:{ex}");
                return "";
            }
        }

        /// <summary>
        /// Drops any previous effect before loading a new one, so repeated renders keep a single
        /// instance; the loader stays hidden until a result is shown.
        /// </summary>
        private void LoadSpine()
        {
            if (_resultEffSpine != null)
            {
                _resultEffSpine.Dispose();
                _resultEffSpine = null;
            }
            _resultEffLoader.visible = false;
            _resultEffSpine = UISpineLoader.LoadSpine(_resultEffLoader,
                "prefab/eff_program_reading_result.prefab", 0.5f);
        }

        /// <summary>
        /// Plays "great" or "think again" once on track 0; the Complete event of that entry drives
        /// the right or wrong feedback.
        /// </summary>
        private void ShowResultAnim(bool isRight)
        {
            string anim = isRight ? "great" : "think again";
            var skel = _resultEffLoader.wrapTarget.GetComponent<Spine.Unity.SkeletonAnimation>();
            skel.ClearState();
            skel.state.SetAnimation(0, anim, false).Complete
                += OnResultAnimCompleted;
            // Applies the first frame before the loader becomes visible.
            skel.Update(0);
            _resultEffLoader.visible = true;
            _commitBtn.visible = false;
            _commitingCtrl.SetSelectedPage("true");
            string sound = isRight ? "audio/taibangle.mp3" : "audio/zaixiangxiang.mp3";
            AudioUtil.PlaySound(sound);
            // A right answer also asks the reading mediator to check and show gold.
            if (isRight)
            {
                var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                var programReadingMediator = VeryFacade.Instance.RetrieveMediator("PopupProgramReading") as PopupProgramReadingMediator;
                ((IQuestionGold)programReadingMediator).CheckAndShowGold(courseProxy.CurQuestion, programReadingMediator, null);
            }
        }

        /// <summary>
        /// Routes by the finished animation's name, so only "great" counts as right; any other name
        /// goes to WrongFeedback.
        /// </summary>
        protected void OnResultAnimCompleted(Spine.TrackEntry trackEntry)
        {
            if (trackEntry.Animation.Name == "great")
            {
                RightFeedback();
            }
            else
            {
                WrongFeedback();
            }
        }

        protected virtual void RightFeedback()
        {
            var programReadingMediator = VeryFacade.Instance.RetrieveMediator("PopupProgramReading") as PopupProgramReadingMediator;
            programReadingMediator.SetAnswerResult(true, null);
        }

        /// <summary>
        /// Raises WrongCompleted, sends the grading variables to the mediator and refreshes the
        /// commit state. After 200 ms it clears the commiting page and shows the commit button for
        /// another try.
        /// </summary>
        protected virtual async void WrongFeedback()
        {
            WrongCompleted?.Invoke();
            var programReadingMediator = VeryFacade.Instance.RetrieveMediator("PopupProgramReading") as PopupProgramReadingMediator;
            programReadingMediator.SetAnswerResult(false, _varDic);
            UpdateCommitBtnState();
            await FSTask.Delay(200);
            _commitingCtrl.SetSelectedPage("false");
            _commitBtn.visible = true;
        }
        /// <summary>
        /// Subclasses override this to decide whether commit is allowed; the base leaves the state
        /// unchanged.
        /// </summary>
        protected virtual void UpdateCommitBtnState() { }

        /// <summary>
        /// Default is an empty JsonData; its JSON text is what gets tracked for question types that
        /// do not override this.
        /// </summary>
        protected virtual JsonData BuildTrackAnswer()
        {
            return new JsonData();
        }
    }
}
