using System;
using System.IO;
using System.Text;
using DG.Tweening;
using FairyGUI;
using VeryFS.Utilities.Async;
using Google.Protobuf;
using Google.Protobuf.Collections;
using LitJson;
using Newtonsoft.Json;
using VeryFS.Framework.App;
using Scripts.Application;
using UnityEngine;
using ZenFulcrum.EmbeddedBrowser;
using System.IO.Compression;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    public partial class CppHardwareViewController: ScratchMortonViewController
    {
        /// <summary>
        /// On Windows players and the editor, 200 ms after resume this presses and releases Left
        /// Alt in the native browser. It does nothing when _ideBrowser is not a PCEmbeddedBrowser.
        /// </summary>
        async void OnApplicationResume()
        {
            if (UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer ||
                UnityEngine.Application.platform == RuntimePlatform.WindowsEditor)
            {
                Debug.Log("python ide OnApplicationResume");
                // The delay lets the resume finish before the synthetic key is sent.
                await FSTask.Delay(200);
                ZenFulcrum.EmbeddedBrowser.Browser browser = (_ideBrowser as PCEmbeddedBrowser)?.NativeBrowser;
                if (browser != null)
                {
                    browser.PressKey(KeyCode.LeftAlt, KeyAction.Press);
                    browser.PressKey(KeyCode.LeftAlt, KeyAction.Release);
                }
            }
        }

        async FSTask SetEditorFontSize(FontSize fntSize)
        {
            // Maps the font setting to pixels: Big is 40, Small is 24, and Mid or any other value
            // is 28.
            var size = 28;
            if (fntSize == FontSize.Big)
                size = 40;
            else if (fntSize == FontSize.Mid)
                size = 28;
            else if (fntSize == FontSize.Small)
                size = 24;
           
            // The script call is repeated every 100 ms until its callback reports back. This
            // covers the case where the page has not loaded SetEditorFontSize yet. The loop ends
            // only when a callback clears the flag, so a sent call may run more than once.
            var failed = true;
            while (failed)
            {
                _ideBrowser?.EvaluateJavaScript($"SetEditorFontSize({size})", (ret) =>
                {
                    failed = false;
                    LOGD("EvaluateJavaScript(SetEditorFontSize) =>" + ret);
                });
                await FSTask.Delay(100);
            }

        }
        
        /// <summary>
        /// 界面上的是什么就保存成什么, 如果文件已经被删除则创建文件
        /// </summary>
        public async FSTask<string> SaveCodeToFileIfNeed()
        {
            // Returns null when the editor is hidden, so callers can tell "no editor" from empty
            // content.
            if (_ideWebviewCom.visible == false)
            {
                return null;
            }
            var content = await GetEditorString();
            // The file is written only when the editor text differs from what was last loaded or
            // saved.
            if (content != _openingFileContent)
            {
                var removedContent = RemoveChineseChars(content);
                // The editor is given the stripped text too, so the screen, the file and
                // _openingFileContent stay the same.
                if (removedContent != content)
                {
                    await SetEditorString(removedContent);
                    content = removedContent;
                }

                File.WriteAllText(_openingFile, content);
                _openingFileContent = content;
            }

            return content;
        }

        async FSTask OnQuestionFinishedAsync(ScratchViewController.FinishType finishType)
        {
            // A question is finished only once; later calls for the same question do nothing.
            if (_hasFinishedQuestion)
            {
                return;
            }

            // Only a pass or a submit counts toward SuccessTimes.
            if (finishType == FinishType.FinishType_Pass ||
                finishType == FinishType.FinishType_Submit)
            {
                if (_questionTemplate != null)
                {
                    _questionTemplate.SuccessTimes++;
                }
            }
            _hasFinishedQuestion = true;
            
            var type = "pass";
            switch (finishType)
            {
                case FinishType.FinishType_Exit:
                    type = "exit";
                    break;
                case FinishType.FinishType_Switch:
                    type = "switch";
                    break;
                case FinishType.FinishType_Pass:
                    type = "pass";
                    // In homework a pass is reported as "submit".
                    if (_isHomework)
                        type = "submit";

                    break;
                case FinishType.FinishType_Skip:
                    type = "jump";
                    break;
                case FinishType.FinishType_ErrPass:
                    type = "err_pass";
                    break;
                case FinishType.FinishType_Submit:
                    type = "submit";
                    break;
            }

            // Falls back to the saved draft URL when no upload URL was set during this question.
            // It is cleared after reporting so the next question does not reuse it.
            if (string.IsNullOrEmpty(OssHelper.LastOssURL))
                OssHelper.LastOssURL = _courseStartInfo.draftUrl;
            _courseProxy.LearningProxy.TrackMortonCodeStateEvent(type,
                _isHomework, _isRight > 0, "", OssHelper.LastOssURL, "coding_morton_cpp_state");
            OssHelper.LastOssURL = "";
            
            Facade.SendNotification("CLOSE_JUMP_WINDOW");
            Facade.SendNotification("CLOSE_IM_VIEW");
            // The flag is true only for exit and switch, the finishes where the pupil leaves the
            // question.
            _courseProxy.FinishQuestion(finishType == FinishType.FinishType_Exit ||   finishType == FinishType.FinishType_Switch );

        }
    }
}
