/*
 * Sets up the scene for the L1 message board with three parts: a run camera, the ButtonA/ButtonB
 * hint guide and a top-hand guide. BindSceneHost hands the scene host to all three. SetRunning
 * then zooms in and starts the guides, or restores the camera and stops them. NotifyButtonInput
 * sends a key press to the guide it should dismiss.
 */
using System.Collections.Generic;
using HardwarePlugin.Core;
using HardwarePlugin.PriviLio;
using HardwarePlugin.PriviLio.Common;
using FairyGUI;
using UnityEngine;

namespace GalnoDor
{
    /// <summary>
    /// Python L1 LED 与蜂鸣器留言板（wireless 无线版）- 提示引导运行时。
    /// </summary>
    public sealed class PythonL1SceneRuntime
    {
        public void BindSceneHost(IHardwareSceneHost sceneHost)
        {
            _runCamera.BindSceneHost(sceneHost);
            // If the host does not implement IHardwareFrameUpdateSource, the cast yields null and
            // the button guide gets no per-frame tracking or click detection.
            _buttonGuide.Bind(sceneHost, sceneHost as IHardwareFrameUpdateSource);
            _topHandGuide.Bind(sceneHost, sceneHost as IHardwareFrameUpdateSource);
        }

        public void BindButtonGuideViews(GComponent labelA, GComponent labelB)
        {
            _buttonGuide.BindViews(labelA, labelB);
        }

        private readonly PriviLioRunCameraRuntime _runCamera = new PriviLioRunCameraRuntime();
        private readonly PythonL1ButtonGuideRuntime _buttonGuide = new PythonL1ButtonGuideRuntime();
        private readonly PythonL1TopHandGuideRuntime _topHandGuide = new PythonL1TopHandGuideRuntime();

        /// <summary>
        /// buttonGuideEnabled only decides whether the guides start; stopping always stops both
        /// guides.
        /// </summary>
        public void SetRunning(bool running, bool buttonGuideEnabled)
        {
            if (running)
            {
                _runCamera.ZoomIn();
                if (buttonGuideEnabled)
                {
                    _buttonGuide.ShowIfNeeded();
                    _topHandGuide.ShowIfNeeded();
                }
            }
            else
            {
                _runCamera.Restore();
                _buttonGuide.Stop();
                _topHandGuide.Stop();
            }
        }

        /// <summary>处理场景按键输入（A/B/TOP），用于结束对应的引导展示。</summary>
        public void NotifyButtonInput(string key, bool pressed)
        {
            // Key releases and blank keys are ignored.
            if (!pressed || string.IsNullOrWhiteSpace(key)) return;

            // Normalising lets " a " or "top" match; any other key is ignored.
            var normalized = key.Trim().ToUpperInvariant();
            if (normalized == "A" || normalized == "B")
                _buttonGuide.NotifyUserInteracted();
            else if (normalized == "TOP")
                _topHandGuide.NotifyUserInteracted();
        }

        public Dictionary<string, object> Snapshot()
        {
            // The snapshot holds only a fixed scene name.
            return new Dictionary<string, object>
            {
                ["scene"] = "python_l1_message_board",
            };
        }

        public void Dispose()
        {
            _buttonGuide.Dispose();
            _topHandGuide.Dispose();
            _runCamera.Dispose();
        }
    }
}
