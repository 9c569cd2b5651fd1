/*
 * Python IDE terminal that hands typed input to the running program and adjusts newlines so the
 * echoed input lines up with the output. AfterInput stores the text on the view controller, clears
 * its waiting flag and forwards the text through the SetInputV1 script call. WaitInput trims the
 * newline added by the base from the row at index 0, and _runOutputInfo[0] is kept in step with
 * that row.
 */
using System;
using FairyGUI;
using Scripts.Hotfix;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class PythonIDESoftTerminal : CodeCommonTerminal
    {
        public PythonIDESoftTerminal(ICodeIdeViewController ideViewController, GComponent viewCom) : base(ideViewController, viewCom)
        {
        }

        protected override void AfterInput()
        {
            // Empty input is ignored and leaves the field editable, so the program keeps waiting.
            if(string.IsNullOrEmpty(_textInputCom.text))
                return;
            _textInputCom.editable = false;
            _codeCommonViewController.UserStdIn = _textInputCom.text;
            _codeCommonViewController.isWaitingInput = false;
            _codeCommonViewController.CallJsCode("SetInputV1", _textInputCom.text);
            // The echo adds a leading newline only when the row at index 0 already holds text:
            // input abc prints "abc\n" when that row is empty and "\nabc\n" otherwise.
            var lastText = _runOutputInfo[0].txt;
            if( string.IsNullOrEmpty(lastText) ){
                PrintToTerminal(_textInputCom.text + '\n');
            }else{
                PrintToTerminal('\n' + _textInputCom.text + '\n');
            }
        }

        protected override void WaitInput()
        {
            base.WaitInput();
            // base WaitInput专门输入一个换行,导致并发时很丑陋,这里酌情去掉末尾的换行
            if( _terminalOutputList.numChildren > 0 )
            {
                var 文本行Com = _terminalOutputList.GetChildAt(0).asCom;
                var 文本Com = 文本行Com.GetChild("text").asRichTextField;
                if( 文本Com.text.EndsWith("\n") )
                {
                    文本Com.text = 文本Com.text.Substring(0, 文本Com.text.Length-1);
                    _runOutputInfo[0].txt = 文本Com.text;
                }
            }
        }
    }
}
