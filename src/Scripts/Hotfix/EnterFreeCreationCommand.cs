/*
 * Opens the question UI for the template object that arrives as the notification body. That object
 * can be a Scratch 2D template, a Python Skulpt template or a C++ OJ template; a body of any other
 * type shows nothing. Execute starts the async work without awaiting it, so Execute returns before
 * the UI appears. An exception thrown while showing the UI is caught and logged with TAG instead
 * of propagating.
 */
using System;
using VeryFS.Framework.Runtime;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using PureMVC.Interfaces;
using Scripts.Hotfix.Hardware;
using VeryFS.Framework.App;
using Hetu.IDE;
using Hetu.IDE.UI;
using FairyGUI;
using UnityEngine.Networking;
using UnityEngine.UI;
using Scripts.Hotfix.PuppyBot;
using Scripts.Hotfix.PuppyBot.Core;

namespace Scripts.Hotfix
{
    public class EnterFreeCreationCommand : VeryCommand
    {
        const string TAG = "[EnterFreeCreationCommand]";

        public override void Execute(INotification notification)
        {
            ExecuteAsync(notification);
        }

        async void ExecuteAsync(INotification notification)
        {
            // Runs before the type checks, so it happens even when the body matches no template
            // type.
            AppProxy.CompressTextureSpecialProcess(null);
            try
            {
                if (notification.Body is Scratch2DMortonQuestionTemplate)
                {
                    var t = notification.Body as Scratch2DMortonQuestionTemplate;
                    // Only the Scratch 2D branch waits for the end of the current frame before
                    // showing its UI. The other two branches show theirs at once.
                    await new UnityEngine.WaitForEndOfFrame().AsTask();

                    t?.ShowQuestionUI();
                }
                else if (notification.Body is Dravilix.Morton3D.Player.PythonSkulptQuestionTemplate)
                {
                    var t = notification.Body as Dravilix.Morton3D.Player.PythonSkulptQuestionTemplate;
                    t?.ShowQuestionUI();
                }
                else if (notification.Body is Dravilix.Morton3D.Player.CPP.CPPQuestionOJTemplate)
                {
                    var t = notification.Body as Dravilix.Morton3D.Player.CPP.CPPQuestionOJTemplate;
                    t?.ShowQuestionUI();
                }
            }
            catch (Exception e)
            {
                // The exception is logged after TAG, and the failed template UI is not retried.
                Debug.LogError(TAG + e);
            }
        }


    }
}
