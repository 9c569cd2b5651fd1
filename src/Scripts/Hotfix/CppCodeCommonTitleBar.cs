/*
 * C++ title bar whose mediator must implement ICodeIdeMediator; the constructor throws
 * NullReferenceException otherwise and takes the view controller from that mediator.
 */
using System;
using FairyGUI;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class CppCodeCommonTitleBar : CodeCommonTitleBar
    {
        public CppCodeCommonTitleBar(GComponent view, VeryMediator mediator) : base(view, mediator)
        {
            _codeCommonMediator = mediator as ICodeIdeMediator;
            if (_codeCommonMediator == null)
                throw (new NullReferenceException("mediator转化为ICodeIdeMediator失败,传递的参数mediator需要实现IICodeIdeMediator这个接口"));
            _codeCommonViewController = _codeCommonMediator.ViewController;
        }
    }
}
