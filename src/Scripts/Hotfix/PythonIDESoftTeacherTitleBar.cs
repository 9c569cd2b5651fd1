/*
 * Teacher-mode title bar for the Python IDE that loads a question from a local JSON file. It
 * builds a PythonQuestionTemplate from the first entry of data.questions and installs the result
 * as the shared CodeCommonInfo on the view controller. The constructor requires the mediator to
 * implement ICodeIdeMediator and takes the view controller from it.
 */
using System;
using System.IO;
using FairyGUI;
using Dravilix.Morton3D.Player;
using LitJson;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using Dravilix.Morton3D.Player.Config;

namespace Scripts.Hotfix
{
    public class PythonIDESoftTeacherTitleBar : CodeCommonTeacherTitleBar
    {
        public PythonIDESoftTeacherTitleBar(GComponent view, VeryMediator mediator, CodeCommonMission mission) :
            base(view, mediator, mission)
        {
            // Rebinds the mediator and controller fields from the given mediator. A mediator
            // without ICodeIdeMediator throws here, before anything is loaded.
            _codeCommonMediator = mediator as ICodeIdeMediator;
            if (_codeCommonMediator == null)
                throw new NullReferenceException(
                    "mediator转化为ICodeIdeMediator失败,传递的参数mediator需要实现IICodeIdeMediator这个接口");
            _codeCommonViewController = _codeCommonMediator.ViewController;
        }

        /// <summary>
        /// Expects {"data":{"questions":[...]}} and uses only questions[0]. A file without data
        /// logs an error, while a missing or non-array questions value returns without any message.
        /// </summary>
        protected override async void InitCodeCommonInfo(string filePath, bool isRemote = false)
        {
            string jsonString = File.ReadAllText(filePath);
            JsonData jsonData = JsonMapper.ToObject(jsonString);
            if (jsonData.ContainsKey("data"))
            {
                var data = jsonData["data"];
                if (data.ContainsKey("questions"))
                {
                    var questions = data["questions"];
                    if (questions.IsArray)
                    {
                        JsonData question = questions[0];
                        PythonQuestionTemplate template = PythonQuestionTemplate.CreateTemplate(new JsonConfig(question));
                        // isPrepython is carried over from the previous info rather than taken
                        // from the file, and teacher mode is forced on before the controller
                        // receives the new info.
                        var prevIsPrepython = _codeCommonInfo.isPrepython;
                        _codeCommonInfo = template.CodeCommonInfo;
                        _codeCommonInfo.isPrepython = prevIsPrepython;
                        _codeCommonInfo.isTeacherMode = true;
                        _codeCommonViewController.CodeCommonInfo = _codeCommonInfo;
                        RefreshMissionAndQuickInput();

                        RefreshViewController(filePath);
                    }
                }
            }
            else
            {
                Debug.LogError(filePath + "文件不符合规范");
            }
        }
    }
}
