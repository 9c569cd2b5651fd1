/*
 * Board module for the L2 colour-sorter scene. When the base class binds a board, it creates the
 * scene runtime and a command handler. It then installs a pipeline that holds the generic board
 * handler and the colour-sorter handler. Config JSON goes to the base class first, and then its
 * colorBlocks choice is turned into red/green display flags for the scene. Run start, run stop,
 * run info and dispose are forwarded to the scene runtime, and each forward is a no-op until a
 * board has been bound.
 */
using System.Collections.Generic;
using HardwarePlugin.Boards.BoardProtocol;
using HardwarePlugin.Boards.PriviLio;
using HardwarePlugin.Core;
using HardwarePlugin.PriviLio;
using HardwarePlugin.PriviLio.Common;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace LordaZo
{
    /// <summary>
    /// Python L2 认识颜色与颜色分拣机模块（ColorSorter 控制）。
    /// </summary>
    public sealed class LordaZoModule : PriviLioModuleBase
    {
        private const string TAG = "[LordaZoModule]";
        public const string ModuleIdConst = "lordazo";
        public override string ModuleId => ModuleIdConst;

        private PythonL2SceneRuntime _scene;
        private PythonL2CommandHandler _handler;

        public LordaZoModule(IHardwareHostBridge hostBridge) : base(hostBridge)
        {
        }

        protected override PriviLioBoardConfig CreateBoardConfig()
        {
            return new PriviLioBoardConfig
            {
                Subject = "python",
                Board   = "DRAVILIX_AI",
            };
        }

        protected override void OnBoardBound(
            PriviLioBoardRuntime board, BoardProtocolRuntime protocol)
        {
            // The scene exists only after OnBoardBound; before then every _scene?. call here does
            // nothing.
            _scene = new PythonL2SceneRuntime(board);
            _scene.BindSceneHost(SceneHost);
            _handler = new PythonL2CommandHandler(_scene);
            protocol.BindHandler(new BoardCommandHandlerPipeline(
                new PriviLioBoardCommandHandler(board),
                _handler));
        }

        public override void SetConfig(string configJson)
        {
            base.SetConfig(configJson);
            // Config set before a board is bound is not applied to the colour blocks, because
            // ApplyColorBlockConfig returns while _scene is null.
            ApplyColorBlockConfig(configJson);
        }

        protected override void OnStartRunPermissionGranted(string code)
        {
            base.OnStartRunPermissionGranted(code);
            // Uses the ButtonGuideEnabled value held by the base class.
            _scene?.SetRunning(true, ButtonGuideEnabled);
        }

        public override void StopRun()
        {
            base.StopRun();
            _scene?.SetRunning(false, ButtonGuideEnabled);
        }

        public override Dictionary<string, object> GetRunInfo()
        {
            var info = base.GetRunInfo();
            // Stores null under "scene" when no board has been bound.
            info["scene"] = _scene?.Snapshot();
            return info;
        }

        public override void Dispose()
        {
            _scene?.Dispose();
            _scene = null;
            base.Dispose();
        }

        /// <summary>解析 colorBlocks 配置字段并通知场景运行时</summary>
        private void ApplyColorBlockConfig(string configJson)
        {
            if (_scene == null || string.IsNullOrWhiteSpace(configJson))
                return;

            // Both colours default to shown; this holds when "components" is missing, when
            // colorBlocks is missing, or when parsing throws.
            var showRed = true;
            var showGreen = true;
            try
            {
                var root = JObject.Parse(configJson);
                var components = root["components"];
                if (components != null)
                {
                    var mode = components["colorBlocks"]?.ToString() ?? "both";
                    // Matching ignores case: "Red" shows only red, "NONE" hides both, and any
                    // unknown value falls to the default of both.
                    switch (mode.ToLowerInvariant())
                    {
                        case "none":  showRed = false; showGreen = false; break;
                        case "red":   showRed = true;  showGreen = false; break;
                        case "green": showRed = false; showGreen = true;  break;
                        default:      showRed = true;  showGreen = true;  break; // "both"
                    }
                }
            }
            catch
            {
                // Any exception is caught, and the flags stay as they were when it was thrown.
                Debug.LogWarning($"{TAG} SetConfig: colorBlocks 解析失败，使用默认值 both");
            }

            // Runs even after a parse failure, so the scene always gets an explicit pair of flags.
            _scene.ApplyConfig(showRed, showGreen);
        }
    }
}
