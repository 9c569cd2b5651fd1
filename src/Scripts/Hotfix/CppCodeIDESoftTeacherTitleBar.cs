/*
 * Loads a C++ question from a local JSON file and turns it into the teacher-mode header's shared
 * question info. The constructor requires the mediator to implement ICodeIdeMediator and keeps its
 * view controller. InitCodeCommonInfo then builds a template from the first question, hands its
 * info to that controller and triggers the base class refreshes.
 */
using FairyGUI;
using Dravilix.Morton3D.Player.Config;
using Dravilix.Morton3D.Player.CPP;
using System.IO;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// C++编辑器 教师模式 头部
    /// </summary>
    public class CppCodeIDESoftTeacherTitleBar : CodeCommonTeacherTitleBar
    {
        public CppCodeIDESoftTeacherTitleBar(GComponent view, VeryMediator mediator, CodeCommonMission mission) : base(view, mediator, mission)
        {
            // The cast result is stored before the check, so a mediator without the interface
            // stops construction with an exception instead of leaving a null field.
            _codeCommonMediator = mediator as ICodeIdeMediator;
            if (_codeCommonMediator == null)
                throw new System.NullReferenceException("mediator转化为ICodeIdeMediator失败,传递的参数mediator需要实现IICodeIdeMediator这个接口");
            _codeCommonViewController = _codeCommonMediator.ViewController;
        }

        protected override async void InitCodeCommonInfo(string filePath, bool isRemote = false)
        {
            string jsonString = File.ReadAllText(filePath);//本地json
            LitJson.JsonData jsonData = LitJson.JsonMapper.ToObject(jsonString);
            if (jsonData.ContainsKey("data"))
            {
                LitJson.JsonData data = jsonData["data"];
                if (data.ContainsKey("questions"))
                {
                    LitJson.JsonData questions = data["questions"];
                    if (questions.IsArray)
                    {
                        // Only the first entry of data.questions is used; a missing or non-array
                        // "questions" value returns without logging, while a missing "data" key
                        // reaches the error log below.
                        LitJson.JsonData question = questions[0];

                        CPPQuestionTemplate template = CPPQuestionTemplate.CreateTemplate(new JsonConfig(question));

                        _codeCommonInfo = template.CodeCommonInfo;
                        _codeCommonViewController.CodeCommonInfo = _codeCommonInfo;
                        _codeCommonInfo.isTeacherMode = true;
                        RefreshMissionAndQuickInput();
                        RefreshViewController(filePath);
                    }
                }
            }
            else
            {
                Debug.LogError(filePath + "-文件不符合规范");
            }
        }
    }
}
