/*
 * Drives a quick-input panel built around a given FairyGUI component and its custom keyboard
 * child, "diyKeyboard". The constructor stores the view, loads the pinyin dictionary and then runs
 * InitOnCreate, which hides the panel and sets up the keyboard keys. InitOnRegister resets the
 * keyboard to English lower case with the more view closed, picks the symbol order from the
 * learning subject and applies a light or dark theme. The overrides that close the more view, open
 * it or show only symbols run the base behaviour first and then hide groupBtns.
 */
using System.Collections.Generic;
using System.Net.Http;
using FairyGUI;
using Newtonsoft.Json;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Utilities.Async;
using FairyGUI.Utils;
using UnityEngine;
using SensorsAnalyticsSDK;
using VeryFS.Framework.App;
using Spine.Unity;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class CommonQuickInput : CppCodeCommonQuickInput
    {
        public CommonQuickInput(GComponent view)
        {
            // quickInputView must be set before InitOnCreate, because InitOnCreate reads its
            // diyKeyboard child.
            quickInputView = view;
            PinyinDictionary.InitData();
            InitOnCreate();
        }

        protected override void InitOnCreate()
        {
            diyKeyboard = quickInputView.GetChild("diyKeyboard").asCom;
            quickInputView.visible = false;
            InitDiyKeyOnCreate();
        }

        protected override void CloseDiyMoreView()
        {
            base.CloseDiyMoreView();
            groupBtns.visible = false;
        }
        protected override void OnClickBtnMore()
        {
            base.OnClickBtnMore();
            groupBtns.visible = false;
        }

        protected override void OnlyShowSymbols()
        {
            base.OnlyShowSymbols();
            groupBtns.visible = false;
        }

        public override void OpenDiyKeyBoardView()
        {
            // Switches to the custom keyboard page and refreshes the keyboard button, then closes
            // the more view, which here also hides groupBtns.
            quickInputView.GetController("showDiy").SetSelectedPage("true");
            UpdateQuickInputKeyboardBtn();
            CloseDiyMoreView();
        }

        public override void InitOnRegister(List<CodeCommonTemplate> codeTemplates, bool isDark = false, bool lockEng = false, bool useQuickDefault = false)
        {
            // This override does not call the base InitOnRegister, so every reset the panel needs
            // happens in this method.
            KeyboardInputAreaType = InputAreaType.FGUI_INPUT;

            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            var curSubject = appProxy.GetLearningSubjectId();
            // A subject id of 21 selects the cppSymbolChars order, and any other id selects
            // pythonSymbolChars.
            if (curSubject == 21)
            {
                ReplaceSymbolOrder(cppSymbolChars);
            }
            else
            {
                ReplaceSymbolOrder(pythonSymbolChars);
            }

            LockEnglishMode(lockEng);
            diyKeyboard.GetController("showMore").SetSelectedIndex(0);
            (btnMore as GComponent).GetController("more").SetSelectedIndex(0);
            groupBtns.visible = true;

            isEn = true;
            diyKeyboard.GetController("diyLanguage").SetSelectedIndex(0);
            // isEn was just set to true, so the lang controller is set to index 0 here.
            diyKeyboard.GetChild("btnLang").asCom.GetController("lang").SetSelectedIndex(isEn ? 0 : 1);
            
            isLower = true;
            needBackCn = false;

            MVCHelper.GlobalButtonSfxFilter += SfxFilter;
            SetTheme(isDark ? "dark" : "light");
        }
    }
   
}
