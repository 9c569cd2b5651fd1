/*
 * Windowed scratch virtual keyboard for the C++ IDE whose create, register and remove overrides
 * are empty, so only the base constructor's setup applies.
 */
using FairyGUI;
using LitJson;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class CppNewCodeWindowedScratchVirtualKeyboard : CodeCommonWindowedScratchVirtualKeyboard
    {
        public CppNewCodeWindowedScratchVirtualKeyboard(ICodeIdeViewController ideViewController, GComponent viewCom) : base(ideViewController, viewCom)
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
    }
}
