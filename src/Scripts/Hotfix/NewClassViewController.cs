/*
 * Drives a mobile class screen where chat, media and code hand-offs go to a native layer through
 * NativeViewController, while FairyGUI hosts the IM button and the prompt tips. Construction needs
 * InitPromptTips to have built _tipsView and _promptTipsView already; it then right-aligns the
 * tips and records where they start. InitIMEntry sets up the draggable IM button and saves its
 * original position and width, which OnDragEndBtnIM, GetBtnIMPosition and Reset read later. Reset
 * puts the IM button, tips and video list back at those saved positions, and OnRemove tears down
 * the tips before hiding every native view.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

using FairyGUI;
using DG.Tweening;
using LitJson;

using Dravilix.Morton3D;
using Dravilix.Morton3D.Player;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;


namespace Scripts.Hotfix
{
    public class NewClassViewController : ClassViewController
    {
        /// <summary>
        /// Set only when the current question uses a code template, so it stays null for custom
        /// templates and outside lesson questions.
        /// </summary>
        private ICodeIdeMediator _newCodeMediator;

        // 提示
        private Vector3 _promptEntryOriginalPos;
        /// <summary>
        /// Captured in InitPromptTips from the video list's starting position so that Reset can put
        /// the list back there.
        /// </summary>
        private Vector3 _videoEntryOriginalPos;

        private GList videoTipsListView;


        private InputField _inputField;
        private GButton _btnTips;
        private GComponent _taskArea; //右侧任务栏界面
        private GComponent _tipsView;

        /// <summary>
        /// The body reads _tipsView and _promptTipsView, which InitPromptTips assigns, so both must
        /// exist before it runs. The tips button starts hidden, with its tipsState and windowOpen
        /// controllers reset.
        /// </summary>
        public NewClassViewController(GComponent view, VeryMediator mediator, GButton btnTips, GComponent taskArea) : base(view, mediator)
        {
            _btnTips = btnTips;
            _taskArea = taskArea;

            _btnTips.visible = false;
            _btnTips.GetController("tipsState").SetSelectedIndex(0);
            _btnTips.GetController("windowOpen").SetSelectedPage("false");
            _promptTipsView.SetBtnTips(_btnTips);
            // Right-aligns the tips inside the task area: a 400-wide area and 120-wide tips give x
            // = 280. The position saved just after this is where Reset returns the tips.
            _tipsView.x = _taskArea.width - _tipsView.width;
            _promptEntryOriginalPos = _tipsView.position;
            _promptTipsView.Init();

            IMHelper.Instance.UseNativeIM = false;

            // 设置统一的head信息
            NativeViewController.Instance.SetCommonHeaderToMobile(GetHeaderJson());
        }

        /// <summary>
        /// Serializes the header dictionary cached by HttpRequest into JSON with LitJson; the
        /// constructor passes this string to SetCommonHeaderToMobile.
        /// </summary>
        private string GetHeaderJson()
        {
            var dic = HttpRequest.Instance.GetCachedHeader();
            var f = JsonMapper.ToJson(dic);
            return f;
        }

        /// <summary>
        /// Each incoming message is logged and then handed unchanged to the native chat view.
        /// </summary>
        protected override void OnMsgArrived(string msg)
        {
            Debug.Log("NewClassViewController OnMsgArrived " + msg);

            NativeViewController.Instance.ChatViewReceiveMsg(msg);
        }

        protected async override FSTask OnIDEReady()
        {
            // The chat view may show only outside audit mode, for non-exam units of a formal
            // course, and outside a live course; BuildSceneIMShow then decides the final value of
            // the flag.
            var showIM = !AppModule.IsAudit && _learningUnit.unitType != UnitTypeDefine.ExamPaper && SubjectsDefine.IsFormalCourse(_learningUnit.subjectId, _learningUnit.categoryId) && !_appProxy.isInLiveCourse;
            showIM = _courseProxy.BuildSceneIMShow(showIM);

            // Mobile IM setup is awaited before the chat view is made visible.
            await InitMobileIM();

            if (showIM)
            {
                NativeViewController.Instance.SetChatViewVisible(true);
            }
        }

        protected override void HandleAudioPlayToInterruptMedia()
        {
            NativeViewController.Instance.InterruptMedia();
        }

        /// <summary>
        /// Gets the IM button's global y at its saved original position by moving the button there
        /// for the measurement and then putting it back where it was.
        /// </summary>
        private Vector2 GetBtnIMPosition()
        {
            Vector2 temp = Vector2.zero;
            Vector3 originalPos = _btnIm.position;
            _btnIm.position = _imEntryOriginalPos;
            Vector2 imPos1 = _btnIm.LocalToGlobal(Vector2.zero);
            _btnIm.position = originalPos;
            Vector2 imPos2 = _btnIm.LocalToGlobal(new Vector2(_btnIm.width, _btnIm.height));
            float scale = 0;
            temp.x = Screen.width - (100 * scale);
            temp.y = imPos1.y;

            return temp;
        }

        /// <summary>
        /// Sends the IDE's current code to the native layer as Base64 of its UTF-8 bytes; for
        /// example, "ab" becomes bytes 0x61 0x62 and then "YWI=". Nothing is sent when _appProxy is
        /// null.
        /// </summary>
        private async void OnGetIDECode()
        {
            if (_appProxy != null)
            {
                var code = await _appProxy.GetIDECode();
                NativeViewController.Instance.NotifyCurrentCode(Convert.ToBase64String(Encoding.UTF8.GetBytes(code)));
            }
        }

        private async FSTask InitMobileIM()
        {
        }

        public override void InitPromptTips()
        {
            // All three IDs stay 0 when there is no learning unit. unitID is read from templateId
            // and projectId from unitId.
            int classID = 0, unitID = 0, projectId = 0;
            if (_learningUnit != null)
            {
                classID = _learningUnit.classId; unitID = _learningUnit.templateId; projectId = _learningUnit.unitId;
            }
            _appProxy.PromptDatas = new PromptData(_appProxy.UserId, classID, unitID, projectId);

            // Builds the tips view from the promptTips and video_tips_list children, and saves the
            // video list's position here for Reset.
            _tipsView = ViewComponent.GetChild("promptTips").asCom;
            videoTipsListView = ViewComponent.GetChild("video_tips_list").asList;
            _videoEntryOriginalPos = videoTipsListView.position;

            _promptTipsView = new NewPromptTipsView(_tipsView, videoTipsListView);
            // Question-specific prompt config loads only outside share nodes, and only when both a
            // learning unit and a current question exist.
            if (!_courseProxy.IsInShareNode())
            {

                if (_learningUnit != null && _courseProxy.CurQuestion != null)
                {
                    // Custom templates are tested first. A template that matches neither type
                    // leaves _questionId unchanged and leaves _newCodeMediator untouched.
                    if (_courseProxy.CurQuestion.template is CustomQuestionTemplate)
                    {
                        CustomQuestionTemplate template = _courseProxy.CurQuestion.template as CustomQuestionTemplate;
                        _questionId = template.CommonConfig.questionId;
                    }
                    else if (_courseProxy.CurQuestion.template is CodeQuestionTemplate)
                    {
                        CodeQuestionTemplate template = _courseProxy.CurQuestion.template as CodeQuestionTemplate;
                        _questionId = template.CommonConfig.questionId;
                        string mediatorName = string.Empty;

                        // Python templates use the Python IDE mediator and every other code
                        // template uses the C++ one. The as cast yields null if the registered
                        // mediator is not an ICodeIdeMediator.
                        if (template is PythonQuestionTemplate)
                        {
                            mediatorName = nameof(PopupPythonIDESoftMediator);
                        }
                        else
                        {
                            mediatorName = nameof(PopupCppNewCodeIDEMediator);
                        }
                        _newCodeMediator = VeryFacade.Instance.RetrieveMediator(mediatorName) as ICodeIdeMediator;
                    }


                    // The projectId given to PromptData earlier is replaced by the question ID
                    // before the config request, which also passes that ID.
                    _appProxy.PromptDatas.projectId = _questionId;
                    _appProxy.GetProjectPromptConfig(_appProxy.UserId, _learningUnit.classId, _learningUnit.unitId, _questionId);
                }
            }

        }

        protected override async void OnClickBtnIM()
        {
            base.OnClickBtnIM();

        }
        /// <summary>
        /// The IM button is hidden first so it stays hidden whenever the setup below is skipped,
        /// that is, with no button, no learning unit or in debug mode.
        /// </summary>
        protected async override FSTask InitIMEntry()
        {
            SetIMBtnVisible(false, "InitIMEntry1");
            //所有场景弹出IM提示
            if (_btnIm != null && _learningUnit != null && !_courseProxy.IsDebug)
            {
                //是否显示IM信息
                _showIM = !AppModule.IsAudit && _learningUnit.unitType != UnitTypeDefine.ExamPaper && SubjectsDefine.IsFormalCourse(_learningUnit.subjectId, _learningUnit.categoryId);
                if (_courseProxy != null)
                {
                    _showIM = _courseProxy.BuildSceneIMShow(_showIM);
                }

                //直播课程没有im图标
                var showIMEntryWidget = _showIM && !AppModule.IsInLiveCourse;
                SetIMBtnVisible(showIMEntryWidget, "InitIMEntry2");
                _appProxy.GetHistoryIMMessage(1, 15, "", 0, 0);
                // The click handler and the IM entry widget are set up whether or not the button
                // is visible. The original position and width saved here feed Reset and
                // GetBtnIMPosition.
                _btnIm.onClick.Set(OnClickBtnIM);
                {
                    _imEntryWidget = new IMEntryWidgetWithSpeaker(_appProxy, _btnIm, false);
                    _imEntryWidget.IsSpeakerOn = false;
                    _imEntryOriginalPos = _btnIm.position;
                    _imEntryOriginalWidth = _btnIm.width;
                }

                // 获取班级课程的老师信息，并更新到 IM 表情
                var classInfo = await _appProxy.GetClassInfo(_learningUnit.classId, false);
                if (classInfo != null)
                {
                    await _appProxy.RefreshIMIdentity(_appProxy.UserId, classInfo.teacherId, _learningUnit.subjectId, _appProxy.IsInLiveReplay ? "start" : "stop");

                    _imEntryWidget.SetTeacherAvatar(classInfo.teacherAvatarUrl);
                    _imEntryWidget.SetTeacherName(classInfo.teacherNickName);
                }

                IMHelper.Instance.ClassId = _learningUnit.classId;
                await _appProxy.GetOnlineStatus(_learningUnit.classId, null, null);
                await _appProxy.GetUnreadMsgCount(null, null);

                // The button becomes draggable only after this setup, bounded by the full root
                // size with its top edge at y = 56, and every drag end snaps it to a side.
                _btnIm.draggable = true;
                _btnIm.dragBounds = new Rect(0, 56, GRoot.inst.width, GRoot.inst.height);
                _btnIm.onDragEnd.Set(OnDragEndBtnIM);
            }
        }

        protected override void ReadPromptByNativeView(string id)
        {
            _promptTipsView.MobileReadPrompt(id);
        }

        /// <summary>
        /// Snaps the IM button to the nearer side with a 30-unit margin, judging by its right edge
        /// against half the parent width. With parent 750, button 100 and x 300, the edge is 400,
        /// which is at least 375, so the button slides to 620; at x 200 the edge is 300, so it
        /// slides to 30.
        /// </summary>
        private void OnDragEndBtnIM()
        {
            float parentWidth = _btnIm.parent.width;
            float btnW = _btnIm.width;
            float x = _btnIm.x;
            float dest = 0;
            if (x + _btnIm.width >= parentWidth / 2f)
            {
                dest = parentWidth - btnW - 30;
            }
            else
            {
                dest = 30;
            }

            // Slides over 0.3 s with quad ease-out, and the widget's relations are updated right
            // after the tween starts.
            _btnIm.TweenMoveX(dest, 0.3f).SetEase(EaseType.QuadOut);
            _imEntryWidget?.UpdateRelations();
        }

        /// <summary>
        /// Moves the view back to the origin and restores the IM button, tips and video list to
        /// their saved positions.
        /// </summary>
        protected override void Reset()
        {
            ViewComponent.position = Vector3.zero;
            if (_learningUnit != null)
            {
                // 课程界面
                float w = _btnIm.width;
                // Keeps the button's right edge where it first was even if its width has changed:
                // original x 600 and width 100 with a current width of 160 give x = 540.
                float add = _imEntryOriginalPos.x + _imEntryOriginalWidth;
                float x = add - w;
                Vector3 pos = new Vector3(x, _imEntryOriginalPos.y, _imEntryOriginalPos.z);
                SetIMBtnPosition(pos);
            }
            // 提示
            _promptTipsView.SetPosition(_promptEntryOriginalPos);
            videoTipsListView.position = _videoEntryOriginalPos;
        }

        /// <summary>
        /// The prompt tips are removed before the base teardown, and native views are hidden last.
        /// </summary>
        public override void OnRemove()
        {
            _promptTipsView.OnRemove();
            base.OnRemove();
            NativeViewController.Instance.HideAllNativeView();
        }
    }
}
