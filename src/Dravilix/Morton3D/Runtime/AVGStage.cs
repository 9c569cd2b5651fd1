/*
 * A singleton stage that owns three FairyGUI layers, a name-keyed registry of stage elements, and
 * the behaviour-tree runners that drive scripted scenes. Intialize must run before the layer
 * methods are used: it derives the global design scale and binds the dialogue UI, background
 * capture and layer components from the given root component. Each frame, UpdateRunners advances
 * the main runner and then every event runner, while broadcast methods walk the registry and act
 * on elements of a given kind (H5, AIGC H5, audio). Fades run either as a fade action in a fresh
 * event runner or through a temporary transition element pumped frame by frame. DisposeAll tears
 * down dialogue, capture, elements, runners and the screenshot loader together.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using VeryFS.Utilities.Async;
using VeryFS.Framework.Runtime;
using FairyGUI;
using VeryFS.BehaviorTree.Runtime;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Runtime
{
    public class AVGStage : EventDispatcher
    {
        private const string TAG = "[AVGStage]";
        /// <summary>
        /// Created lazily on first access to Instance; the private constructor means this is the
        /// only instance.
        /// </summary>
        private static AVGStage s_instance = null;
        public static AVGStage Instance {
            get
            {
                if ( s_instance == null ) s_instance = new AVGStage();
                return s_instance;
            }
        }

        /// <summary>
        /// Layer constants index _layers, so they must match the order of layerNames in Intialize:
        /// "default" is 0, "overlay" is 1 and "gui" is 2.
        /// </summary>
        public const int LayerDefault = 0;
        public const int LayerOverlay = 1;
        public const int LayerGUI = 2;

        readonly GComponent[] _layers = new GComponent[3];

        public bool SupportTransition ;	// IOS 和 Android 下面，过度
        public DialogueUI dialogue;

        public BackgroundCapture backgroundCapture;

        // 最基的设计尺寸
        public const float DesignWidth2 = 1920f;
        public const float DesignHeight2 = 1080f;
        public static float DesignWidth = 1334f;
        public static float DesignHeight = 750f;
        /// <summary>
        /// Computed once when the type initializes, from the initial 1334x750, giving (667, 375);
        /// later changes to DesignWidth or DesignHeight do not update it.
        /// </summary>
        public static Vector2 DesignCenter = new Vector2(DesignWidth * 0.5f, DesignHeight * 0.5f);
        public static float DesignScale = 1.0f;
        /// <summary>
        /// Set by Intialize to 1 / DesignScale, for converting screen sizes back into design units.
        /// </summary>
        public static float DeisgnScaleInv = 1.0f;

        public GLoader ScreenShotLoader { get => _screenShotLoader; }
        private GLoader _screenShotLoader;

        public BehaviorTreeRunner Runner { get => _treeRunner; }

        /// <summary>
        /// The new runner goes into the side list, not eventRunners, so it is not updated until the
        /// next UpdateRunners merges it. This keeps eventRunners from changing while UpdateRunners
        /// is enumerating it with foreach, even when the runner is requested from inside another
        /// runner's update.
        /// </summary>
        public BehaviorTreeRunner PrepareEventRunner() { 
            BehaviorTreeRunner runner = new BehaviorTreeRunner();
            _addonEventRunners.Add(runner);
            return runner;
        }

        private BehaviorTreeRunner _treeRunner = new BehaviorTreeRunner();
        /// <summary>
        /// Runners that UpdateRunners updates every frame; finished runners stay in the list until
        /// CleanupRunnersStack clears it.
        /// </summary>
        private List<BehaviorTreeRunner> eventRunners = new List<BehaviorTreeRunner>();
        private List<BehaviorTreeRunner> _addonEventRunners = new List<BehaviorTreeRunner>();
        private readonly Dictionary<string, StageElement> _elements = new Dictionary<string, StageElement>();

        public bool PauseTreeRunner = false;
        private AVGStage()
        {
        }

        /// <summary>
        /// Clears the stacks of the main runner and the merged event runners. Runners still waiting
        /// in _addonEventRunners are only dropped from the list.
        /// </summary>
        public void CleanupRunnersStack()
        {
            Runner.ClearStack();
            foreach (var eventRunner in eventRunners)
            {
                eventRunner.ClearStack();
            }
            _addonEventRunners.Clear();
            eventRunners.Clear();
        }

        /// <summary>
        /// Only merged runners are checked, so a runner created by PrepareEventRunner since the
        /// last UpdateRunners is not counted.
        /// </summary>
        public bool ExistEventRunning()
        {
            for( int i = 0;i < eventRunners.Count; i++)
            {
                if ( eventRunners[i].isRunning )
                {
                    return true;
                }
            }
            return false;
        }

        public void Intialize(GComponent com)
        {
            // In sub-window mode the scale fits 1334x750 inside the sub-window root. With a wider
            // root it is limited by height, otherwise by width. Example: an 800x600 root has
            // aspect 1.33, below 1334/750 ≈ 1.78, so DesignScale = 800/1334 ≈ 0.60.
            if ( UIModule.IsSubWindowMode){
                float designAspectRatio = DesignWidth / DesignHeight;

                // 计算窗口的宽高比
                float windowAspectRatio = (float)((GObject)UIModule.SubwindowRoot).width / (float)((GObject)UIModule.SubwindowRoot).height;
                // 判断哪个方向能够限制缩放比例
                if (windowAspectRatio > designAspectRatio)
                {
                    DesignScale = (float)((GObject)UIModule.SubwindowRoot).height / (float)DesignHeight;
                }
                else
                {
                    // 按宽度进行缩放
                    DesignScale = (float)((GObject)UIModule.SubwindowRoot).width / (float)DesignWidth;
                }

            }
            else
            {
                // Full-screen mode measures the screen in a 1080-tall view and takes the smaller
                // of two ratios. Example: on 2400x1080, heightScale = 1080/750 = 1.44, viewWidth =
                // 2400, widthScale ≈ 1.80, so DesignScale = 1.44. On a 4:3 screen, viewWidth =
                // 1440 and widthScale ≈ 1.08 is used instead.
                float heightScale = DesignHeight2 / DesignHeight;
                float viewWidth = DesignHeight2 * (float)Screen.width / (float)Screen.height;
                float widthScale = viewWidth / DesignWidth;

                DesignScale = Mathf.Min(heightScale, widthScale);
            }

            DeisgnScaleInv = 1.0f / DesignScale;

            MortonLog.Info("({0},{1}) Design:({2},{3}) Scale:{4}", GRoot.inst.width, GRoot.inst.height, DesignWidth, DesignHeight, DesignScale);


            dialogue = new DialogueUI(com.GetChild("dialogue").asCom);

            backgroundCapture = new BackgroundCapture(com);

            // Array position becomes the layer index, matching LayerDefault, LayerOverlay and
            // LayerGUI.
            var layerNames = new[] { "default", "overlay","gui"};

            for (var i = 0;i< layerNames.Length; i++)
            {
                var layerName = layerNames[i];
                var layer = com.GetChild(layerName).asCom;
                _layers[i] = layer;
            }
        }

        internal void InternalAddToGUILayer(GUIElement element)
        {
            // element.layer is used as a raw index into _layers, with no range check.
            _layers[element.layer].AddChild(element.go);
        }

        /// <summary>
        /// Out-of-range indices are ignored. Relations on each child are cleared before the
        /// children are removed, so removed objects stay unlinked from the objects they were
        /// related to.
        /// </summary>
        public void ClearGUILayer(int nLayer)
        {
            if(nLayer >= 0 && nLayer < _layers.Length)
            {
                GComponent layer = _layers[nLayer];
                for(int i = 0;i < layer.numChildren; i++)
                {
                    var child = layer.GetChildAt(i);

                    child.relations?.ClearAll();
                }
                layer.RemoveChildren();
            }
        }

        public void HideGUILayer(int nLayer)
        {
            if(nLayer >= 0 && nLayer < _layers.Length )
            {
                _layers[nLayer].visible = false;
            }

        }

        public void ShowGUILayer(int nLayer)
        {
            if(nLayer >= 0 && nLayer < _layers.Length )
            {
                _layers[nLayer].visible = true;
            }
        }

        public void MoveH5ElementToFront()
        {
            foreach( var kvp in _elements)
            {
                var element = kvp.Value as H5Element;
                if ( element != null )
                {
                    element.MoveToFront();
                }
            }
        }

        /// <summary>
        /// Only H5 elements that are currently on stage get the pause or resume call.
        /// </summary>
        public void OnApplicationPaused(bool paused)
        {
            Debug.Log("[AVGStage] OnApplicationPaused " + paused.ToString());
            foreach ( var kvp in _elements)
            {
                var element = kvp.Value as H5Element;
                if ( element != null )
                {
                    if ( element.IsOnStage )
                    {
                        element.OnApplicationPaused(paused);
                    }
                }
            }

            // On resume, and only in the offline build, a lock-screen notification is sent when
            // the course proxy holds lock-screen data with a positive unitId.
            if(!paused)
            {
                if(AppDefines.IsOfflineVersion)
                {
                    var proxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                    if(proxy.lockScreenData.unitId > 0)
                        VeryFacade.Instance.SendNotification("CMD_LOCK_SCREEN", null, null);
                }
            }
        }

        /// <summary>
        /// Returns at once when no transition element is registered. The lookup passes false, so a
        /// missing element is not logged. It awaits the screen capture, unlike the fire-and-forget
        /// variant below.
        /// </summary>
        public async FSTask PrepareTexture4TransitionAsync(object context)
        {
            var element = GetElement("TransitionElement", false) as TransitionElement;
            if ( element == null )
            {
                return;
            }
            await element.CaptureScreen(context);
        }
        public async void PrepareTexture4Transition(object context) {
            var element = GetElement("TransitionElement",false) as TransitionElement;
            if ( element == null )
            {
                return;
            }

            await element.CaptureScreen(context);
        }

        /// <summary>
        /// Returns null for an unknown name and, unless showError is false, logs it.
        /// </summary>
        public StageElement GetElement(string name, bool showError = true)
        {
            if ( !_elements.TryGetValue(name, out var element))
            {
                if(showError) MortonLog.Info("stage error: {0} is not exists in the stage", name);
                return null;
            }
            return element;
        }

        /// <summary>
        /// Names are unique keys: the first element registered under a name wins, and a later one
        /// with the same name is logged and not added.
        /// </summary>
        public void AddElement(StageElement element)
        {
            if ( _elements.TryGetValue(element.name, out var oldElement))
            {
                MortonLog.Info("stage add displayable error: {0} is  exists in the stage", element.name);
                return ;
            }
            _elements.Add(element.name, element);
        }


        public static bool EnableDisplayableLoadUnload = true;

        public static bool EnableDynamicLoadSound = true;

        public void RemoveH5Elements()
        {
            foreach( var kvp in _elements)
            {
                var element = kvp.Value as H5Element;
                if ( element != null )
                {
                    element.RemoveFromStage();
                }
            }
        }

        /// <summary>
        /// When false, DisposeAll leaves the screenshot loader in place so it can outlive the rest
        /// of the stage.
        /// </summary>
        public bool disposeScreenShot = true;
        /// <summary>
        /// Only the default GUI layer is emptied here; the overlay and gui layers keep their
        /// children.
        /// </summary>
        public void DisposeAll() {

            dialogue?.Dispose();

            backgroundCapture?.Dispose();
            backgroundCapture = null;

            ClearGUILayer(LayerDefault);

            foreach (var element in _elements)
            {
                element.Value.Dispose();
            }
            _elements.Clear();
            CleanupRunnersStack();

            if (disposeScreenShot)
                DisposeScreenShot();
        }

        /// <summary>
        /// While PauseTreeRunner is set, runners are frozen unless a fade is in progress, so a
        /// running transition can still finish during a lock screen.
        /// </summary>
        public void UpdateRunners() {

            if (PauseTreeRunner && !IsFading())
            {
                return;
            }

            _treeRunner.Update();
            
            // Runners created since the last frame are merged before the loop, so they first
            // update one frame after they were created.
            if ( _addonEventRunners.Count > 0)
            {
                eventRunners.AddRange(_addonEventRunners);
                _addonEventRunners.Clear();
            }

            if ( eventRunners.Count > 0 ) 
            {
                foreach ( var eventRunner in eventRunners )
                {
                    eventRunner.Update();
                }
            }
        }

        /// <summary>
        /// Does nothing unless transitions are supported or force is true. The previous loader is
        /// disposed and replaced before the capture begins.
        /// </summary>
        public async FSTask CaptureScreenShot(bool bottom = true, bool force = false) {

            if (force == false && !SupportTransition) return;

            _screenShotLoader?.Dispose();
            _screenShotLoader = UIObjectFactory.NewObject(ObjectType.Loader).asLoader;
            _screenShotLoader.fill = FillType.ScaleFree;

            // Waits until the end of the frame so the capture reads the fully rendered frame, not
            // a partly drawn back buffer.
            await new WaitForEndOfFrame().AsTask();

            var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;

            Texture2D tex = null;

            Resources.UnloadUnusedAssets();
            GC.Collect();

            // The web-view path uses ScreenCapture, which returns its own texture. The other path
            // reads the full screen into an RGB24 texture, compresses it at high quality and calls
            // Apply to upload it to the GPU.
            if ( courseProxy.UseWebView ) {
                tex = ScreenCapture.CaptureScreenshotAsTexture();
            }
            else
            {
                int width = Screen.width;
                int height = Screen.height;

                tex = new Texture2D(width, height, TextureFormat.RGB24, false);
                tex.ReadPixels(new Rect(0, 0, width, height), 0, 0, false);
                tex.Compress(true);
                tex.Apply();
            }

            if (tex != null)
            {
                _screenShotLoader.texture = new NTexture(tex);
            }

            // bottom inserts the screenshot at child index 0 of the gui layer, behind existing GUI
            // children. Otherwise it goes on top of them.
            if ( bottom )
            {
                _layers[LayerGUI].AddChildAt(_screenShotLoader, 0);
            }
            else
            {
                _layers[LayerGUI].AddChild(_screenShotLoader);
            }
            _screenShotLoader.MakeFullScreen();
        }

        /// <summary>
        /// Disposes the loader's texture as well as the loader, and nulls the field so a second
        /// call does nothing.
        /// </summary>
        public void DisposeScreenShot()
        {
            if ( _screenShotLoader != null )
            {
                _screenShotLoader.texture?.Dispose();
                _screenShotLoader.Dispose();
                _screenShotLoader = null;
            }
        }
        /// <summary>
        /// The lock flag both pauses the tree runners (see UpdateRunners) and pauses or resumes the
        /// dialogue audio and every audio element.
        /// </summary>
        public void HandleLockScreen() {
            var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            int val = courseProxy.lockScreenData.LockScreen?1:0;
            PauseTreeRunner = val == 1;
            if (val == 1) {
                if (dialogue != null) {
                    dialogue.PauseAudio();
                }
                PauseAudioElements();
            } else {
                if (dialogue != null) {
                    dialogue.ResumeAudio();
                }
                ResumeAudioElements();
            }
        }

        /// <summary>
        /// A no-op without transition support. With a background capture, a one-action fade tree
        /// runs in a new event runner and this awaits until that runner stops. It relies on
        /// UpdateRunners being called each frame to advance it.
        /// </summary>
        public async FSTask DoFade(bool fadeOut,object context = null, float duration = 0.5f) {
            if (SupportTransition) {
                if (backgroundCapture != null) {
                    BehaviorTreeBuilder sequenceBuilder =
                        new BehaviorTreeBuilder("BehaviorTree");
                    if (fadeOut) {
                        sequenceBuilder.Do(new FadeOutAction(context, duration, 0f));
                    } else {
                        // Fade-in passes a null context and 0.1 as the third argument, where
                        // fade-out passes context and 0.
                        sequenceBuilder.Do(new FadeInAction(null, duration,0.1f));
                    }
                    var tree = sequenceBuilder.Build();
                    var runner = PrepareEventRunner();
                    runner.PushTree(tree);
                    await FSTask.When(()=>!runner.isRunning);
                } else {
                    await FadeNotInClass(fadeOut, context, duration);
                }
            }
        }

        /// <summary>
        /// Runs only without a background capture. It registers a temporary transition element, and
        /// on fade-out captures the screen into it first, since the capture looks the element up by
        /// name.
        /// </summary>
        private async FSTask FadeNotInClass(bool fadeOut, object context = null, float duration = 0.5f) {
            bool completed = false;
            if (backgroundCapture != null) return;
            var element = new TransitionElement();
            AddElement(element);

            if (fadeOut) {
                await PrepareTexture4TransitionAsync(context);
            }

            element.AddToStage();

            if ( fadeOut )
            {
                element.FadeOut(duration, () => { completed = true; }, 0.0f);
            }
            else
            {
                element.FadeIn(duration, () => { completed = true; },0.0f);
            }
            // Nothing else updates this element here, so every registered element is pumped each
            // frame until the fade callback sets completed.
            while(!completed)
            {
                UpdateElements();

                await new WaitForEndOfFrame().AsTask();
            }

            // Removes by the literal key, so this unregisters the element only if it was added
            // under the name "TransitionElement".
            _elements.Remove("TransitionElement");
            element.Dispose();
        }

        /// <summary>
        /// True only while transitions are supported and a registered transition element reports it
        /// is not completed. The lookup logs when the element is absent.
        /// </summary>
        public bool IsFading()
        {
            if ( !SupportTransition ) {
                Debug.Log("[AVGStage]IsFading, support=false");
                return false;
            }

            var element = (GetElement("TransitionElement"))as TransitionElement;
            if ( element == null ) {
                Debug.Log("[AVGStage]IsFading, element=null");
                return false;
            }

            return !element.IsCompleted ;
        }

        public bool IsMobileFading() {
            return Application.isMobilePlatform ? IsFading() : false;
        }

        /// <summary>
        /// On mobile, waits one frame so a just-started fade can register, then waits until it
        /// completes. On other platforms it returns at once.
        /// </summary>
        public async FSTask WaitMobileFading() {
            if (Application.isMobilePlatform) {
                await new WaitForEndOfFrame().AsTask();
                await FSTask.When(()=>!IsMobileFading());
            }
        }

        public void UpdateElements() {
            foreach (var element in _elements) element.Value.OnUpdate();
        }

        /// <summary>
        /// The dialogue channel is unpaused before being stopped, so it does not stay paused for
        /// later sounds.
        /// </summary>
        public void StopAudioElements() {
            foreach (var element in _elements) {
                if (element.Value is AudioElement) {
                    (element.Value as AudioElement).Stop();
                }
            }
            AudioModule.PauseSoundChannel(AudioChannel.Dialogue, false);
            AudioModule.StopSoundChannel(AudioChannel.Dialogue);
        }

        /// <summary>
        /// With musicOnly true, the audio elements are left alone and only the dialogue channel is
        /// paused.
        /// </summary>
        public void PauseAudioElements(bool musicOnly = false) {

            if ( !musicOnly )
            {
                foreach (var element in _elements) {
                    if (element.Value is AudioElement) {
                        (element.Value as AudioElement).Pause();
                    }
                }
            }
            AudioModule.PauseSoundChannel(AudioChannel.Dialogue, true);
        }

        /// <summary>
        /// Mirrors PauseAudioElements: with musicOnly true, only the dialogue channel is unpaused.
        /// </summary>
        public void ResumeAudioElements(bool musicOnly = false) {

            if ( !musicOnly )
            {
                foreach (var element in _elements) {
                    if (element.Value is AudioElement) {
                        (element.Value as AudioElement).Resume();
                    }
                }
            }
            AudioModule.PauseSoundChannel(AudioChannel.Dialogue, false);
        }

        /// <summary>
        /// Only AIGC H5 elements are notified; other elements are skipped by the cast.
        /// </summary>
        public void UpdateAIGCH5ElementsServicePort(int port) {
            foreach (var element in _elements) {
                var aigcelement = element.Value as AIGCH5Element;
                if (aigcelement != null) {
                    aigcelement?.OnServicePortChanged(port);
                }
            }
        }

        /// <summary>
        /// Covers every H5 element, whether or not it is on stage.
        /// </summary>
        public void SetH5ElementsInputable(bool enable) {
            foreach (var element in _elements) {
                var h5element = element.Value as H5Element;
                if (h5element != null) {
                    h5element?.SetEnableInput(enable);
                }
            }
        }

        /// <summary>
        /// Passes the flag straight to each AIGC H5 element's SetBlur.
        /// </summary>
        public void SetAIGCH5ElementsBlur(bool isInput) {
            foreach (var element in _elements) {
                var aigcelement = element.Value as AIGCH5Element;
                if (aigcelement != null) {
                    aigcelement?.SetBlur(isInput);
                }
            }
        }
    }
}
