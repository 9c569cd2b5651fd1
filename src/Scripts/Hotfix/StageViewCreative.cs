/*
 * Loads a creative solution from cloud storage, runs its project through the shared ProjectRunner,
 * and shows the main camera's output inside a FairyGUI component through a render texture. The
 * constructor changes global state: it allocates the texture, pushes the main camera state,
 * overrides multi-touch and clears runner callbacks. Dispose undoes those changes. Init checks its
 * argument and then starts InitAsync without awaiting it. InitAsync awaits LoadProject, which
 * loads the solution, starts the runner and polls its status once per frame; once the runner is
 * running, the view hierarchy is built and Camera.main is redirected into the texture. Run, Stop
 * and Dispose switch the global InstructionStack.MaxExecute and BlockConfig.StatementYield between
 * 1000/false while running and 100/true otherwise.
 */
using System;
using System.Collections.Generic;
using System.Text;
using FairyGUI;
using UnityEngine;
using VeryFS.Creation.Runtime;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using FSTask = VeryFS.Utilities.Async.FSTask;
using Hetu.Block;
using Hetu.IDE;
using Sprite = Hetu.IDE.Sprite;
using VeryFS.Creation.Common;
using VeryFS.Utilities;
using Object = VeryFS.Creation.Runtime.Object;

namespace Scripts.Hotfix  // 必须是这个命名空间,不可更改
{
    public class StageViewCreative : AbstractStageView
    {
        public const string TAG = "[StageViewCreative]";

        /// <summary>
        /// Target of Camera.main once InitAsync succeeds, sized by StageSizeFromSettings; destroyed
        /// by Dispose, not by the loader that displays it.
        /// </summary>
        private RenderTexture _viewRT = null;
        /// <summary>
        /// Pushed in the constructor and popped in Dispose, so each instance must be disposed
        /// exactly once to keep the camera stack balanced.
        /// </summary>
        private CameraState _mainCameraState = null;
        /// <summary>
        /// Stays null until InitAsync succeeds, which is why Dispose checks it before detaching the
        /// texture.
        /// </summary>
        private Camera _sourceCamera = null;
        private Camera _vfxCamera = null;
        private GLoader _viewLoader = null;
        private StageHitTester _hitTester = null;
        /// <summary>
        /// Value of Input.multiTouchEnabled before the constructor overrode it, written back in
        /// Dispose.
        /// </summary>
        private bool _multiTouchEnabled = false;
        
        private GComponent _stageComponent = null;

        /// <summary>
        /// Kept so Redo can build a replacement view from the same solution.
        /// </summary>
        private string _url = null;

        /// <summary>
        /// Only the presence of a key matters (values are always true); Update re-posts every key
        /// held here once per frame.
        /// </summary>
        private Dictionary<KeyCode,bool>_downKeys = new Dictionary<KeyCode, bool>();
        private CreativeProjectRunContext _context;

        public override bool IsRunning
        {
            get
            {
                // The null check lets callers query before any project context exists.
                return Object.context != null && Object.context.IsRunning;
            }
        }

        public StageViewCreative() : base(UIObjectFactory.NewObject(ObjectType.Component).asCom)
        {
            // For example, quality 0 on a non-iPhone with a 1080-high screen gives 960x540, while
            // an unhandled quality level keeps 1920x1080.
            var size = StageSizeFromSettings(1920, 1080);
            _viewRT = this.CreateViewRT(size.x, size.y, 24);

            _stageComponent = UIObjectFactory.NewObject(ObjectType.Component).asCom;
            _stageComponent.name = "stageCom";
            // Input stays off until InitAsync confirms the runner is running.
            _stageComponent.touchable = false;
            _hitTester = new StageHitTester(_stageComponent);
            container.AddChild(_stageComponent);
            // Placeholder size; _stageComponent and the loader follow the container through size
            // relations, so later resizes reach them.
            container.width = 480;
            container.height = 360;

            _stageComponent.size = container.size;
            _stageComponent.AddRelation(container, RelationType.Size);
            
            _viewLoader = this.CreateViewLoader(_stageComponent, _viewRT);
            // All three events go to UpdateRect, which only relayouts while the runner is in the
            // Running state.
            _stageComponent.onAddedToStage.Add(UpdateRect);
            _stageComponent.onPositionChanged.Add(UpdateRect);
            _stageComponent.onSizeChanged.Add(UpdateRect);

            //为了让角色不跑到外部来，即便看不到也参与渲染，所以要把摄像机规划到一个指定的区域
            _mainCameraState = new StageCameraState(Camera.main);
            _mainCameraState.PushState();

            // Saved before overriding so Dispose can restore the previous setting.
            _multiTouchEnabled = Input.multiTouchEnabled;
            Input.multiTouchEnabled = DeviceInfo.IsMultiTouchEnable;
            //删除AudioListener减少重复警告信息
            var audioListener = GameObject.Find(GameObjectNameDefine.AudioListener);
            if (null != audioListener)
            {
                GameObject.Destroy(audioListener.gameObject);
            }

            // Fetched here and again on each UpdateViewComponent call.
            _vfxCamera = VeryFS.Framework.Runtime.EffectModule.Instance.VFXRoot.GetComponentInParent<Camera>();
            
            // Clears callbacks a previous run may have left on the singleton runner; LoadProject
            // installs OnProjectEndRun later.
            ProjectRunner.Instance.OnProjectResult = null;
            ProjectRunner.Instance.OnPrepareGoto = null;
        }

        /// <summary>
        /// Returns false only when no project is loaded. A missing variable or one that is not a
        /// SimpleProperty is logged and still returns true.
        /// </summary>
        public override bool SetVariableValue(string name, string value)
        {
            if (ProjectRunner.Instance.Project == null)
            {
                Debug.Log("[StageViewCreative]SetVariable, no active project!");
                return false;
            }

            var project = ProjectRunner.Instance.Project;
            var variable = GetSpriteVariable(project, name);
            if (variable is SimpleProperty simpleProperty)
            {
                simpleProperty.Value.Assign(value);
            }
            else
            {
                if (variable != null)
                {
                    Debug.Log($"[StageViewCreative]SetVariable, not supported variable type, variable key={name}");
                }
                else
                {
                    Debug.Log($"[StageViewCreative]SetVariable, variable is not found! variable key={name}");
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the string value of a SimpleProperty found by GetSpriteVariable. In every other
        /// case the result is logged and an empty string is returned.
        /// </summary>
        public override string GetVariableValue(string name)
        {
            
            if (ProjectRunner.Instance.Project == null)
            {
                Debug.Log("[StageViewCreative]GetVariable, no active project!");
                return string.Empty;
            }

            var project = ProjectRunner.Instance.Project;
            var variable = GetSpriteVariable(project, name);
            var ret = "";
            if (variable is SimpleProperty simpleProperty)
            {
                ret = simpleProperty.Value.AsString;
            }
            else if (variable is SimpleListProperty simpleListProperty)
            {
                Debug.Log($"[StageViewCreative]GetVariable, not supported variable type, variable key={name}");
            }
            else
            {
                Debug.Log($"[StageViewCreative]GetVariable, variable is not found! variable key={name}");
            }
            
            return ret;
        }

        /// <summary>
        /// A press posts the key at once and records it so Update keeps posting it each frame until
        /// the release removes it; a repeated press only overwrites the same entry.
        /// </summary>
        public override void SetTouchKeyState(KeyCode keyCode, bool down)
        {
            if (down)
            {
                _downKeys[keyCode] = true;
            }
            else
            {
                _downKeys.Remove(keyCode);
            }
            
            if (down)
            {
                Object.context.global.AddVirtualKeyCode(keyCode);
            }
        }

        /// <summary>
        /// A no-op while already running. Held keys are cleared so no stale touch input carries
        /// into the new run.
        /// </summary>
        public override void Run()
        {
            if (Object.context.IsRunning)
            {
                return;
            }
            _downKeys.Clear();
            
            BlockConfig.StatementYield = false;
            InstructionStack.MaxExecute = 1000;
            Object.context.Play();
        }

        public override void Stop()
        {
            if (Object.context == null || !Object.context.IsRunning)
            {
                return;
            }
            InstructionStack.MaxExecute = 100;
            BlockConfig.StatementYield = true;
            Object.context.Stop();
        }

        /// <summary>
        /// Init only starts loading, so the returned view may still be loading; callers should
        /// check its initialized and error state rather than assume it is ready.
        /// </summary>
        public override async VeryFS.Utilities.Async.FSTask<AbstractStageView> Redo()
        {
            Stop();
            Dispose();

            var instance = new StageViewCreative();
            instance.Init(new StageViewCreativeInitContext()
            {
                url = _url,
            });
            return instance;
        }

        /// <summary>
        /// The order matters: the camera is detached before its texture is destroyed, and Unload
        /// stops the project before the camera state and input settings are restored.
        /// </summary>
        public override void Dispose()
        {
            if (this.disposed) return;
            
            InstructionStack.MaxExecute = 100;
            BlockConfig.StatementYield = true;

            _hitTester?.Dispose();

            if (null != _sourceCamera)
            {
                // The texture is destroyed further down; detaching first keeps the camera from
                // rendering into a destroyed target.
                _sourceCamera.targetTexture = null;
            }

            OnlineClass.InitAudioLisener(false);
            
            this.Unload();

            _mainCameraState.PopState();

            Input.multiTouchEnabled = _multiTouchEnabled;
            
            if (null != this._viewRT)
            {
                GameObject.Destroy(this._viewRT);
                this._viewRT = null;
            }
            
            base.Dispose();

            // On low-memory iPhones, cached loader resources, unused assets and managed garbage
            // are released at once instead of waiting.
            if (DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {

                AbstractResourceLoader.ReleaseNow();

                Resources.UnloadUnusedAssets();
            
                System.GC.Collect();
            }
        }

        /// <summary>
        /// Failures are not thrown; the message is stored in error. The initialized guard only
        /// becomes true once InitAsync finishes.
        /// </summary>
        public override void Init(StageViewInitContext context)
        {
            try
            {
                if (this.initialized)
                {
                    HotLog.Debug($"[StageViewCreative]Init is called after already initialized!");
                    return;
                }

                var creativeInitContext = context as StageViewCreativeInitContext;
                if (creativeInitContext == null)
                {
                    throw new Exception("Argument invalid!");
                }
                
                if (string.IsNullOrEmpty(creativeInitContext.url))
                {
                    throw new Exception("Solution url can not be empty!");
                }

                base.Init(context);
                
                this._url = creativeInitContext.url;

                // Not awaited: Init returns while the solution is still loading, and later
                // failures also land in error.
                this.InitAsync(creativeInitContext.url);
            }
            catch (Exception e)
            {
                this.error = e.Message;
            }
        }

        private async void InitAsync(string solutionUrl)
        {
            try
            {
                await this.LoadProject(solutionUrl);
                
                // Success requires that the view was not disposed during the await and that the
                // runner reached Running; otherwise the throw below turns into the error message.
                this.initialized = !this.disposed && (ProjectRunner.Instance.Status == RunnerStatus.Running);
                if (this.initialized)
                {
                    _stageComponent.touchable = true;
                    _sourceCamera = Camera.main;

                    _sourceCamera.targetTexture = _viewRT;
                }
                else
                {
                    throw new Exception("初始化舞台区失败！");
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
                HotLog.Debug($"{TAG}InitAsync error={e}");
            }
        }

        /// <summary>
        /// Re-posts held touch keys every frame, because SetTouchKeyState posts a key only once on
        /// press.
        /// </summary>
        protected override void Update()
        {
            foreach (var kv in _downKeys)
            {
                Object.context.global.AddVirtualKeyCode(kv.Key);
            }
        }

        private void UpdateRect()
        {
            if (ProjectRunner.Instance.Status == RunnerStatus.Running)
            {
                this.UpdateViewComponent();
            }
        }

        /// <summary>
        /// Stops the object context, sets the runner back to Pending, stops any project and unloads
        /// the additive scene. Exceptions are logged so Dispose can continue its cleanup.
        /// </summary>
        private void Unload()
        {
            try
            {
                var objectContext = Object.context;
                if (objectContext.IsRunning)
                {
                    objectContext.Stop();
                }

                var projectRunner = ProjectRunner.Instance;
                projectRunner.Status = RunnerStatus.Pending;
                if (projectRunner.Project != null)
                {
                    projectRunner.StopProject();
                }
                ProjectRunner.Instance.UnloadAddtiveScene();
            }
            catch (System.Exception e)
            {
                Debug.LogError($"[CloseProject]error=>{e}");
            }
        }

        /// <summary>
        /// Builds _stageComponent &gt; container &gt; [spriteStage, misc], with each level tracking
        /// its parent's size. Needs a loaded project because it reparents the runtime's global UI
        /// roots.
        /// </summary>
        private void InitViewComponent()
        {
            var container = UIObjectFactory.NewObject(ObjectType.Component).asCom;

            var gameComponent = Object.context.global.GetComponent<GameComponent>();
            container.name = "container";
            container.size = _stageComponent.size;
            container.AddRelation(_stageComponent, RelationType.Size);

            var spriteStage = Object.context.global.ui.parent;
            spriteStage.name = "spriteStage";
            spriteStage.fairyBatching = true;
            container.AddChild(Object.context.global.ui.parent);
            RebindMisc(gameComponent.variableUIRoot, Object.context.global.ui);
            // When this flag is set, the game component measures against the sprite stage rather
            // than its default design bounds.
            if (GameComponent.BubbleToSpriteStage)
            {
                gameComponent.designBounds = Object.context.global.ui.stage;
            }
            
            var miscs = UIObjectFactory.NewObject(ObjectType.Component).asCom;
            miscs.name = "misc";
            miscs.size = container.size;
            miscs.AddRelation(container, RelationType.Size);
            container.AddChild(miscs);
            RebindMisc(gameComponent.hudUIRoot, miscs);
            RebindMisc(gameComponent.dialogUIRoot, miscs);
            RebindMisc(gameComponent.questionUIRoot, miscs);
            RebindMisc(Object.context.global.ui.questRoot, miscs);
            
            _stageComponent.AddChild(container);
        }

        /// <summary>
        /// A null root is skipped. Old relations are cleared so the previous parent's size relation
        /// cannot fight the new one.
        /// </summary>
        private void RebindMisc(GComponent target, GComponent parent)
        {
            if (target == null) return;
            target.size = parent.size;
            parent.AddChild(target);
            target.relations.ClearAll();
            target.AddRelation(parent, RelationType.Size);
        }

        /// <summary>
        /// Fits a 1920x1080 design onto the component. Example at 1200x540: scale=max(1440/1200,
        /// 1080/540)=2, so the sprite stage is drawn at 0.5 as 960x540 at x=(1200-960)/2=120.
        /// </summary>
        private void UpdateViewComponent()
        {
            Vector2 designSize = new Vector2(1920, 1080);
            Vector2 stageSize = new Vector2(1440, 1080);
            Object.context.global.ui.stage.size = stageSize;
            var scaleX = stageSize.x / _stageComponent.width;
            var scaleY = stageSize.y / _stageComponent.height;

            float scale = Mathf.Max(scaleX, scaleY);
            
            
            var gameComponent = Object.context.global.GetComponent<GameComponent>();
            var spriteStage = Object.context.global.ui.parent;
            spriteStage.size = designSize;
            spriteStage.scale = Vector2.one * (1/scale);
            spriteStage.x = (_stageComponent.width - designSize.x * spriteStage.scaleX) / 2;
            spriteStage.y = (_stageComponent.height - designSize.y * spriteStage.scaleY) / 2;

            var stageAspectRatio = (_stageComponent.width / _stageComponent.height);
            var designRatio = designSize.x/ designSize.y;
            
            var miscsSize = designSize;

            // Continuing the example, aspect 2.22 > 1.78 gives a misc size of 2400x1080 and
            // ScaleMatchWidth. A 960x540 component gives 1920x1080 and ScaleMatchHeight.
            if (stageAspectRatio > designRatio)
            {
                miscsSize.y = designSize.y;
                miscsSize.x = miscsSize.y * stageAspectRatio;
                
                _viewLoader.fill = FillType.ScaleMatchWidth;
            }
            else
            {
                miscsSize.x = designSize.x;
                miscsSize.y = miscsSize.x / stageAspectRatio;
                _viewLoader.fill = FillType.ScaleMatchHeight;
            }

            // After RebindMisc this parent is the misc component, scaled so its width maps to the
            // stage width, for example 1200/2400=0.5.
            gameComponent.dialogUIRoot.parent.size = miscsSize;
            gameComponent.dialogUIRoot.parent.scale = Vector2.one * (_stageComponent.width / miscsSize.x);

            _vfxCamera = VeryFS.Framework.Runtime.EffectModule.Instance.VFXRoot.GetComponentInParent<Camera>();
            var rect = _stageComponent.LocalToGlobal(new Rect(0,0,_stageComponent.width,_stageComponent.height));
            // FairyGUI's y axis points down while Camera.pixelRect starts at the bottom, so y is
            // flipped. For example, on a 1080-high screen, y=100 with height 540 becomes 440.
            rect.y = Screen.height - (rect.y + rect.height);
            _vfxCamera.pixelRect = rect;
        }

        /// <summary>
        /// Uses 16-bit RGB565 when the device supports it and the default format otherwise. The new
        /// texture is cleared to transparent by briefly making it active, then the previous active
        /// target is restored.
        /// </summary>
        RenderTexture CreateViewRT(int width, int height, int depth)
        {
            RenderTexture rt = null;
            if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RGB565))
            {
                rt = new RenderTexture(width, height, depth, RenderTextureFormat.RGB565);
            }
            else
            {
                rt = new RenderTexture(width, height, depth);
            }

            var activeRt = RenderTexture.active;
            RenderTexture.active = rt;
            GL.Clear(true, true, Color.clear);
            RenderTexture.active = activeRt;

            return rt;
        }

        /// <summary>
        /// DestroyMethod.None keeps FairyGUI from destroying the shared texture, because Dispose
        /// destroys it explicitly. The fill mode set here is replaced by UpdateViewComponent.
        /// </summary>
        GLoader CreateViewLoader(GComponent parent, RenderTexture target)
        {
            var loader = UIObjectFactory.NewObject(ObjectType.Loader).asLoader;
            loader.texture = new NTexture(target);
            loader.texture.destroyMethod = DestroyMethod.None;
            loader.fill = FillType.ScaleMatchWidth;
            loader.align = AlignType.Center;
            loader.verticalAlign = VertAlignType.Middle;
            parent.AddChild(loader);
            loader.size = parent.size;
            loader.AddRelation(parent, RelationType.Size);

            return loader;
        }

        /// <summary>
        /// Looks in the scene first, then in each sprite in order. The first match wins, and the
        /// result is null if nothing matches.
        /// </summary>
        private Property GetSpriteVariable(Project project,string name)
        {
            var variable = Sprite.GetVariable(project.scene,name);
            if (variable == null)
            {
                var sprites = project.SpriteManager.Sprites;
                for (int i = 0; i < sprites.Length; i++)
                {
                    variable = Sprite.GetVariable(sprites[i].GetObject(), name, false);
                    if (variable != null)
                    {
                        break;
                    }
                }
            }

            return variable;
        }

        /// <summary>
        /// Reports progress 82, lets the runner report from 82 to 90, and returns only after the
        /// runner leaves Loading. A Failed status does not throw here; InitAsync sees the runner is
        /// not Running and fails instead.
        /// </summary>
        private async FSTask LoadProject(string solutionUrl)
        {
            var context = new CreativeProjectRunContext(new CreativeProjectFile())
            {
                mode = "1",
            };
            _context = context;
            
            Project.InitAs(ProjectType.Scratch3D);
            
            VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_TEXT", "加载工程数据...");
            
            var ret = await this.LoadSolution(context,solutionUrl);
            if(!ret)
            {
                Log.Debug($"[StageViewCreative]Load solution url={solutionUrl} failed!");
                throw new Exception("加载舞台失败,url=" + solutionUrl);
            }
            VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", 82);
            
            // Starts the project whose uuid matches the solution's init entry, or project 0 if
            // none matches.
            var projectIndex = context.solution.projects.FindIndex(x =>
                x.uuid == context.solution.init);
            if (-1 == projectIndex)
            {
                projectIndex = 0;
            }

            var facade = VeryFacade.Instance;
            ProjectRunner.Instance.Status = RunnerStatus.Loading;
            ProjectRunner.Instance.StartSolution("Hetu.IDE.CMD_OPEN_CREATIVESTAGE", RunCreativeProjectParameter.FromContext(context, projectIndex).SetStartProgress(82).SetEndProgress(90));
            
            //转圈etc
            while (ProjectRunner.Instance.Status == RunnerStatus.Loading)
            {
                // Polls once per frame until StartSolution moves the runner out of Loading.
                await new WaitForEndOfFrame().AsTask();
            }

            if (ProjectRunner.Instance.Status != RunnerStatus.Failed)
            {
                // Sends the run result and its context as a notification whenever the project
                // ends.
                ProjectRunner.Instance.OnProjectEndRun = (error, context2) =>
                {
                    facade.SendNotification("EVT_MAGIC_PYTHON_NOTICE_RESULT", new object[] { error, context2 }, null);
                };
                this.InitViewComponent();
                this.UpdateViewComponent();
                
                Object.context.global.ui.SetViewport(_stageComponent);
            }
        }
            
        /// <summary>
        /// Downloads the solution file and decodes it into context. A download or decode failure
        /// shows a retry box; answer 1 retries recursively, and anything else returns false.
        /// </summary>
        private async VeryFS.Utilities.Async.FSTask<bool> LoadSolution(CreativeProjectRunContext context,string solutionUrl)
        {
            Log.Debug($"[StageViewCreative]Load solution from url={solutionUrl}");

            var storage = await CloudStorage.Instance.GetOrCreate<CloudFile>(solutionUrl, "").SetType(CloudFile.Type.Solution).SetCheckVersion(false).LoadFromCloud();
            var cloudFile = storage as CloudFile;
            storage = null;
            if (cloudFile.state == StorageState.Unavailable)
            {
                Debug.Log("[StageViewCreative] LoadSolution failed, solution is not valid");

                // 拉仓库失败的情况下，提供重试的处理,2021.05.17
                var result = await UIModule.MsgBox("加载失败", "拉取解决方案失败，是否重试？", 
                    MsgBoxType.Retry);
                if (result == 1)
                {
                    var ret = await this.LoadSolution(context, solutionUrl);
                    return ret;
                }
                else
                {
                    return false;
                }
            }
            Log.Debug($"[StageViewCreative]Load solution from url={solutionUrl} success!");
            var solutionBuffer = cloudFile.file.GetBytes();

            Log.Debug($"[StageViewCreative]Load solution get bytes");
            // A failed decode leaves its reason in CreativeSolutionLoader.LastError, which is
            // shown in the retry box below.
            var ret1 = await Hetu.IDE.CreativeSolutionLoader.Load(solutionBuffer, context);
            Log.Debug($"[StageViewCreative]CreativeSolutionLoader load result={ret1}");
            if (ret1)
            {
                // The project type is set only after a successful decode, so a failed load never
                // marks the context as Scratch3D.
                context.SetProjectType(Hetu.IDE.ProjectType.Scratch3D);
                return true;
            }
            
            int retryResult = await UIModule.MsgBox("加载失败", Hetu.IDE.CreativeSolutionLoader.LastError,
                MsgBoxType.Retry);
            if (retryResult == 1)
            {
                var ret = await this.LoadSolution(context, solutionUrl);
                return ret;
            }
            
            return false;
            
        }

        /// <summary>
        /// Picks the short side from the quality level and derives the long side from the design
        /// aspect ratio. For example, quality 1 on a 1440-high screen gives 1080 and
        /// 1920/1080*1080=1920. Unhandled quality levels keep 1080.
        /// </summary>
        Vector2Int StageSizeFromSettings(int designWidth, int designHeight)
        {
            var qualitySetting = MonoSingleton<CreationQualitySettings>.Instance.Current;
            var nativeResolution = new Vector2Int(Screen.currentResolution.width, Screen.currentResolution.height);
            
            var shortWidth = designHeight;
            var longWidth = designWidth;
            switch (qualitySetting.Quality)
            {
                case 1:
                    shortWidth = nativeResolution.y > 1080 ? 1080 : 720;
                    break;
                case 0:
                    if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
                    {
                        shortWidth = 540;
                    }
                    else
                    {
                        shortWidth = nativeResolution.y > 1080 ? 720 : 540;
                    }
                    break;
            }
            // Truncating the cast can drop a fraction of a pixel, for example 1.777…*720 becomes
            // 1280.
            longWidth = (int)((float)designWidth / (float)designHeight * shortWidth);
            return new Vector2Int(longWidth, shortWidth);
        }
    }
}
