/*
 * Keeps a two-page keyboard selector in step with a keyboard type. SetKeyboard moves the
 * controller, and each page change raises onKeyboardTypeChanged, shows a hint and records a switch
 * event. Dispose detaches the change handler.
 */
using System;
using FairyGUI;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Wraps the "keyboard" controller, whose pages are "dravilix" and "system".
    /// </summary>
    public class PopupSelectKeyboard
    {
        private GComponent _rootView;
        private Controller _keyboardCtrl;

        /// <summary>
        /// Raised with the new type on each page change; it may be null.
        /// </summary>
        public Action<eKeyboardType> onKeyboardTypeChanged;

        public PopupSelectKeyboard(GComponent view)
        {
            _rootView = view;
            Init();
        }

        void Init()
        {
            _keyboardCtrl = _rootView.GetController("keyboard");
            _keyboardCtrl.onChanged.Add(OnSelectChange);
        }

        public void SetKeyboard(eKeyboardType keyboardType)
        {
            // DraviLix selects "dravilix" and every other value selects "system".
            _keyboardCtrl.SetSelectedPage(keyboardType == eKeyboardType.DraviLix ? "dravilix" : "system");
        }

        /// <summary>
        /// Call this when done with the view so the controller stops calling OnSelectChange.
        /// </summary>
        public void Dispose()
        {
            _keyboardCtrl.onChanged.Remove(OnSelectChange);
        }

        private void OnSelectChange()
        {
            // Any page other than "dravilix" counts as the system keyboard.
            if (_keyboardCtrl.selectedPage == "dravilix")
            {
                onKeyboardTypeChanged?.Invoke(eKeyboardType.DraviLix);
                VeryFacade.Instance.ShowHint("键盘已成功切换为【核桃键盘】");
                CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_keyboard_switching", "context_state", "open");//添加python相关的神策埋点
            }
            else
            {
                onKeyboardTypeChanged?.Invoke(eKeyboardType.System);
                VeryFacade.Instance.ShowHint("键盘已成功切换为【系统键盘】");
                CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_keyboard_switching", "context_state", "close");//添加python相关的神策埋点
            }
        }
    }
}
