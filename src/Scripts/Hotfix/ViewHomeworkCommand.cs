/*
 * Opens a saved homework for editing. It navigates to the editor view and shows a loading window,
 * fetches the question and prepares the IM connection. It then stores the learning context on
 * AppProxy and enters the question in LearningProxy with callbacks that leave the question and
 * navigate back. Next it passes the homework's saved URL to the field that matches the template
 * type and shows the question UI. For code templates it waits for loading, then compares
 * configuration MD5s and exits on a mismatch. Any exception resets learning data, shows the error
 * and navigates back.
 */
using Dravilix.Morton3D.Player;
using LitJson;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using System;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class ViewHomeworkCommand : VeryCommand
    {
        const string TAG = "[ViewHomeworkCommand]";

        public override void Execute(INotification notification)
        {
            // ExecuteAsync is async void, so Execute returns at once and failures surface only
            // through the catch block inside ExecuteAsync.
            ExecuteAsync(notification); // fire and forget
        }

        private async void ExecuteAsync(INotification notification)
        {
            CourseProxy courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            LessonProxy lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
            AppProxy appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            // If the body is not a MyWorkEditContext, editContext is null and the first access
            // inside the try throws, which takes the catch path and navigates back.
            MyWorkEditContext editContext = notification.Body as MyWorkEditContext;

            // Navigation happens before the try, so NavigateBack in every exit path leaves the
            // editor view opened here.
            Facade.NavigateView("EditHomework.Morton");
            Facade.ShowWindowAsync("PopupLoading.Common");

            try
            {
                await AudioModule.LoadSound("audio/sb3Pass.mp3"); //预加载(解决通关时第一次播放时有卡顿)

                UnitItemMoton unitInfo = editContext.unitInfo;
                MyWorkShowData homeworkInfo = editContext.homeworkInfo;
                Debug.Log($"{TAG}ExecuteAsync work data, unitId={unitInfo.unitId},homeworkId={homeworkInfo.id}" +
                    $",subjectId={unitInfo.subjectId},questionId={homeworkInfo.questionId},url={homeworkInfo.url}");

                appProxy.editHomeworkContext = editContext;
                Question question = await appProxy.GetHomeworkQuestion(homeworkInfo.questionId);
                // A missing question or template is turned into an exception so it follows the
                // same reset-and-back path as other failures.
                if (question == null || question.template == null)
                {
                    throw new Exception("拉取试题数据失败");
                }

                // The broadcast-room callback is set only when classId is positive and the course
                // is formal; the room is joined each time the connection reports Connected.
                if (homeworkInfo.classId > 0 && SubjectsDefine.IsFormalCourse(homeworkInfo.subjectId, homeworkInfo.courseCategoryId)) //正式课，课中
                {
                    IMHelper.Instance.ConnectCallback = async (connectStatus) =>
                    {
                        if (connectStatus == ConnectionStatus.Connected)
                        {
                            await IMHelper.Instance.JoinBroadcastRoom(homeworkInfo.classId, homeworkInfo.unitId);
                        }
                    };
                }
                IMHelper.Instance.MessagesData.Clear();
                IMHelper.Instance.Init(appProxy);
                // Ready depends only on the course being formal, not on classId, unlike the
                // callback above.
                if (SubjectsDefine.IsFormalCourse(homeworkInfo.subjectId, homeworkInfo.courseCategoryId))
                {
                    IMHelper.Instance.Ready = true;
                }

                UnitItemMoton unitItem = unitInfo;
                appProxy.SetLearningSubjectId(unitItem.subjectId);
                appProxy.SetLearningUnitId(unitItem.unitId);
                appProxy.SetLearningUnit(unitItem);
                appProxy.SetLearningUnitDetailItem(new UnitItemDetailInfo());

                courseProxy.LearningProxy.EnterHomework(homeworkInfo.nodeId, homeworkInfo.sceneId, homeworkInfo.calculusKey);
                courseProxy.LearningProxy.ChapterId = homeworkInfo.chapterId;

                AppProxy.CompressTextureSpecialProcess(null);
                await new WaitForEndOfFrame().AsTask();

                // The abort and finish callbacks differ only in their log text; both leave the
                // question and navigate back.
                courseProxy.LearningProxy.OnEnterQuestion(question,
                    () => { UnityEngine.Debug.Log($"{TAG}Abort question"); courseProxy.LearningProxy.OnLeaveQuestion(); Facade.NavigateBack(); },
                    () => { UnityEngine.Debug.Log($"{TAG}Finish question"); courseProxy.LearningProxy.OnLeaveQuestion(); Facade.NavigateBack(); });

                // The online class is exited before being entered again, so any current class
                // state is left first.
                IMHelper.Instance.OnlineClassInstance.ExitClass();
                IMHelper.Instance.OnlineClassInstance.EnterClass();

                GamePlayTemplate template = question.template;
                template.editHomework = true;

                if (template is CustomQuestionTemplate custom)
                {
                    custom.IsHomework = true;
                    if (custom is HardwareScratchMortonQuestionTemplate hardware)
                    {
                        //【2.7.14 部分作业sb3工程保存格式规整适配】，之前以url字段格式的不一致作为区分，但是和过去格式兼容目前
                        string hardwareUrl = homeworkInfo.url;
                        // Example: url https:{"data":"[\"a.sb3\",\"b.sb3\"]"} loses its
                        // six-character prefix, "data" holds a JSON array encoded as a string, and
                        // the first element a.sb3 becomes _sb3Url; without a "data" key the method
                        // throws into the catch path.
                        if (hardwareUrl.StartsWith("https:{"))
                        {
                            hardwareUrl = hardwareUrl.Remove(0, "https:".Length);
                            JsonData data = JsonMapper.ToObject(hardwareUrl);
                            if (data.ContainsKey("data")) //这种情况对应git 2.2.7之后数据格式的工程，sb3的下载链接为数组，一般一个作业对应一个工程，所以取第0个
                            {
                                data = JsonMapper.ToObject((string)data["data"]);
                                hardware._sb3Url = (string)data[0];
                            }
                            else
                            {
                                throw new Exception($"硬件作业数据格式错误");
                            }
                        }
                        else
                        {
                            hardware._sb3Url = hardwareUrl;
                        }
                    }
                    else if (custom is RabbitRobotPythonTemplate rabot)
                    {
                        // The Python, C++ and 2D Scratch templates take the URL unchanged; a
                        // custom template matching none of these only gets IsHomework and
                        // ShowQuestionUI.
                        rabot.DraftUrl = homeworkInfo.url;
                    }
                    else if (custom is CppHardwareQuestionTemplate cppHard)
                    {
                        cppHard.DraftUrl = homeworkInfo.url;
                    }
                    else if (custom is Scratch2DMortonQuestionTemplate scratch2d)
                    {
                        scratch2d._sb3Url = homeworkInfo.url;
                    }
                    custom.ShowQuestionUI();
                }
                else if (template is CodeQuestionTemplate code)
                {
                    code.CodeCommonInfo.projectUrl = homeworkInfo.url;
                    code.CodeCommonInfo.isHomework = true;
                    // Both the current and the original extension JSON start from the same
                    // homework value.
                    code.CodeCommonInfo.projectExtendJson = homeworkInfo.projectExtensionJson; //后台本次作业工程属性信息
                    code.CodeCommonInfo.originProjectExtendJson = homeworkInfo.projectExtensionJson; //后台存储作业工程初始属性信息
                    code.IsHomework = true;
                    code.ShowQuestionUI();

                    // Wait until question load finish
                    while (!code.LoadFinish)
                    {
                        // Polls LoadFinish once per end of frame and has no timeout; the MD5
                        // comparison runs only after it becomes true.
                        await new WaitForEndOfFrame().AsTask();
                    }

                    //【2.7.15 内容更新后让学生重新从头提交作业】，需要判断本地md5是否一致决定是否退出让其重新提交
                    Debug.Log($"{TAG}question config md5={code.CodeCommonInfo.projectExtendJsonMD5}, homework md5={homeworkInfo.projectExtensionJsonMD5}");
                    // Null and empty are both normalised to "", so a null config MD5 against an
                    // empty saved one counts as equal, while "abc" against null triggers the
                    // prompt.
                    string configMD5 = string.IsNullOrEmpty(code.CodeCommonInfo.projectExtendJsonMD5) ? "" : code.CodeCommonInfo.projectExtendJsonMD5; //试题配置的MD5
                    string savedMD5 = string.IsNullOrEmpty(homeworkInfo.projectExtensionJsonMD5) ? "" : homeworkInfo.projectExtensionJsonMD5; //草稿保存的MD5
                    if (configMD5 != savedMD5) //两个MD5不一致，提示重新开始作业
                    {
                        await UIUtil.MsgBox("MsgBoxStyle4.Common", "提示", "课程内容已更新，请从学习列表进入课中重新提交作业", "退出", "", MsgBoxType.Normal);
                        // After the box closes, whichever button was used, learning data is reset
                        // and the editor is left.
                        courseProxy.LearningProxy?.ResetData();
                        Facade.NavigateBack();
                    }
                }
            }
            catch (Exception e)
            {
                // Catches every failure after navigation, from the sound preload through template
                // setup, and waits for the error box to close before navigating back.
                Debug.Log($"{TAG}failed with error={e}, quit");
                courseProxy.LearningProxy?.ResetData();
                await UIModule.MsgBox("编辑代码异常", $"{e}");
                Facade.NavigateBack();
            }
        }
    }
}
