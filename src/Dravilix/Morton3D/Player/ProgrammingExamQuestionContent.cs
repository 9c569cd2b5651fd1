/*
 * Shows a programming exam question (a Scratch 2D or code template) in a FairyGUI view and, when
 * reviewing submitted work, a list of submissions with teacher remarks, including voice remarks.
 * The constructor reads the template, sets the parent's answer_state and question_state pages from
 * the mode and from whether submissions, answers or remarks exist, and picks which panel gets the
 * content. If the content has audio elements, it splits them into a separate audio view. Render
 * must be called afterwards to fill the content view. Picking a submission loads its remarks into
 * remarkList, and Update polls the playing voice so its item resets when playback stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using FairyGUI;
using LitJson;
using Scripts.Hotfix;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;

namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// Inherits question, contentMode, curPauseUrl, pauseAudioAutoPlay and AudioPlayer from
    /// ExamQuestionContent and uses them as shared state across its methods.
    /// </summary>
    public class ProgrammingExamQuestionContent : ExamQuestionContent
    {
        /// <summary>
        /// Main content view, created on whichever panel renderContent points to when the
        /// constructor ends; Render fills it.
        /// </summary>
        private QuestionImgTxtMixViewControl _imgTxtMixViewControl;
        /// <summary>
        /// Only created when audio elements are found in the content; every use checks it for null.
        /// </summary>
        private QuestionImgTxtMixViewControl _audioMixViewControl;

        /// <summary>
        /// The constructor sets at most one of these two, depending on the question template's
        /// runtime type.
        /// </summary>
        private Scratch2DMortonQuestionTemplate scratch2DMortonQuestionTemplate;
        private CodeQuestionTemplate codeQuestionTemplate;

        private AppProxy appProxy;
        /// <summary>
        /// Submission currently selected in the analysis list, set by ClickAnalyzeItem and sent as
        /// homeworkID in tracking events.
        /// </summary>
        private MyWorkShowData myWorkShowData;

        // 作业分析的列表
        private List<MyWorkShowData> myworkShowDataList;
        /// <summary>
        /// Remarks of the selected submission, backing remarkList; the item provider and renderer
        /// index into it.
        /// </summary>
        private List<MyWorkRemarkData> myWorkRemarkDatas;
        private GList remarkList;
        private GList analysisList;
        private TabMark analysisTabMark;
        /// <summary>
        /// Last clicked analysis item; while null, the next selection creates analysisTabMark
        /// instead of moving it.
        /// </summary>
        private GObject selectItem;
        /// <summary>
        /// onlyVoiceId of the last voice remark started, used to tell a second click on the same
        /// voice from a click on another.
        /// </summary>
        private string lastVoice = string.Empty;

        /// <summary>
        /// Voice remark instance from AudioUtil.PlaySound; curSoundController is that item's
        /// "state" controller, where index 1 marks playing and 0 idle.
        /// </summary>
        ISoundInstance curSound = null;
        private Controller curSoundController = null;
        private MyWorkRemarkData myWorkRemarkDataVoice = null;

        public MyWorkShowData CurrentWorkShowData => myWorkShowData;
        private List<MixElement> contentMixElements;

        protected GComponent renderContent;

        /// <summary>
        /// Voice instance, its item controller and remark data, polled by AudioController on each
        /// Update and cleared when the voice is stopped or seen not playing.
        /// </summary>
        private Tuple<ISoundInstance, Controller, MyWorkRemarkData> audioInstanceController;
        /// <summary>
        /// Cache path of the current voice remark, compared with audioName in StopAudio and with
        /// curPauseUrl in ResumeAudio.
        /// </summary>
        private string curSoundFileName = "";

        /// <summary>
        /// Both controllers belong to the parent of the root passed in, and Remove and Dispose set
        /// them back to None.
        /// </summary>
        private Controller questionStateController;
        private Controller answerController;
        private ExamPaperData examPaperData;

        /// <summary>
        /// The root must have a parent that has the answer_state and question_state controllers. In
        /// ExamAnswer mode it also needs analysis_groups and Right_program_content children, plus
        /// Left_program_content; other modes use program_content.
        /// </summary>
        public ProgrammingExamQuestionContent(AppProxy appProxy, Dictionary<int, List<MyWorkShowData>> workShowData,
            ExamPaperData paperData,
            GComponent root, Question q, EQuestionContentMode mode, bool autoPlayAudio = true)
        {
            this.appProxy = appProxy;
            examPaperData = paperData;
            pauseAudioAutoPlay = autoPlayAudio;
            question = q;
            this.contentMode = mode;
            renderContent = root;
            curSoundFileName = "";

            curPauseUrl = "";
            // Any other template leaves both fields null, and contentMixElements then falls back
            // to an empty list.
            switch (question.template)
            {
                case CodeQuestionTemplate:
                    codeQuestionTemplate = question.template as CodeQuestionTemplate;
                    break;
                case Scratch2DMortonQuestionTemplate:
                    scratch2DMortonQuestionTemplate = question.template as Scratch2DMortonQuestionTemplate;
                    break;
            }

            answerController = renderContent.parent.GetController("answer_state");
            questionStateController = renderContent.parent.GetController("question_state");

            // Reset both pages first so the branches below only need to set the state that
            // applies.
            answerController.SetSelectedPage(nameof(AnswerState.None));
            questionStateController.SetSelectedPage(nameof(QuestionState.None));

            var hasAnalyze = false;
            var rootComponent = renderContent.parent;
            {
                // ExamAnswer mode shows submitted work with its analysis; any other mode treats
                // the question as being answered.
                if (mode == EQuestionContentMode.ExamAnswer)
                {
                    // 答题界面
                    // 设置解析
                    if (workShowData != null)
                        workShowData.TryGetValue((int)question.id, out myworkShowDataList);
                    // TryGetValue leaves myworkShowDataList null when the question id has no
                    // entry, and RenderAnalyzeList returns early on null.
                    var analysisGroup = rootComponent.GetChild("analysis_groups").asCom;
                    var analySisCont = analysisGroup.GetController("anayListScroll");
                    analysisList = analysisGroup.GetChild("list").asList;
                    var rightMenu = rootComponent.GetChild("Right_program_content").asCom;
                    var remarkCom = rightMenu.GetChild("remark_com").asCom;
                    remarkList = remarkCom.GetChild("List").asList;
                    remarkList.itemProvider = GetRemarkListItemResource;
                    remarkList.itemRenderer = RenderRemarkListItem;
                    var nextBtn = analysisGroup.GetChild("next").asButton;
                    var lastBtn = analysisGroup.GetChild("last").asButton;
                    // Moves one item width to the right. The step is contentWidth divided by the
                    // item count, so a width of 900 with 3 items gives 300. At posX 700 the target
                    // of 1000 passes 900, so posX is clamped to 900.
                    nextBtn.onClick.Set(() =>
                    {
                        // Returns on an empty list so the step width never divides by zero.
                        if (analysisList.numItems == 0)
                            return;
                        int stepWidth = (int)analysisList.scrollPane.contentWidth / analysisList.numItems;

                        float posX = analysisList.scrollPane.posX;
                        if (posX + stepWidth <= analysisList.scrollPane.contentWidth)
                        {
                            analysisList.scrollPane.posX = posX + stepWidth;
                        }
                        else
                        {
                            analysisList.scrollPane.posX = analysisList.scrollPane.contentWidth;
                        }

                        RefreshAnalyzeState(analySisCont, nextBtn, lastBtn);
                    });
                    // Mirror of the next button, clamped at 0; for example, posX 200 with a step
                    // of 300 goes to 0.
                    lastBtn.onClick.Set(() =>
                    {
                        if (analysisList.numItems == 0)
                            return;
                        int stepWidth = (int)analysisList.scrollPane.contentWidth / analysisList.numItems;
                        float posX = analysisList.scrollPane.posX;
                        if (posX - stepWidth > 0)
                        {
                            analysisList.scrollPane.posX = posX - stepWidth;
                        }
                        else
                        {
                            analysisList.scrollPane.posX = 0;
                        }

                        RefreshAnalyzeState(analySisCont, lastBtn, nextBtn);
                    });
                    analysisList.onClickItem.Set(ClickAnalyzeItem);
                    // RenderAnalyzeList fires the first item's click, so the first submission is
                    // selected and its remarks load from here.
                    RenderAnalyzeList(analysisList, myworkShowDataList);

                    // Analysis is the default page; the check below can replace it with an
                    // empty-state page.
                    answerController.SetSelectedPage(nameof(AnswerState.Analysis));
                    RefreshAnalyzeState(analySisCont, nextBtn, lastBtn);

                    // With no submissions, or when the unit has not been corrected, the empty
                    // pages show instead. They distinguish whether anything was committed or
                    // answered. Remark data can still bring back the Analysis page.
                    if (
                        (myworkShowDataList == null || myworkShowDataList.Count <= 0) || !examPaperData.unitInfo.hasCorrect)
                    {
                        hasAnalyze = false;

                        // 判断是否有response
                        if (!HasCommitOrAnswer(question))
                        {
                            answerController.SetSelectedPage(nameof(AnswerState.Empty_NoData));
                            questionStateController.SetSelectedPage(nameof(QuestionState.NoCommit));
                        }
                        else
                        {
                            answerController.SetSelectedPage(nameof(AnswerState.Empty_HasData));
                            questionStateController.SetSelectedPage(nameof(QuestionState.AlreadyAnswer));
                        }


                        // True only when the remarks hold more than a default placeholder text;
                        // see CheckExistRemarkData.
                        bool hasRemerkData = CheckExistRemarkData(question);

                        if (hasRemerkData)
                        {
                            hasAnalyze = true;
                            answerController.SetSelectedPage(nameof(AnswerState.Analysis));
                            questionStateController.SetSelectedPage(nameof(QuestionState.None));
                        }
                    }
                    else
                    {
                        // hasAnalyze chooses Left_program_content over program_content as the
                        // panel parent below.
                        hasAnalyze = true;
                    }
                }
                else
                {
                    // A question with an earlier commit or completed answer opens in Modify state,
                    // otherwise in New.
                    hasAnalyze = false;

                    if (!HasCommitOrAnswer(question))
                    {
                        answerController.SetSelectedPage(nameof(AnswerState.New));
                        questionStateController.SetSelectedPage(nameof(QuestionState.None));
                    }
                    else
                    {
                        answerController.SetSelectedPage(nameof(AnswerState.Modify));
                        questionStateController.SetSelectedPage(nameof(QuestionState.ScratchAnswer));
                    }

                    // 如果存在上一次答案 hasAnser,就不是新题
                }
            }

            if (scratch2DMortonQuestionTemplate != null)
            {
                if (scratch2DMortonQuestionTemplate.taskInfo != null)
                {
                    // Copies taskInfo into a new list, so the list passed by ref below is not the
                    // template's own list.
                    contentMixElements = new List<MixElement>(scratch2DMortonQuestionTemplate.taskInfo);
                }
            }
            else if (codeQuestionTemplate != null)
            {
                // Python and C++ OJ templates build elements from the whole CodeCommonInfo; other
                // code templates build from its taskTargetContentJson.
                switch (codeQuestionTemplate)
                {
                    case PythonOJQuestionTemplate:
                    case CPP.CPPQuestionOJTemplate:
                        contentMixElements =
                            QuestionRenderHelper.GetCodeOJMixElements(false, codeQuestionTemplate.CodeCommonInfo);
                        break;
                    default:
                        contentMixElements =
                            QuestionRenderHelper.GetCodeMixElements(false, codeQuestionTemplate.CodeCommonInfo.taskTargetContentJson);
                        break;
                }
            }

            if (contentMixElements == null) contentMixElements = new List<MixElement>();
            // 检测是否存在音频组件
            var findAudios = QuestionRenderHelper.CheckAudioMixElementExist(ref contentMixElements);
            if (findAudios != null)
            {
                GComponent audioCom;
                // With audio, FullContent is hidden, while AudioContent and PartialContent are
                // shown. renderContent is switched to PartialContent, and all three lists are
                // emptied first.
                if (hasAnalyze)
                {
                    GComponent allContent = rootComponent.GetChild("Left_program_content").asCom.GetChild("FullContent").asCom;
                    allContent.visible = false;
                    allContent.asList.numItems = 0;
                    audioCom = rootComponent.GetChild("Left_program_content").asCom.GetChild("AudioContent").asCom;
                    audioCom.visible = true;
                    audioCom.asList.numItems = 0;
                    renderContent = rootComponent.GetChild("Left_program_content").asCom.GetChild("PartialContent")
                        .asCom;
                    renderContent.visible = true;
                    renderContent.asList.numItems = 0;
                }
                else
                {
                    GComponent allContent = rootComponent.GetChild("program_content").asCom.GetChild("FullContent").asCom;
                    allContent.visible = false;
                    allContent.asList.numItems = 0;
                    audioCom = rootComponent.GetChild("program_content").asCom.GetChild("AudioContent").asCom;
                    audioCom.visible = true;
                    audioCom.asList.numItems = 0;
                    renderContent = rootComponent.GetChild("program_content").asCom.GetChild("PartialContent")
                        .asCom;
                    renderContent.visible = true;
                    renderContent.asList.numItems = 0;
                }

                // The audio view never autoplays on its own. If the constructor's autoPlayAudio
                // was true, the first audioPlayCallback stops the audio and unregisters itself.
                // Clearing pauseAudioAutoPlay keeps this from being set up again.
                _audioMixViewControl = new QuestionImgTxtMixViewControl(audioCom,
                    (int)audioCom.height, (int)audioCom.height, findAudios,
                    AudioPlayer, autoPlayAudio: false);
                if (pauseAudioAutoPlay)
                {
                    _audioMixViewControl.audioPlayCallback = () =>
                    {
                        _audioMixViewControl.StopAudio();
                        _audioMixViewControl.audioPlayCallback = null;
                    };
                    pauseAudioAutoPlay = false;
                }

                _audioMixViewControl.Init();
            }
            else
            {
                // Without audio, all content renders in FullContent, and the audio and partial
                // panels are hidden and emptied.
                if (hasAnalyze)
                {
                    renderContent = rootComponent.GetChild("Left_program_content").asCom.GetChild("FullContent").asCom;
                    renderContent.visible = true;
                    renderContent.asList.numItems = 0;
                    GComponent audioCom = rootComponent.GetChild("Left_program_content").asCom.GetChild("AudioContent")
                        .asCom;
                    audioCom.visible = false;
                    audioCom.asList.numItems = 0;
                    GComponent partialCom = rootComponent.GetChild("Left_program_content").asCom
                        .GetChild("PartialContent").asCom;
                    partialCom.visible = false;
                    partialCom.asList.numItems = 0;
                }
                else
                {
                    renderContent = rootComponent.GetChild("program_content").asCom.GetChild("FullContent").asCom;
                    renderContent.visible = true;
                    renderContent.asList.numItems = 0;
                    GComponent audioCom = rootComponent.GetChild("program_content").asCom.GetChild("AudioContent")
                        .asCom;
                    audioCom.visible = false;
                    audioCom.asList.numItems = 0;
                    GComponent partialCom = rootComponent.GetChild("program_content").asCom.GetChild("PartialContent")
                        .asCom;
                    partialCom.visible = false;
                    partialCom.asList.numItems = 0;
                }
            }

            // Uses the renderContent chosen above, so its height sets the view size; nothing is
            // rendered until Render.
            _imgTxtMixViewControl = new QuestionImgTxtMixViewControl(renderContent,
                (int)renderContent.height, (int)renderContent.height, contentMixElements, AudioPlayer,
                autoPlayAudio: false);
        }

        /// <summary>
        /// True when there is more than one submission, or more than one remark, or a single remark
        /// whose content differs from both default remark texts. For example, one submission with
        /// one remark equal to DefaultOpusRemarkData returns false. The IsProgramming check reads
        /// the field question, while the id lookup uses the argument.
        /// </summary>
        private bool CheckExistRemarkData(Question tempQuestion)
        {
            if (question.IsProgramming)
            {
                if (appProxy.myWorksShowExamDataDict != null &&
                    appProxy.myWorksShowExamDataDict.ContainsKey(tempQuestion.id) &&
                    appProxy.myWorksShowExamDataDict[tempQuestion.id].Count > 0)
                {
                    var myWorkShowDatas = appProxy.myWorksShowExamDataDict[tempQuestion.id];
                    if (myWorkShowDatas != null && myWorkShowDatas.Count > 0)
                    {
                        if (myWorkShowDatas.Count == 1)
                        {
                            List<MyWorkRemarkData> remarkData = myWorkShowDatas[0].myWorkRemarkDatas;
                            if (remarkData != null)
                            {
                                if (remarkData.Count <= 0)
                                    return false;
                                if (remarkData.Count > 1)
                                    return true;
                                if (remarkData.Count == 1)
                                {
                                    var onlyData = remarkData.First();
                                    string content = onlyData.content;

                                    // 评语为空时不显示评语页面
                                    if (content == appProxy.DefaultOpusRemarkData ||
                                        content == appProxy.DefaultRemarkData)
                                    {
                                        return false;
                                    }
                                    else
                                    {
                                        return true;
                                    }
                                }
                            }

                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A question counts as committed when the exam data dictionary has a non-empty list for
        /// its id. Programming questions also count as answered only when their last answer is
        /// completed.
        /// </summary>
        private bool HasCommitOrAnswer(Question qq)
        {
            var hasCommit = appProxy.myWorksShowExamDataDict != null &&
                            appProxy.myWorksShowExamDataDict.ContainsKey(qq.id) &&
                            appProxy.myWorksShowExamDataDict[qq.id].Count > 0;
            var hasAnswer = false;
            if (qq.IsProgramming)
            {
                hasAnswer = qq.HasAnswer && qq.LastAnswer.IsCompleted;
            }
            else
            {
                hasAnswer = qq.HasAnswer;
            }

            return hasCommit || hasAnswer;
        }


        /// <summary>
        /// Pauses the voice remark and the audio view. curPauseUrl first takes the voice path and
        /// is then replaced by the audio view's paused URL when that is non-empty.
        /// </summary>
        public override void PuaseAudio()
        {
            base.PuaseAudio();
            if (curSound != null && curSound.IsPlaying)
            {
                curSound.Paused = true;
                curSoundController.selectedIndex = 0;
                curPauseUrl = curSoundFileName;
            }

            if (_audioMixViewControl != null)
            {
                var pauseUrl = _audioMixViewControl.PauseAduio();
                if (!string.IsNullOrEmpty(pauseUrl))
                {
                    curPauseUrl = pauseUrl;
                }
            }
        }

        /// <summary>
        /// The voice remark keeps playing only when audioName equals its path; the default empty
        /// name stops any tracked voice.
        /// </summary>
        public override void StopAudio(string audioName = "")
        {
            base.StopAudio(audioName);
            if (curSoundFileName != audioName)
            {
                StopVoiceController();
            }

            // Handles a voice still playing after the tuple step. When StopVoiceController has
            // run, it has already cleared curSoundFileName.
            if (curSound != null && curSound.IsPlaying && curSoundFileName != audioName)
            {
                curSound.Stop();
                curSoundController.selectedIndex = 0;
                curSoundFileName = "";
            }

            if (_audioMixViewControl != null)
            {
                _audioMixViewControl.StopAudio(audioName);
            }
        }

        /// <summary>
        /// Pauses video in both views; when both report a URL, the main content view's URL is the
        /// one kept in curPauseUrl.
        /// </summary>
        public override void PauseVideo(string videoUrl = "")
        {
            if (_audioMixViewControl != null)
            {
                var pauseUrl = _audioMixViewControl.PauseVideo(videoUrl);
                if (!string.IsNullOrEmpty(pauseUrl))
                {
                    curPauseUrl = pauseUrl;
                }
            }


            if (_imgTxtMixViewControl != null)
            {
                var pauseUrl = _imgTxtMixViewControl.PauseVideo(videoUrl);
                if (!string.IsNullOrEmpty(pauseUrl))
                {
                    curPauseUrl = pauseUrl;
                }
            }
        }

        /// <summary>
        /// Both views get the same curPauseUrl, so only the view that owns that URL has something
        /// to resume.
        /// </summary>
        public override void ResumeVideo()
        {
            if (_audioMixViewControl != null)
            {
                _audioMixViewControl.UnPauseVideo(curPauseUrl);
            }

            if (_imgTxtMixViewControl != null)
            {
                _imgTxtMixViewControl.UnPauseVideo(
                    curPauseUrl);
            }
        }

        /// <summary>
        /// The voice resumes only if it was the last thing paused, meaning curPauseUrl still equals
        /// its path; otherwise only the audio view is asked to resume.
        /// </summary>
        public override void ResumeAudio()
        {
            base.ResumeAudio();
            if (curSound != null && curPauseUrl == curSoundFileName)
            {
                curSound.Paused = false;
                curSoundController.selectedIndex = 1;
            }

            if (_audioMixViewControl != null)
            {
                _audioMixViewControl.UnPauseAudio(curPauseUrl);
            }
        }


        /// <summary>
        /// Runs every frame from Update. Once the tracked voice is not playing, for whatever
        /// reason, it sends the end tracking event and resets the item's state to idle. It then
        /// pauses video, stops audio with the default name and drops the tuple, so this happens
        /// once per voice.
        /// </summary>
        private void AudioController()
        {
            if (audioInstanceController != null)
            {
                if (audioInstanceController.Item1 != null && audioInstanceController.Item1.IsPlaying == false)
                {
                    if (audioInstanceController.Item3 != null)
                    {
                        appProxy?.TrackSensorsEvent("u3d_viewHomework_commentVoice_end", new JsonData
                        {
                            ["totalNum"] = audioInstanceController.Item3.resCount,
                            ["thisNum"] = audioInstanceController.Item3.resIndex,
                            ["content"] = audioInstanceController.Item3.content,
                            ["length"] = audioInstanceController.Item3.length,
                            ["page"] = "myHomeworkPage",
                            ["homeworkID"] = myWorkShowData.id
                        });
                    }

                    if (audioInstanceController != null && audioInstanceController.Item2 != null)
                    {
                        audioInstanceController.Item2.selectedIndex = 0;
                    }
                    
                    PauseVideo();
                    StopAudio();
                    audioInstanceController = null;
                }
            }
        }

        /// <summary>
        /// Does nothing when no voice is tracked, which leaves curSound and curSoundFileName
        /// untouched in that case.
        /// </summary>
        private void StopVoiceController()
        {
            if (audioInstanceController != null)
            {
                audioInstanceController?.Item1?.Stop();
                if (audioInstanceController != null && audioInstanceController.Item2 != null)
                {
                    audioInstanceController.Item2.SetSelectedIndex(0);
                }
                audioInstanceController = null;
                curSoundFileName = "";
            }
        }

        protected override void OnRender()
        {
        }

        protected override void OnSetAnswer()
        {
        }

        /// <summary>
        /// Polling here is how the end of a voice remark is noticed.
        /// </summary>
        public override void Update()
        {
            base.Update();
            AudioController();
        }

        /// <summary>
        /// Stops any tracked voice and returns the parent's pages to None so the next content
        /// starts clean.
        /// </summary>
        public override void Remove()
        {
            base.Remove();

            StopVoiceController();

            answerController?.SetSelectedPage(nameof(AnswerState.None));
            questionStateController?.SetSelectedPage(nameof(QuestionState.None));
        }

        #region 公共方法rrr

        /// <summary>
        /// Renders contentMixElements into the main view created by the constructor.
        /// </summary>
        public override void Render()
        {
            QuestionRenderHelper.RenderMixViewElements(_imgTxtMixViewControl, contentMixElements, true);
        }

        /// <summary>
        /// Besides disposing the main view and resetting pages, it disposes the tab mark and stops
        /// any clip AudioPlayer holds, by its name.
        /// </summary>
        public override void Dispose(bool sendEnd = true)
        {
            base.Dispose(sendEnd);
            _imgTxtMixViewControl?.Dispose(true);
            answerController?.SetSelectedPage(nameof(AnswerState.None));
            questionStateController?.SetSelectedPage(nameof(QuestionState.None));

            StopVoiceController();
            if (analysisTabMark != null)
            {
                analysisTabMark.Dispose();
                analysisTabMark = null;
            }
            if (AudioPlayer != null)
            {
                var audioClip = AudioPlayer.Clip;
                if (audioClip != null)
                    AudioPlayer.StopSoundByAudioName(audioClip.name, false);
            }
        }

        public override void OnAnswer(EventBuilder.EventType eventType)
        {
        }

        /// <summary>
        /// This view collects no answer, so callers get null.
        /// </summary>
        public override BaseQuestionAnswer GetAnswerEx()
        {
            return null;
        }

        public override void BeginCheckAnswer()
        {
        }

        public override void EndCheckAnswer()
        {
        }
        #endregion

        #region 作业分析功能

        // 选择了一个作业后，进行刷新
        private async void ClickAnalyzeItem(EventContext context)
        {
            // Clicking the item that is already selected returns at once and keeps the current
            // remarks.
            var sender = (GObject)context.data;
            var data = (MyWorkShowData)sender.data;
            if (myWorkShowData == data) return;
            myWorkShowData = data;
            // Later selections slide the existing mark from the old item's n5 child to the new
            // one. The first selection creates the mark a frame later, on the clicked item.
            if (selectItem != null)
            {
                analysisTabMark.SetTargetPos(selectItem.asCom.GetChild("n5"));
                analysisTabMark.MoveToTarget(sender.asCom.GetChild("n5"), null);
                selectItem = sender;
            }
            else
            {
                selectItem =sender;
                // Because this method is async void, the remark list on the first selection is
                // filled after this frame wait, not during the click that triggered it.
                await UniTask.DelayFrame(1);
                analysisTabMark = new TabMark(selectItem);
                analysisTabMark.SetTargetPos(selectItem.asCom.GetChild("n5"));
            }

            // A submission without remarks gets one Text remark with DefaultOpusRemarkData, so the
            // remark list always has at least one item.
            myWorkRemarkDatas = myWorkShowData.myWorkRemarkDatas != null && myWorkShowData.myWorkRemarkDatas.Count > 0
                ? myWorkShowData.myWorkRemarkDatas
                : new List<MyWorkRemarkData>()
                {
                    new MyWorkRemarkData()
                    {
                        type = MyWorkRemarkInfoType.Text,
                        content = appProxy.DefaultOpusRemarkData
                    }
                };

            // Setting numItems makes remarkList call GetRemarkListItemResource and
            // RenderRemarkListItem for each index.
            remarkList.numItems = myWorkRemarkDatas.Count;
        }

        private void RenderAnalyzeList(GList list, List<MyWorkShowData> data)
        {
            // Old items go back to the pool before rebuilding, so a null list leaves the list
            // empty.
            list.RemoveChildrenToPool();
            if (data == null) return;
            GObject firstItem = null;
            for (int i = 0; i < data.Count; i++)
            {
                var item = list.AddItemFromPool();
                var itemData = data[i];
                item.data = itemData;
                var cObj = (GComponent)item;
                // Item state 0 when homeworkCorrectStatus is 0, otherwise 1.
                cObj.GetController("stateController").selectedIndex =
                    itemData.homeworkCorrectStatus == 0 ? 0 : 1;
                // commitTime holds Unix milliseconds, shown in local time as year-month-day
                // hour:minute.
                var commitTime = DateTimeOffset.FromUnixTimeMilliseconds(itemData.commitTime).LocalDateTime;
                var time = commitTime.ToString("yyyy-MM-dd HH:mm");
                cObj.GetChild("time").text = time;
                if (i == 0)
                {
                    firstItem = item;
                }
            }

            if (firstItem != null)
            {
                // Fires the first item's click so it becomes the selected submission and its
                // remarks load.
                firstItem.onClick.Call();
            }
        }

        void RenderRemarkListItem(int index, GObject obj)
        {
            if (myWorkRemarkDatas == null) return;
            // The list only asks for indices below numItems, which ClickAnalyzeItem sets to
            // myWorkRemarkDatas.Count.
            var remarkData = myWorkRemarkDatas[index];
            switch (remarkData.type)
            {
                case MyWorkRemarkInfoType.Image:
                    QuestionRenderHelper.RenderImage(appProxy, myWorkShowData, obj, remarkData, null);
                    break;
                case MyWorkRemarkInfoType.Voice:
                    QuestionRenderHelper.RenderVoice(appProxy, myWorkShowData, obj, remarkData, null, videoClickEvent: async (context) =>
                    {
                        // The clicked object's parent is the remark item, whose data holds the
                        // remark.
                        var parent = (GObject)context.sender;
                        var voiceItem = parent.parent.asCom;
                        var data = (MyWorkRemarkData)voiceItem.data;
                        voiceItem.GetChild("redhot").visible = false;

                        // The cache path keeps only the last URL segment; ".../a/v1.mp3" becomes
                        // "webmywork/Audios/v1.mp3".
                        string url = data.content;
                        string[] strs = url.Split('/');
                        string fileName = strs[strs.Length - 1];
                        string AudioCacheDir = "webmywork/Audios/";
                        string file = AudioCacheDir + fileName;
                        VeryFacade.Instance.SendNotification("EVT_AUDIO_PLAYED", file, null);
                        curSoundFileName = file;
                        string voiceId = data.onlyVoiceId;
                        // A click on the voice that is playing stops it and returns, acting as a
                        // toggle. A click on the same voice when it is not playing falls through
                        // and plays it again.
                        if (voiceId.Equals(lastVoice))
                        {
                            if (curSound != null)
                            {
                                if (curSound.IsPlaying)
                                {
                                    curSound.Stop();
                                    curSound = null;
                                    voiceItem.GetController("state").selectedIndex = 0;
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // A different voice stops the previous one and resets that item's
                            // state before the new one starts.
                            if (curSound != null && curSoundController != null)
                            {
                                curSound.Stop();
                                curSound = null;
                                curSoundController.selectedIndex = 0;
                            }
                        }

                        appProxy.TrackSensorsEvent("u3d_viewHomework_commentVoice_click", new JsonData
                        {
                            ["totalNum"] = data.resCount,
                            ["thisNum"] = data.resIndex,
                            ["content"] = data.content,
                            ["length"] = data.length,
                            ["page"] = "myHomeworkPage",
                            ["homeworkID"] = myWorkShowData.id
                        });

                        // Playback state below is recorded only after the awaited start, including
                        // the tuple that AudioController polls.
                        curSound = await AudioUtil.PlaySound(file);
                        myWorkRemarkDataVoice = data;

                        lastVoice = voiceId;
                        curSoundController = voiceItem.GetController("state");
                        curSoundController.selectedIndex = 1;
                        UtilityHelper.SetInt(voiceId, 1);
                        audioInstanceController = new Tuple<ISoundInstance, Controller, MyWorkRemarkData>(curSound,
                           curSoundController, myWorkRemarkDataVoice);
                    });
                    break;
                case MyWorkRemarkInfoType.Text:
                    QuestionRenderHelper.RenderText(appProxy, myWorkShowData, remarkList, obj, remarkData, null);
                    break;
            }
        }

        string GetRemarkListItemResource(int index)
        {
            if (myWorkRemarkDatas == null) return "";
            if (index >= 0 && index < myWorkRemarkDatas.Count)
            {
                var type = myWorkRemarkDatas[index].type;
                var resUrl = "ui://Exam/remark";
                switch (type)
                {
                    case MyWorkRemarkInfoType.Image:
                        resUrl += "_image";
                        break;
                    case MyWorkRemarkInfoType.Voice:
                        resUrl += "_voice";
                        break;
                    case MyWorkRemarkInfoType.Text:
                        resUrl += "_text";
                        break;
                    case MyWorkRemarkInfoType.Score:
                        resUrl += "_text";
                        break;
                }

                return resUrl;
            }

            return null;
        }

        /// <summary>
        /// Sets the "Scroll" page when the list content is wider than its view, otherwise
        /// "NoScroll".
        /// </summary>
        private void RefreshAnalyzeState(Controller controller, GButton btn_last,
            GButton btn_next)
        {
            float percX = analysisList.scrollPane.percX;
            if (analysisList.scrollPane.contentWidth > analysisList.scrollPane.viewWidth)
            {
                controller.SetSelectedPage("Scroll");
            }
            else
            {
                controller.SetSelectedPage("NoScroll");
            }
        }

        #endregion
    }
}
