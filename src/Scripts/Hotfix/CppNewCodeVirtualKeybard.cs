/*
 * Virtual keyboard for the C++ IDE that overrides create, register, remove and notification
 * handling with empty bodies, so only the base constructor's work takes effect.
 */
using FairyGUI;
using LitJson;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class CppNewCodeVirtualKeybard : CodeCommonVirtualKeyboard
    {
        public CppNewCodeVirtualKeybard(ICodeIdeViewController ideViewController, GComponent viewCom) : base(ideViewController, viewCom)
        {
        }
        public override void OnCreate()
        {
        }
        public override void OnRegister(object[] args)
        {
        }
        public override void OnRemove()
        {
        }
        public override void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
        }
    }
}
