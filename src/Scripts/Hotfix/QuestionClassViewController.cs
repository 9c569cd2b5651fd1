using System;
using System.Collections.Generic;
using FairyGUI;
using Google.Protobuf;
using Dravilix.Morton3D.Player;
using ScratchIDE.Proxy;
using Scripts.Application;
#if UNITY_IPHONE
using ScratchIDE.Proxy;
#endif
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Scripts.Hotfix
{
    public class QuestionClassViewController : ClassViewController
    {
        protected ClassInfo _classInfo;
        
        protected override bool isQuestion { get; } = true;

        public QuestionClassViewController(GComponent view, VeryMediator mediator) : base(view, mediator)
        {
        }
        public override void InitPromptTips()
        {
            _appProxy.PromptDatas = null;
            if ((_learningUnit != null || _courseProxy.IsDebug) && _courseProxy.CurQuestion != null)
            {
                _questionId = _courseProxy.CurQuestion.id;
                _appProxy.PromptDatas = new PromptData(_appProxy.UserId, _learningUnit?.classId ?? 0, _learningUnit?.templateId ?? 0, _learningUnit?.unitId ?? 0, _questionId);
                _appProxy.PromptDatas.Init();
                if (_learningUnit != null)
                {
                    _appProxy.GetProjectPromptConfig(_appProxy.UserId, _learningUnit.classId, _learningUnit.unitId, _questionId);
                }
                else
                {
                    HandleCrmPrompt(new List<Prompt>());
                }
            }
        }
        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            TimeUtil.AddUpdate(1000, Update1Second);
        }
        protected override void InitPresetVoice()
        {
            //   占位
        }

        protected override async FSTask InitIMEntry()
        {
            SetIMBtnVisible(false, "InitIMEntry1");
            if (_btnIm != null && _learningUnit != null && !_courseProxy.IsDebug)
            {
                _showIM = !AppModule.IsAudit && _learningUnit.unitType != UnitTypeDefine.ExamPaper
                    && SubjectsDefine.IsFormalCourse(_learningUnit.subjectId, _learningUnit.categoryId);
                if (_courseProxy != null)
                {
                    _showIM = _courseProxy.BuildSceneIMShow(_showIM);
                }
                Debug.LogFormat("btnIm show : {0}, {1}", _showIM, AppModule.IsInLiveCourse);
                var showBtnIm = _showIM && !AppModule.IsInLiveCourse;
                SetIMBtnVisible(showBtnIm, "InitIMEntry2");
                _appProxy.GetHistoryIMMessage(1, 15, "", 0, 0);
                _btnIm.onClick.Set(OnClickBtnIM);
                if (_learningUnit.IsLowAge())
                {
                    _imEntryWidget = new IMEntryWidget_LowAge(_appProxy, _btnIm);
                }
                else
                {
                    _imEntryWidget = new IMEntryWidget_Question(_appProxy, _btnIm);
                }
                OnIMEntryCreated(_imEntryWidget);
                _imEntryWidget.IsSpeakerOn = false;
                _imEntryWidget.isNormalQuestion = isQuestion;
                var dragRect = ViewComponent.GetChild("dragRect");
                _imEntryWidget.SetDragBound(dragRect.x, dragRect.y, dragRect.width, dragRect.height);

                var classInfo = await _appProxy.GetClassInfo(_learningUnit.classId);
                if (classInfo != null)
                {
                    await _appProxy.RefreshIMIdentity(_appProxy.UserId, (classInfo).teacherId, _learningUnit.subjectId, _appProxy.IsInLiveReplay ? "start" : "stop");
                    _imEntryWidget.SetTeacherAvatar(classInfo.teacherAvatarUrl);
                    _imEntryWidget.SetTeacherName(classInfo.teacherNickName);
                }
                _classInfo = classInfo;
                IMHelper.Instance.ClassId = _learningUnit.classId;
                await _appProxy.GetOnlineStatus(_learningUnit.classId);
                await _appProxy.GetUnreadMsgCount(null, null);
            }
        }
        
        public static string[] ListNotificationInterests()
        {
            var list = new List<string>();
            list.AddRange(notificationInterests);
            list.AddRange(IMEntryWidget.notificationInterests);
            return list.ToArray();
        }
        

        protected override void Reset()
        {
        }

        public override void OnRemove()
        {
            base.OnRemove();
            _imEntryWidget?.Dispose();
            TimeUtil.RemoveUpdate(1000, Update1Second);

            var promptDatas = _appProxy.PromptDatas;
            if (promptDatas != null)
            {
                promptDatas.onPromptTriggered -= OnPromptTriggered;
            }
        }

        protected override void HandleCrmPrompt(List<Prompt> crmPrompt)
        {
            base.HandleCrmPrompt(crmPrompt);
            PromptData promptDatas = _appProxy.PromptDatas;
            if (promptDatas != null)
            {
                promptDatas.onPromptTriggered += OnPromptTriggered;
                if (Mediator is PopupMortonQuestionMediator questionMediator)
                {
                    promptDatas.StayTimeFunc = () => Time.realtimeSinceStartup - questionMediator.EnterTime;
                    promptDatas.ClickStartTimesFunc = () => questionMediator.SuccessTimes + questionMediator.WrongTimes;
                }
            }
        }
        private void Update1Second()
        {
            _appProxy.PromptDatas?.CheckPrompt();
        }

        private void OnPromptTriggered(Prompt prompt)
        {
            AudioModule.PlaySound(OnlineClassConst.NewMsgNotificationSound);
        }
    }
}
