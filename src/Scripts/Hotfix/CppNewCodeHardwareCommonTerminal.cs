/*
 * Adapts the C++ terminal to hardware lessons: the constructor registers itself on a hardware view
 * controller, and for non-homework hardware exercises registration switches the title bar to mode
 * 0 and points the commit button at a callback given through SetClickComplete.
 */
using System;
using FairyGUI;
using FairyGUI.Utils;
using LitJson;
using SensorsAnalytics;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class CppNewCodeHardwareCommonTerminal : CppNewCodeCommonTerminal
    {
        private Action onClickComplete;

        public CppNewCodeHardwareCommonTerminal(ICodeIdeViewController ideViewController, GComponent viewCom) : base(
            ideViewController, viewCom)
        {
            _rootView = ((Window) viewCom).contentPane;

            // Any other controller type casts to null, so nothing is registered.
            cppNewCodeViewController = ideViewController as CppNewHardwareViewController;
            
            if (cppNewCodeViewController != null)
                cppNewCodeViewController.CppNewCodeCommonTerminal = this;
        }

        public void SetClickComplete(Action c)
        {
            onClickComplete = c;
        }

        public void SetCodeTitleBarMode(int i)
        {
            codeTitleBarModeController.selectedIndex = i;
        }

        public void ResetMinTaskWidth()
        {
            taskMinWdith = (PopupCppNewCodeIDEMediator.FairyGuiScreenWidth/2) / 2;
        }

        public override void OnCreate()
        {
            // A quarter of the screen width, at least 400: a width of 1334 gives about 333, so 400
            // is used; ResetMinTaskWidth uses the same quarter without that floor.
            taskMinWdith = Mathf.Max((PopupCppNewCodeIDEMediator.FairyGuiScreenWidth/2 ) / 2 , 400);
            base.OnCreate();
        }
        
        protected override void OnRegister_OJ()
        {
            base.OnRegister_OJ();
            if (!_codeComminInfo.isHomework && _codeComminInfo.hardwareMode != GameDef.HardwareMode.None)
            {
                SetCodeTitleBarMode(0);
            }
            
            if (!_codeComminInfo.isHomework && _codeComminInfo.hardwareMode != GameDef.HardwareMode.None)
            {
                // Set replaces the click handler from the base setup; with no callback set, the
                // click does nothing.
                commitBtn.onClick.Set(async x =>
                {
                    onClickComplete?.Invoke();
                });
            }
        }
    }
}
