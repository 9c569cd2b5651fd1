/*
 * C++ terminal that shows program output and echoes the user's input. All output is appended to
 * one text entry, _runOutputInfo[0], and after each print the list is refreshed and scrolled to
 * the bottom. WaitInput trims a trailing newline so the prompt stays on its own line. AfterInput
 * sends the typed text to the page and echoes it back on its own line.
 */
using System;
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class CppCodeCommonTerminal : CodeCommonTerminal
    {
        public CppCodeCommonTerminal(ICodeIdeViewController ideViewController, GComponent viewCom) : base(ideViewController, viewCom)
        {

        }
        
        public override void OnCreate()
        {
            base.OnCreate();
            GObject txtTitle = _outputView.GetChild("title");
            txtTitle.text = "终端区";
        }
      

        protected override void PrintToTerminal(string str, bool error = false)
        {
            // Empty or null text leaves the terminal unchanged.
            if (string.IsNullOrEmpty(str))
                return;
            OutputInfo outputInfo = _runOutputInfo[0];

            //特殊字符替换为HTML支持的
            str = str.ReplaceRichTageToHTml();

            // Error text is wrapped in a red color tag. When earlier output exists, the newline
            // goes inside the tag so the error starts on a new line.
            if (error)
            {
                var lastOutPut = _runOutputInfo[0].txt;
                if (string.IsNullOrEmpty(lastOutPut))
                { 
                    str = "[color=#FF5C5C]" + str + "[/color]";
                }
                else
                {
                    str = "[color=#FF5C5C]\n" + str + "[/color]";
                }
                
            }


            if (string.IsNullOrEmpty(outputInfo.txt))
            {
                outputInfo.txt = str;
            }
            else
            {
                // Example: with "a" already shown and "b" printed, waiting for input gives
                // "a\nb\n"; otherwise it gives "ab".
                if (_codeCommonViewController.isWaitingInput)
                {
                    //等待输入时ideServer会通过关键字触发提示输入信息，所以不再补换行符
                    outputInfo.txt = outputInfo.txt + "\n" + str + "\n";
                }
                else
                {
                    outputInfo.txt = outputInfo.txt + str;//C++不上报输入关键字
                }
            }
            RefreshTerminal();

            //最新的放至下面
            _terminalOutputList.scrollPane.ScrollBottom();

        }


        protected override void AfterInput()
        {
            // Nothing is sent for empty input, and the field stays editable.
            if (string.IsNullOrEmpty(_textInputCom.text))
                return;

            _textInputCom.editable = false;
            _codeCommonViewController.UserStdIn = _textInputCom.text;
            // The flag is cleared before the echo below, so PrintToTerminal appends the echo
            // without adding extra newlines.
            _codeCommonViewController.isWaitingInput = false;
            _codeCommonViewController.CallJsCode("SetInputV1", _textInputCom.text, true);
            var lastOutPut = _runOutputInfo[0].txt;
            string str = string.Empty;
            // Example: prompt "n=" followed by input 5 gives "n=\n5\n"; with no earlier output the
            // echo is just "5\n".
            if (string.IsNullOrEmpty(lastOutPut))
            {
                str = _textInputCom.text + "\n";
                PrintToTerminal(str);
            }
            else
            {
                //C++结尾无需输入换行 单凭借输入的内容 将原有提示输入!!!在IDE上未替换 那这行移动会上移一行 所以在后面拼接了两个换行符
                //这么处理导致 输入信息后 终端输出区的 下面会有一行空行
                str = "\n" + _textInputCom.text + "\n";
                PrintToTerminal(str);
            }
            IL2Log.LogOnline("AfterInput->" + str, nameof(CppCodeCommonTerminal));
        }


        protected override void WaitInput()
        {
            base.WaitInput();
            //移除最后换行符
            if (_terminalOutputList.numChildren > 0)
            {
                // Only the first list child is read, matching the single output entry, and its
                // text and _runOutputInfo[0] are kept in step.
                GRichTextField content = _terminalOutputList.GetChildAt(0).asCom.GetChild("text").asRichTextField;

                if (content.text.EndsWith("\n"))
                {
                    // Drops exactly one trailing newline, so "Enter n:\n" becomes "Enter n:".
                    content.text = content.text.Substring(0, content.text.Length - 1);
                    _runOutputInfo[0].txt = content.text;
                }
            }
            IL2Log.LogOnline("WaitInput->", nameof(CppCodeCommonTerminal));
        }
    }
}
