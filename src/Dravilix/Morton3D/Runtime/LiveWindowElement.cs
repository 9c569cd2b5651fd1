/*
 * Builds a live-screen card from the Main package's component, exposing its screen loader, name
 * text field and icon loader for callers to fill. It starts with the praise child hidden and the
 * sound image's fill at zero.
 */
using Cysharp.Threading.Tasks;
using FairyGUI;
using System.Timers;
using UnityEngine;

namespace Dravilix.Morton3D.Runtime
{
    /// <summary>
    /// 窗口元素
    /// </summary>
    public class LiveWindowElement : GUIElement
    {
        protected readonly GComponent _contentPane;
        public GLoader gLoader;
        public GTextField title;
        public GLoader icon;

        public LiveWindowElement(string url = "", string textContent = "") : base(UIPackage.CreateObject("Main", "LiveScreenStudentCompentForTeacherDrag").asCom)
        {
            _contentPane = go.asCom;
            gLoader = _contentPane.GetChild("screen").asLoader;
            title = _contentPane.GetChild("name").asTextField;
            // The component must have children named screen, name, praise, sound and icon, and
            // sound must be an image.
            _contentPane.GetChild("praise").visible = false;
            _contentPane.GetChild("sound").asImage.fillAmount = 0;
            icon = _contentPane.GetChild("icon").asLoader;
        }

    }

}
