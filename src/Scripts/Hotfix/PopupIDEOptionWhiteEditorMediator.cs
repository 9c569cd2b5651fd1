/*
 * Picks which options of an online dropdown stay allowed for a block. OnRegister builds matching
 * lists from the proxy's default options for a parameter name, with one flag per option taken from
 * an optional allow set. Rows show each option's text and toggle its flag. Save sends the values
 * of flagged options to ScratchIDEProxy.SetOptions. Redo restores the flags as they were when the
 * popup opened, and Reset sets every flag on.
 */
using System;
using PureMVC.Interfaces;
using System.Collections.Generic;
using FairyGUI;
using Scripts.Application;
using ScratchIDE.Proxy;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupOptionWhiteEditor.Morton")]
    public class PopupIDEOptionWhiteEditorMediator : VeryMediator
    {
        public override string MediatorName => "PopupIDEOptionWhiteEditorMediator";
        private PopupWindow Window => ViewComponent as PopupWindow;

        AppProxy _appProxy;
        private static readonly string[] notificationInterests = {
        };

        /// <summary>
        /// Options (display text), OptionValues, OptionInWhite and OptionInWhiteCache are filled
        /// together. Index i means the same option in all four.
        /// </summary>
        public List<string> Options = new List<string>();
        public List<string> OptionValues = new List<string>();
        public List<bool> OptionInWhite = new List<bool>();
        /// <summary>
        /// The flags as they were at registration, used by the redo button.
        /// </summary>
        List<bool> OptionInWhiteCache = new List<bool>();
        private GList mList;

        public override async void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");

            mList = Window.contentPane.GetChild("optionList").asList;
            mList.itemRenderer = OnRenderItem;
            
            Window.contentPane.GetChild("btnClose").asButton.SetClick(() =>
            {
                Window.Hide();
            }, "clickhand");

            Window.contentPane.GetChild("btnSave").asButton.SetClick(() =>
            {
                // Only values whose flag is on are sent. For example, values [random, A, B] with
                // flags [false, true, false] send [A].
                List<string> whiteOptions = new List<string>();
                for (int i = 0; i < OptionValues.Count; i++)
                {
                    if (OptionInWhite[i])
                    {
                        whiteOptions.Add(OptionValues[i]);
                    }
                }

                Scripts.Application.ScratchIDEProxy.SetOptions(whiteOptions);
                Window.Hide();
            }, "clickhand");

            Window.contentPane.GetChild("btnRedo").asButton.SetClick(() =>
            {
                for (int i = 0; i < Options.Count; i++)
                {
                    // Controller index 0 shows an allowed row and 1 shows an excluded one. The
                    // same mapping is used in OnRenderItem.
                    OptionInWhite[i] = OptionInWhiteCache[i];
                    (mList.GetChildAt(i) as GComponent).GetController("state").SetSelectedIndex(OptionInWhite[i]? 0:1);
                }
            }, "clickhand");

            Window.contentPane.GetChild("btnReset").asButton.SetClick(() =>
            {
                for (int i = 0; i < Options.Count; i++)
                {
                    if (OptionInWhite[i] == false)
                    {
                        OptionInWhite[i] = true;
                        (mList.GetChildAt(i) as GComponent).GetController("state").SetSelectedIndex(OptionInWhite[i]? 0:1);
                    }
                }
            }, "clickhand");
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            if(IMMainView.emojiDic == null) IMMainView.InitEmojiDic();
            // args[0] must be the parameter name used as the key into
            // IDEProxy.OnlineDropdownOptions. args[1] is an optional HashSet of allowed values.
            string paramName = args[0] as string;
            Options.Clear();
            OptionValues.Clear();
            OptionInWhite.Clear();
            OptionInWhiteCache.Clear();
            
            var defaultOptions = IDEProxy.OnlineDropdownOptions[paramName];
            HashSet<string> whiteOptions = null;
            // With no allow set, every option starts allowed.
            if (args != null && args[1] != null)
            {
                whiteOptions = args[1] as HashSet<string>;
            }

            // Music and sound parameters get a "random" entry first. Any "random" among the
            // defaults is skipped, so it appears only in that first slot, and it is left out for
            // all other parameters.
            bool isMusicOrSound = paramName == "CODE_BLOCK_MUSIC" || paramName == "CODE_BLOCK_SOUND_EFFECT";
            if (isMusicOrSound)
            {
                Options.Add("随机");
                OptionValues.Add("random");
                
                OptionInWhite.Add(whiteOptions == null || whiteOptions.Contains("random"));
                OptionInWhiteCache.Add(whiteOptions == null || whiteOptions.Contains("random"));
            }
            foreach (var defaultOption in defaultOptions)
            {
                if (defaultOption.Value == "random")
                {
                    continue;
                }
                
                Options.Add(defaultOption.Text);
                OptionValues.Add(defaultOption.Value);

                OptionInWhite.Add(whiteOptions == null || whiteOptions.Contains(defaultOption.Value));
                OptionInWhiteCache.Add(whiteOptions == null || whiteOptions.Contains(defaultOption.Value));
            }

            mList.numItems = Options.Count;
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            switch(notification.Name)
            {
                
            }
        }

        /// <summary>
        /// Rebinds the toggle and redraws the row on every render, because rows are reused. The
        /// toggle flips the flag and updates the row's state controller.
        /// </summary>
        private void OnRenderItem(int index, GObject item)
        {
            Debug.LogFormat("devuser--- on render {0} with old options {1}", index, Options.Count);
            (item as GComponent).GetChild("id").asTextField.text = $"选项{index + 1}";
            (item as GComponent).GetChild("btnDel").asButton.SetClick(() =>
            {
                Debug.LogFormat("devuser--- click change btn with index {0}", index);
                OptionInWhite[index] = !OptionInWhite[index];
                (item as GComponent).GetController("state").SetSelectedIndex(OptionInWhite[index] ? 0 : 1);
            }, "clickhand");

            (item as GComponent).GetController("state").SetSelectedIndex(OptionInWhite[index] ? 0 : 1);
            (item as GComponent).GetChild("optionText").asTextField.text = Options[index];
        }
    }
}
