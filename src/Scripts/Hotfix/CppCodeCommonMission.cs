/*
 * C++ mission panel that sets itself up from the CodeCommonInfo passed to OnRegister. Teacher mode
 * does nothing here. Otherwise it selects the hardware page, hides the music button and reads the
 * saved theme. It then loads either the old target view or the new picture-and-text content,
 * together with its OJ audio or its mission data.
 */
using FairyGUI;
using VeryFS.Framework.App;
using UnityEngine;
using Newtonsoft.Json;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class CppCodeCommonMission : CodeCommonMission
    {
        public CppCodeCommonMission(ICodeIdeViewController ideViewCon, GComponent viewCom) : base(ideViewCon, viewCom)
        {
        }

        public override void OnRegister(object[] args)
        {
            // args[0] must be a CodeCommonInfo, or the cast throws.
            this._codeComminInfo = (CodeCommonInfo)args[0];
            createWebBroswrState = CreateWebBroswrState.None;
            if (_codeComminInfo.isTeacherMode)
            {
                //当单节课模式脚手架处理
            }
            else
            {
                this._missionView.GetController("hardware").SetSelectedIndex(_codeComminInfo.hardwareMode > 0 ? 1 : 0);
                this._btnMusic.visible = false;
                // The dark theme is used only when the saved PythonTheme value is 1; a missing key
                // reads as 0.
                bool ifDarkTheme = PlayerPrefs.GetInt("PythonTheme", 0) == 1;
                missionContentWebDefaultHeight = missionContentWebImg.height;
                hasInputView = false;

                if (isOldTaskTarget)
                {
                    //旧版本的自定义目标数
                    SwitchTheme(ifDarkTheme);
                }
                else
                {
                    //新版图文
                    InitImgTxt();
                    if (_codeComminInfo.IsNewOJJudge)
                    {
                        GetNewOjAudioData();
                    }
                    else
                    {
                        GetMissionData(ifDarkTheme); //获取任务预设数据
                    }
                }
                _audioPlayer = IMHelper.Instance.OnlineClassInstance.AudioPlayer;

                if (_codeComminInfo.isFreeCreation)
                {
                    // In free creation the panel moves to a negative x equal to its own width.
                    _missionView.x = -_missionView.width;
                }
            }
        }
    }
}
