/*
 * Extends the main framework view with a project-name field, a submit-guide animation and a row of
 * toolbar buttons. OnCreate caches the child objects, and OnRegister uses them to rebuild the
 * button row and publish the list. Each button turns a click into ON_TOOLBAR_MENU_ACTION with its
 * key. Notifications update the name text, play the guide, keep video windows above this one, and
 * turn game start into an auto-save followed by a run request.
 */
using FairyGUI;
using Hetu.IDE;
using Hetu.IDE.UI;
using PureMVC.Interfaces;
using Scripts.Application;
using System;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Object = UnityEngine.Object;

namespace Scripts.Hotfix
{
    [View("PopupMainFramework.Hetu", ViewOptions.CORELAYER_VIEWSTACK)]
    public class CreationFrameworkExtendMediator : VeryMediator
    {
        public override string MediatorName => "CreationFrameworkExtendMediator";

        private GList mToolbarExtendList;
        private GComponent _viewComponent;
        private GTextInput mProjectNameText;
        private Transition mSubmitGuideAnim;
        /// <summary>
        /// "Hetu.IDE.GameStart" is matched as a raw string here and in HandleNotification, so the
        /// two must stay identical.
        /// </summary>
        private static readonly string[] notificationInterests = new[]
       {
            CreationEvent.ON_MENUBAR_UPDATE_PROJECTNAME,
            CreationEvent.ON_VIDEOWINDOW_SHOW,
            CreationEvent.SHOW_SUBMIT_GUIDE,
            "Hetu.IDE.GameStart"
        };


        protected PopupWindow Window =>
            base.ViewComponent as PopupWindow;

        /// <summary>
        /// The getter resolves the view once and caches it. Because the literal always starts with
        /// "Popup", the branch always runs, so the cached value is the window's content pane. Child
        /// lookups in OnCreate therefore search inside that pane.
        /// </summary>
        private GComponent ViewComponent
        {
            get
            {
                if (_viewComponent is null)
                {
                    _viewComponent = (GComponent)base.ViewComponent;
                    if ("PopupMainFramework.Hetu".StartsWith("Popup"))
                    {
                        // The nested read of ViewComponent returns the base view cached one line
                        // above, because _viewComponent is no longer null, so it does not recurse
                        // further.
                        PopupWindow window =
                            ViewComponent as PopupWindow;
                        _viewComponent = window.contentPane;
                    }
                }

                return _viewComponent;
            }
        }

        public override string[] ListNotificationInterests() =>
            notificationInterests;

        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case CreationEvent.ON_MENUBAR_UPDATE_PROJECTNAME:
                    mProjectNameText.text = (string)notification.Body;
                    break;
                case CreationEvent.ON_VIDEOWINDOW_SHOW:
                    ResetLayer((Window)notification.Body);
                    break;
                case CreationEvent.SHOW_SUBMIT_GUIDE:
                    mSubmitGuideAnim.Play(null);
                    break;
                case "Hetu.IDE.GameStart":
                    // The save is sent before the run request, so the project is auto-saved before
                    // it starts.
                    SendNotification(Scratch2DEvents.IDE_SAVE, "AutoSave");
                    SendNotification(HotEvents.EVT_IDE_CLICK_BUTTON_RUN, true);
                    break;
            }
        }

        /// <summary>
        /// OnRegister and HandleNotification use these cached fields, so this method must have run
        /// first.
        /// </summary>
        public override void OnCreate()
        {
            var toolbarComponent = ViewComponent.GetChild("moduleToolsBar").asCom;
            mToolbarExtendList = toolbarComponent.GetChild("toolboxList2").asList;

            var menubarComponent = ViewComponent.GetChild("moduleMenuBar").asCom;
            mProjectNameText = menubarComponent.GetChild("textInputName").asCom.GetChild("title").asTextInput;
            mSubmitGuideAnim = ViewComponent.GetTransition("submitGuide");
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            // Returns the buttons from any earlier registration to the pool, so registering again
            // does not duplicate them.
            mToolbarExtendList.RemoveChildrenToPool();

            // A homework-correction launch gets only a quit button. Every other launch gets save,
            // reset, upload and menu, in that order.
            if (AppModule.LaunchArgument is Scratch3DHomeworkCorrectionArgument)
            {
                AddToolbarMenu("quit", CreationConsts.TOOLBAR_BUTTON_QUIT);
            }
            else
            {
                AddToolbarMenu("save", CreationConsts.TOOLBAR_BUTTON_SAVE);
                AddToolbarMenu("redo", CreationConsts.TOOLBAR_BUTTON_RESET);
                AddToolbarMenu("complete", CreationConsts.TOOLBAR_BUTTON_UPLOAD);
                AddToolbarMenu("menu", CreationConsts.TOOLBAR_BUTTON_SHOWMENU);
            }

            mToolbarExtendList.ResizeToFit();
            // Publishes the filled list so other mediators can add to or place it.
            SendNotification(CreationEvent.ON_TOOLBAR_MENU_CREATED, mToolbarExtendList);
        }

        /// <summary>
        /// Takes a button from the pool and stores the key in its data. It also selects the "act"
        /// controller page named pageName, for example "save".
        /// </summary>
        private void AddToolbarMenu(string pageName, string eventName)
        {
            GButton btnMenu = mToolbarExtendList.AddItemFromPool(
                 "ui://Creation3D/BtnMenu"
                ).asButton;
            btnMenu.data = eventName;
            // Set replaces any click handler left on a reused pooled button, so one click sends
            // exactly one action.
            btnMenu.onClick.Set(() =>
            {
                Facade.SendNotification(CreationEvent.ON_TOOLBAR_MENU_ACTION, eventName);
            });
            btnMenu.GetController("act").SetSelectedPage(pageName);
        }


        /// <summary>
        /// Acts only when the video and this window share a parent. If this window is above the
        /// video, it is moved to the video's index. For example, with the video at 2 and the window
        /// at 5, the window goes to 2 and the video shifts to 3, so the video is drawn on top.
        /// </summary>
        private void ResetLayer(Window video)
        {
            if (ReferenceEquals(video.parent, Window.parent))
            {
                var indexOfVideo = video.parent.GetChildIndex(video);
                var indexOfMenu = Window.parent.GetChildIndex(Window);
                if (indexOfMenu > indexOfVideo)
                {
                    Window.parent.SetChildIndex(Window, indexOfVideo);
                }
            }
        }
    }
}
