/*
 * Wraps one tip row's text field and its "show" transition; Show sets the text and plays the
 * transition, then calls OnHide when it ends.
 */
using System;
using FairyGUI;

namespace Scripts.Hotfix
{
    class TooltipItem
    {
        public string Text => text.text;

        GTextField text;
        Transition showAnim;

        public Action OnHide;

        public TooltipItem(GComponent com)
        {
            text = com.GetChild("text").asTextField;
            showAnim = com.GetTransition("show");
        }

        public void Show(string text)
        {
            this.text.text = text;
            showAnim.Play(() => { OnHide?.Invoke(); });
        }
    }
}
