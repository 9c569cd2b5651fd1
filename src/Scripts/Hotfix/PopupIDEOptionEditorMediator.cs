/*
 * Edits a list of text options for an IDE block. OnRegister copies the starting options into
 * Options and sets the row count from them. OnRenderItem binds each row's input to its slot in
 * Options. Add and delete change Options and the list's row count together. Closing sends Options
 * to ScratchIDEProxy.SetOptions.
 */
using PureMVC.Interfaces;
using System.Collections.Generic;
using FairyGUI;
using Scripts.Application;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupOptionEditor.Morton")]
    public class PopupIDEOptionEditorMediator : VeryMediator
    {
        public override string MediatorName => "PopupIDEOptionEditorMediator";
        private PopupWindow Window => ViewComponent as PopupWindow;

        AppProxy _appProxy;
        private static readonly string[] notificationInterests = {
        };

        /// <summary>
        /// One entry per list row, in the same order. Row i edits Options[i].
        /// </summary>
        public List<string> Options = new List<string>();
        private GList mList;

        public override async void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");

            mList = Window.contentPane.GetChild("optionList").asList;
            mList.itemRenderer = OnRenderItem;
            
            // Whatever is in Options at this point is what gets saved, so edits must already be
            // written back by the input handlers.
            Window.contentPane.GetChild("btnClose").asButton.SetClick(() =>
            {
                ScratchIDEProxy.SetOptions(Options);
                Window.Hide();
            }, "clickhand");

            Window.contentPane.GetChild("btnAdd").asButton.SetClick(() =>
            {
                // The new row is filled by OnRenderItem, which pads Options with "" up to its
                // index.
                mList.numItems++;
            }, "clickhand");
        }

        public override void OnRegister(object[] args)
        {
            // Emoji data is needed by the row inputs, so it is set up both before and after the
            // base registration.
            if(IMMainView.emojiDic == null) IMMainView.InitEmojiDic();
            base.OnRegister(args);
            if(IMMainView.emojiDic == null) IMMainView.InitEmojiDic();
            Options.Clear();
            // Only a List<string> in args[0] is copied. Anything else gives an empty start, which
            // is then padded to one blank option.
            if (args != null && args[0] != null)
            {
                List<string> preOptions = args[0] as List<string>;
                if (preOptions != null)
                {
                    foreach (var option in preOptions)
                    {
                        Options.Add(option);
                    }
                }
            }

            if (Options.Count < 1)
            {
                Options.Add("");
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
        /// FairyGUI reuses row objects, so every handler is rebound here with the current index.
        /// The input's handlers are cleared first so old indexes do not stay attached.
        /// </summary>
        private void OnRenderItem(int index, GObject item)
        {
            Debug.LogFormat("devuser--- on render {0} with old options {1}", index, Options.Count);
            (item as GComponent).GetChild("id").asTextField.text = $"选项{index + 1}";
            (item as GComponent).GetChild("btnDel").asButton.SetClick(() =>
            {
                Debug.LogFormat("devuser--- click del btn with index {0}", index);
                DeleteIndex(index);
            }, "clickhand");
            //ensure option not null
            while(Options.Count <= index)
            {
                Options.Add("");
            }
            var optionInput = (item as GComponent).GetChild("optionInput").asTextInput;
            optionInput.emojies = IMMainView.emojiDic;
            optionInput.text = Options[index];
            optionInput.onFocusOut.Clear();
            // Writes the text back both on every change and on losing focus, and only when it
            // differs.
            optionInput.onFocusOut.Add(delegate ()
            {
                if (Options != null && Options[index] != optionInput.text)
                {
                    Debug.LogFormat("devuser--- option {0} change from {1} to {2}", index, Options[index], optionInput.text);
                    Options[index] = optionInput.text;
                }
            });
            optionInput.onChanged.Clear();
            optionInput.onChanged.Add(delegate ()
            {
                if (Options != null && Options[index] != optionInput.text)
                {
                    Debug.LogFormat("devuser--- option {0} change from {1} to {2}", index, Options[index], optionInput.text);
                    Options[index] = optionInput.text;
                }
            });
        }

        /// <summary>
        /// For example, with [a, b, c], deleting index 1 gives [a, c] and two rows. Setting
        /// numItems runs OnRenderItem again, so each row is bound to its new index.
        /// </summary>
        private void DeleteIndex(int index)
        {
            Debug.LogFormat("devuser--- del index {0}", index );
            Options.RemoveAt(index);
            mList.numItems--;
        }
    }
}
