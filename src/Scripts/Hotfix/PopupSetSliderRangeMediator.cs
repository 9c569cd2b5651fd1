/*
 * Edits a minimum and maximum in two text inputs. OnRegister expects args [0] and [1] as boxed
 * doubles, [2] as a bool for integer display and [3] as an Action<string, string> callback. Both
 * values are rounded to two decimals away from zero and shown either plainly or with two fixed
 * decimals. The close, cancel and OK buttons set the window result, and on removal the callback
 * receives the raw input texts only when the result is OK.
 */
using System;
using FairyGUI;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    [View("PopupSetSliderRange.Morton")]
    public class PopupSetSliderRangeMediator : VeryMediator
    {
        public override string MediatorName => "PopupSetSliderRangeMediator";

        /// <summary>
        /// An empty list, so the mediator registers for no notifications.
        /// </summary>
        private readonly string[] sNotificationInterests =
        {
        };

        private GTextField _inputMin;
        private GTextField _inputMax;

        /// <summary>
        /// Re-casts ViewComponent on each access instead of caching it.
        /// </summary>
        private PopupWindow Window => ViewComponent as PopupWindow;
        
        private Action<string, string> _okCallback;
        
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");

            // Each button stores its result code on the window, which OnRemove reads to decide
            // whether to call back.
            Window.LinkButtonResult("btnClose", PopupWindow.RESULT_CLOSE);
            Window.LinkButtonResult("btnCancel", PopupWindow.RESULT_CANCEL);
            Window.LinkButtonResult("btnOk", PopupWindow.RESULT_OK);
            
            _inputMin = Window.contentPane.GetChild("inputMin").asTextInput;
            _inputMax = Window.contentPane.GetChild("inputMax").asTextInput;
        }

        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");

            Debug.Log("args " + args[0]?.ToString());
            // The (double) unboxing needs a boxed double, so a boxed int throws. Rounding away
            // from zero turns 3.125 into 3.13.
            double min = Math.Round((double)args[0],2,MidpointRounding.AwayFromZero);
            double max = Math.Round((double)args[1],2,MidpointRounding.AwayFromZero);
            bool isInt = (bool)args[2];
            _okCallback = (Action<string,string>)args[3];
            
            // In integer mode, 5.0 prints as "5"; otherwise it prints with two decimals, such as
            // "5.00".
            string minStr = isInt ? min.ToString() : min.ToString("F2");
            string maxStr = isInt ? max.ToString() : max.ToString("F2");
            
            
            _inputMin.text = minStr;
            _inputMax.text = maxStr;
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");

            base.OnRemove();
            
            // Only an OK result triggers the callback, and it receives the texts unparsed, leaving
            // validation to the caller.
            if (Window.result == PopupWindow.RESULT_OK)
            {
                _okCallback?.Invoke(_inputMin.text,_inputMax.text);
            }
        }

        public override string[] ListNotificationInterests()
        {
            return sNotificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
        }

        public void Hide()
        {
        }
    }
}
