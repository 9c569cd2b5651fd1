/*
 * Runs the full-screen homework-correction popup. Its top bar holds a right-side list that
 * contains only a quit button. Other code can attach items to the list, hide or show the bar, and
 * ask for a video window to be kept above this popup. Registration clears the list, adds the quit
 * button, sends two notifications and hides the bar. Clicking quit asks for confirmation before
 * quitting the application.
 */
using FairyGUI;
using Hetu.IDE.UI;
using PureMVC.Interfaces;
using Scripts.Application;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Window = FairyGUI.Window;

namespace Scripts.Hotfix
{
    [View("PopupCreationCorrection.Creation3D", ViewOptions.CORELAYER_VIEWSTACK)]
    public class PopupCreationCorrectionMediator : VeryMediator
    {
        public override string MediatorName => "PopupCreationCorrection";

        private static readonly string[] notificationInterests = new[]
        {
            CreationEvent.ON_HIDE_TOPBAR,
            CreationEvent.ON_TOOLBAR_MENU_ACTION,
            CreationEvent.ON_TOOLBAR_MENU_CREATED,
            CreationEvent.ON_ATTACH_RIGHTBARITEM,
            CreationEvent.ON_DETACH_RIGHTBARITEM,
            CreationEvent.ON_VIDEOWINDOW_SHOW,
        };

        private PopupWindow Window => ViewComponent as PopupWindow;
        GList rightMenuList;
        Controller topBarCtrl;


        /// <summary>
        /// Merges this mediator's interests with ClassViewController's and drops repeats, keeping
        /// the first occurrence. If both lists contained ON_VIDEOWINDOW_SHOW, it would be listed
        /// once, so the mediator would not be registered twice for the same name.
        /// </summary>
        public override string[] ListNotificationInterests()
        {
            List<string> res = new List<string>();
            res.AddRange(notificationInterests);
            res.AddRange(ClassViewController.ListNotificationInterests());
            List<string> finalResult = new List<string>();
            foreach (var item in res)
            {
                if (!finalResult.Contains(item))
                    finalResult.Add(item);
            }
            return finalResult.ToArray();
        }

        /// <summary>
        /// Turns off bring-to-front on click and the show animation, then makes the window full
        /// screen. The top-bar controller is read through Window, which is the same object as view.
        /// </summary>
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            var view = (PopupWindow)ViewComponent;
            view.bringToFontOnClick = false;
            view.onShowAnimation = null;

            view.MakeFullScreen();
            var topbar = view.contentPane.GetChild("topBar").asCom;
            topBarCtrl = Window.contentPane.GetController("topBar");
            rightMenuList = topbar.GetChild("listRight").asList;
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            // Clearing the list first keeps a second registration from stacking another quit
            // button.
            rightMenuList.RemoveChildrenToPool();
            AddToolbarMenu("quit", CreationConsts.TOOLBAR_BUTTON_QUIT);
            rightMenuList.ResizeToFit();
            VeryFacade.Instance.SendNotification(HotEvents.TECH_KEY_ENTER);
            VeryFacade.Instance.SendNotification(HotEvents.EVT_HIDE_POPUP_LOADING);
            // The top bar starts hidden, and ON_HIDE_TOPBAR with false shows it.
            topBarCtrl.SetSelectedPage("hide");
        }

        public override void OnRemove()
        {
            base.OnRemove();
        }

        /// <summary>
        /// Because this handler is async void, it returns to its caller at the message-box await.
        /// The quit then happens only after the user answers.
        /// </summary>
        public override async void HandleNotification(INotification notification)
        {

            switch (notification.Name)
            {
                case CreationEvent.ON_ATTACH_RIGHTBARITEM:
                    // Inserting at index 0 puts attached items before the quit button.
                    rightMenuList.AddChildAt((GObject)notification.Body, 0);
                    rightMenuList.ResizeToFit();
                    break;
                case CreationEvent.ON_DETACH_RIGHTBARITEM:
                    // Detaching only refits the list and removes nothing here, so the item must
                    // already be gone from the list.
                    rightMenuList.ResizeToFit();
                    break;
                case CreationEvent.ON_HIDE_TOPBAR:
                    bool hide = (bool)notification.Body;
                    topBarCtrl.SetSelectedPage(hide ? "hide" : "show");
                    break;
                case CreationEvent.ON_VIDEOWINDOW_SHOW:
                    ResetLayer((Window)notification.Body);
                    break;
                case CreationEvent.ON_TOOLBAR_MENU_ACTION:

                    var eventName = (string)notification.Body;
                    if (eventName == CreationConsts.TOOLBAR_BUTTON_QUIT)
                    {
                        int ret = await UIModule.MsgBox("退出", "确定退出作业批改吗?", MsgBoxType.OKCancel);

                        // Quits only when the box returns 1. Any other answer leaves the
                        // correction session open.
                        if (ret == 1)
                        {
                            HotLog.Debug("Quit application");
                            UnityEngine.Application.Quit();
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Set replaces the click handler of a reused pooled button. The key is stored in data, and
        /// the "act" page, here "quit", is selected.
        /// </summary>
        private void AddToolbarMenu(string pageName, string eventName)
        {
            GButton btnMenu = rightMenuList.AddItemFromPool(
                "ui://Creation3D/BtnMenu"
               ).asButton;
            btnMenu.data = eventName;
            btnMenu.onClick.Set(() =>
            {
                Facade.SendNotification(CreationEvent.ON_TOOLBAR_MENU_ACTION, eventName);
            });
            btnMenu.GetController("act").SetSelectedPage(pageName);
        }


        private void ResetLayer(Window video)
        {
            // Child indices are compared only within one shared parent. Windows with different
            // parents are left unchanged.
            if (ReferenceEquals(video.parent, Window.parent))
            {
                var indexOfVideo = video.parent.GetChildIndex(video);
                var indexOfMenu = Window.parent.GetChildIndex(Window);
                // Moves this window down to the video's index, so the video ends up drawn above
                // it.
                if (indexOfMenu > indexOfVideo)
                {
                    Window.parent.SetChildIndex(Window, indexOfVideo);
                }
            }
        }
    }

}
