/*
 * Targets the "python" subject on the "DRAVILIX_AI" board and, once the board is bound, creates a
 * PythonL1SceneRuntime that receives run state, button input and snapshot requests from this
 * module. The guide labels are only stored until binding, when they are handed to the new scene.
 * The start, stop, input and run-info overrides call the base class first and then the scene.
 * Their null-conditional calls do nothing before binding or after Dispose.
 */
using FairyGUI;
using HardwarePlugin.Boards.PriviLio;
using HardwarePlugin.Core;
using HardwarePlugin.PriviLio;
using HardwarePlugin.PriviLio.Common;

namespace GalnoDor
    {
        public sealed class GalnoDorModule : PriviLioModuleBase
        {
            public const string ModuleIdConst = "galnodor";

            private PythonL1SceneRuntime _scene;
            private GComponent _guideLabelA;
            private GComponent _guideLabelB;

            public override string ModuleId => ModuleIdConst;

            public GalnoDorModule(IHardwareHostBridge hostBridge) : base(hostBridge)
            {
            }

            /// <summary>
            /// Only stores the views, so calling this after OnBoardBound leaves the already-built
            /// scene without them.
            /// </summary>
            public void SetButtonGuideViews(GComponent labelA, GComponent labelB)
            {
                _guideLabelA = labelA;
                _guideLabelB = labelB;
            }

            protected override PriviLioBoardConfig CreateBoardConfig()
            {
                return new PriviLioBoardConfig
                {
                    Subject = "python",
                    Board = "DRAVILIX_AI"
                };
            }

            protected override void OnBoardBound(PriviLioBoardRuntime board, HardwarePlugin.Boards.BoardProtocol.BoardProtocolRuntime protocol)
            {
                // The scene exists only from this point, so every _scene?. call elsewhere is a
                // no-op until a board is bound.
                _scene = new PythonL1SceneRuntime();
                _scene.BindSceneHost(SceneHost);
                _scene.BindButtonGuideViews(_guideLabelA, _guideLabelB);
                // The command handler is built around the bound board so protocol commands act on
                // that board.
                protocol.BindHandler(new PriviLioBoardCommandHandler(board));
            }

            protected override void OnStartRunPermissionGranted(string code)
            {
                base.OnStartRunPermissionGranted(code);
                _scene?.SetRunning(true, ButtonGuideEnabled);
            }

            public override void StopRun()
            {
                base.StopRun();
                _scene?.SetRunning(false, ButtonGuideEnabled);
            }

            public override void ReceiveButtonInput(string key, bool pressed)
            {
                base.ReceiveButtonInput(key, pressed);
                _scene?.NotifyButtonInput(key, pressed);
            }

            public override System.Collections.Generic.Dictionary<string, object> GetRunInfo()
            {
                var info = base.GetRunInfo();
                // Before binding or after Dispose the "scene" key is still written, with a null
                // value.
                info["scene"] = _scene?.Snapshot();
                return info;
            }

            public override void Dispose()
            {
                _scene?.Dispose();
                // Clearing the field after disposal makes later run, input and info calls skip the
                // scene instead of using a disposed one.
                _scene = null;
                base.Dispose();
            }
        }
}
