/*
 * Shows a stage area inside a FairyGUI component and, in StageViewAvatar, fills it with the
 * player's 3D avatar by rendering a camera into a RenderTexture. AbstractStageView owns the
 * container and the error and initialized flags, and it hooks Update into AppModule.onUpdate from
 * Init until Dispose. Most of its members are virtual no-ops for subclasses. RTTModel owns the
 * RenderTexture and a disabled camera that it renders by hand at most once per frame, and
 * RTTComponent shows that texture through a GLoader or falls back to an avatar icon.
 * StageViewAvatar loads an additive scene and waits for both the scene camera and the avatar's
 * equip event before it calls Init3D and frames the camera.
 */
using System;
using System.IO;
using DG.Tweening;
using FairyGUI;
using Hetu.IDE;
using UnityEngine;
using UnityEngine.SceneManagement;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Holds no data; Init takes it as a parameter, but the shown code never reads it.
    /// </summary>
    public class StageViewInitContext
    {
    }

    public abstract partial class AbstractStageView
    {
        public const string StageInputArea = "StageInputArea";
        public const string AnswerInputArea = "AnswerInputArea";
        /// <summary>
        /// GetMask returns a bit mask for culling, unlike NameToLayer further down, which returns a
        /// layer index for GameObject.layer.
        /// </summary>
        public static readonly int UILayerMask = LayerMask.GetMask("UI");
        public static readonly int VFXLayerMask = LayerMask.GetMask("VFX");

        /// <summary>
        /// Set once by Dispose; it guards against double disposal and ends the wait loop in
        /// WaitForInitialized.
        /// </summary>
        protected bool disposed;
        protected bool focus;
        /// <summary>
        /// Null before Init and empty after it, and IsNullOrEmpty treats both as no error; any
        /// other value means loading failed.
        /// </summary>
        protected string error;
        protected bool initialized;
        protected bool isRedo;

        protected GComponent container;
        protected bool useDiyKeyboard;

        protected bool useQuickInput;

        protected AbstractStageView(GComponent container)
        {
            this.container = container;
        }

        /// <summary>A hash of the stage's state (size, place, error), to tell whether it changed.</summary>
        public virtual int Hash
        {
            // Reads the container, so calling it after Dispose, which nulls the container, throws.
            get { return (Width, Height, xy.x, xy.y, error, initialized).GetHashCode(); }
        }

        /// <summary>
        /// Width, Height and xy read and write the container directly and hold no copy of their
        /// own.
        /// </summary>
        public float Width
        {
            get => container.width;
            set => container.width = value;
        }

        public float Height
        {
            get => container.height;
            set => container.height = value;
        }

        public Vector2 xy
        {
            get => container.xy;
            set => container.xy = value;
        }

        public string Error => error;

        private StageBoardView boardView;

        /// <summary>The stage's drawing board (its container).</summary>
        public StageBoardView BoardView => boardView ??= new StageBoardView(container);

        /// <summary>True once the workspace has no run going, so it can be stopped.</summary>
        public virtual bool IsWorkspaceCanStop() => !IsRunning;
        public bool Initialized => initialized;
        public virtual bool IsRunning => false;

        /// <summary>
        /// Polls with a short delay until the view is disposed, initialized or has an error; if
        /// Init is never called and no error is set, it waits until Dispose. Disposal without an
        /// error returns silently.
        /// </summary>
        public async FSTask WaitForInitialized()
        {
            while (!disposed && !initialized && string.IsNullOrEmpty(error))
            {
                await FSTask.Delay(1);
            }

            if (!string.IsNullOrEmpty(error))
            {
                // On failure the error is logged and a message box is shown and awaited before the
                // task completes.
                HotLog.Debug($"[{GetType().Name}]" + "舞台区加载失败,Error=" + error);
                await UIModule.MsgBox("提示", "舞台区加载失败！");
            }
        }

        /// <summary>
        /// Resets the state for a new load; initialized stays false until a subclass sets it.
        /// </summary>
        public virtual void Init(StageViewInitContext context)
        {
            error = string.Empty;
            initialized = false;
            isRedo = false;
            // Removing before adding keeps a single Update subscription even when Init runs more
            // than once.
            AppModule.onUpdate -= Update;
            AppModule.onUpdate += Update;
        }

        public virtual void SetUseQuickInput(bool useQuickInput)
        {
            this.useQuickInput = useQuickInput;
        }

        public virtual void SetUseDiyKeyboard(bool useDiyKeyboard)
        {
            this.useDiyKeyboard = useDiyKeyboard;
        }

        public virtual void SetTouchKeyState(KeyCode key, bool keyDown)
        {
        }

        public virtual void CloseDiyAndQuickInput()
        {
        }

        public virtual bool DiyInsert(string areaName, string code, string funName)
        {
            return false;
        }

        public virtual void RequestFocus()
        {
            container.RequestFocus();
        }

        public virtual void SetFocus(bool focus)
        {
            this.focus = focus;
        }

        public virtual void InvalidateRect()
        {
        }

        /// <summary>
        /// A non-negative index inserts at that child position, and otherwise the container goes on
        /// top. fullSize copies the target's size once and does not follow later resizes.
        /// </summary>
        public void AttachTo(GComponent target, bool fullSize = true, int index = -1)
        {
            if (index >= 0)
                target.AddChildAt(container, index);
            else
                target.AddChild(container);

            if (fullSize)
                container.size = target.size;
        }

        /// <summary>
        /// Unsubscribes Update before disposing the container so no frame callback touches it.
        /// After this, members that read container throw.
        /// </summary>
        public virtual void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            AppModule.onUpdate -= Update;
            container.Dispose();
            container = null;
        }

        public virtual void Run()
        {
        }

        public virtual void Stop()
        {
        }

        /// <summary>
        /// The base version has nothing to redo and returns null.
        /// </summary>
        public virtual async FSTask<AbstractStageView> Redo()
        {
            return default(AbstractStageView);
        }

        public virtual bool SetVariableValue(string name, string value)
        {
            return false;
        }

        /// <summary>Whether the stage's content has loaded.</summary>
        public bool contentLoaded;

        /// <summary>Whether the stage has a variable of that name.</summary>
        public virtual bool ContainVariable(string name)
        {
            return false;
        }

        /// <summary>Hands the stage's output in as the answer (nothing on a stage without output).</summary>
        public virtual void AnsweringOutput()
        {
        }

        public virtual string GetVariableValue(string name)
        {
            return string.Empty;
        }

        /// <summary>
        /// Runs every frame between Init and Dispose through AppModule.onUpdate.
        /// </summary>
        protected virtual void Update()
        {
        }
    }

    /// <summary>
    /// Saves a camera's settings in PushState and restores them in PopState. There is no stack, so
    /// a second PushState overwrites the first snapshot.
    /// </summary>
    public class CameraState
    {
        private bool ortho;
        private float orthoSize;
        private Rect rect;

        private RenderTexture rt;

        public readonly Camera camera;

        public CameraState(Camera camera)
        {
            this.camera = camera;
        }

        /// <summary>
        /// Holds the mask saved by PushState; PushState then sets the camera's mask to 0.
        /// </summary>
        public int cullingMask { get; private set; }

        public virtual void PushState()
        {
            if (null != camera)
            {
                cullingMask = camera.cullingMask;
                ortho = camera.orthographic;
                orthoSize = camera.orthographicSize;
                rect = camera.rect;
                rt = camera.targetTexture;
                // With a culling mask of 0 the camera draws nothing until PopState restores the
                // saved mask.
                camera.cullingMask = 0;
            }
        }

        public virtual void PopState()
        {
            if (null != camera)
            {
                camera.cullingMask = cullingMask;
                camera.orthographic = ortho;
                camera.orthographicSize = orthoSize;
                camera.rect = rect;
                camera.targetTexture = rt;
            }
        }

        /// <summary>
        /// Unlike PushState and PopState, this does not check camera for null. The rect is in
        /// normalized viewport units with the origin at the bottom left, so it covers a small
        /// region at the left edge near the top.
        /// </summary>
        public virtual void BeforeLoad()
        {
            camera.orthographic = true;
            camera.orthographicSize = 1.8f;
            camera.rect = new Rect(0, 0.6666667f, 0.2083333f, 0.2777778f);
        }

        /// <summary>
        /// Restores only projection, size and rect from the last PushState; without a prior
        /// PushState the fields hold their defaults (perspective, size 0, empty rect).
        /// </summary>
        public virtual void AfterLoad()
        {
            camera.orthographic = ortho;
            camera.orthographicSize = orthoSize;
            camera.rect = rect;
        }
    }

    /// <summary>
    /// Shows an RTTModel's RenderTexture in a GLoader, or the user's avatar icon when no 3D model
    /// can be shown.
    /// </summary>
    internal class RTTComponent
    {
        private GLoader _loader;
        private RTTModel _rttModel;
        private Player3DProxy _player3dProxy;
        public Action OnModelPrepareFinished;


        /// <summary>
        /// The loader scales to the parent's height and centres the image; the Player3DProxy is
        /// looked up once here and reused.
        /// </summary>
        public RTTComponent()
        {
            _loader = UIObjectFactory.NewObject(ObjectType.Loader).asLoader;
            _loader.fill = FillType.ScaleMatchHeight;
            _loader.align = AlignType.Center;
            _loader.verticalAlign = VertAlignType.Middle;
            _loader.name = "RTTComponentViewer";
            _player3dProxy = VeryFacade.Instance.RetrieveProxy("Player3DProxy") as Player3DProxy;
        }

        public GObject ui => _loader;

        public bool IsVisible => _loader.visible;

        public bool IsPaused { get; set; }

        /// <summary>
        /// When checkWhiteList is true and the player is not whitelisted, only the icon is shown
        /// and the model is never bound. Binding the same model again changes nothing, and binding
        /// a new one unhooks the old one's event first.
        /// </summary>
        public void BindRTTModel(RTTModel model, bool checkWhiteList = true)
        {
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            // Uses the child avatar when it is non-empty, and otherwise the default head icon.
            var avatarIcon = !string.IsNullOrEmpty(appProxy.UserInfo?.childAvatar)
                ? appProxy.UserInfo?.childAvatar
                : appProxy.DefaultHeadIcon;
            if (!_player3dProxy.IsInWhiteList && checkWhiteList)
            {
                _loader.url = avatarIcon;
                _loader.fill = FillType.None;
            }
            else
            {
                _loader.fill = FillType.ScaleMatchHeight;
                if (_rttModel != model)
                {
                    if (null != _rttModel)
                        _rttModel.OnModelPrepared -= OnModelPrepared;
                    // DestroyMethod.None keeps the loader from destroying the RenderTexture, which
                    // the RTTModel owns and destroys in its own Dispose.
                    _loader.texture = new NTexture(model.rtt);
                    _loader.texture.destroyMethod = DestroyMethod.None;
                    _rttModel = model;
                    _rttModel.OnModelPrepared += OnModelPrepared;
                    // The prepared event may already have fired before binding, so a model that is
                    // already present is handled right away.
                    if (_rttModel.hasModel)
                        OnModelPrepared();
                }
            }
        }

        /// <summary>
        /// The size relation makes the loader follow later parent resizes; an index of -1 appends
        /// it on top.
        /// </summary>
        public void AddAsChild(GComponent parent, int index = -1)
        {
            _loader.size = parent.size;
            _loader.AddRelation(parent, RelationType.Size);
            if (index == -1)
                parent.AddChild(_loader);
            else
                parent.AddChildAt(_loader, index);
        }

        public void SetVisible(bool visible)
        {
            _loader.visible = visible;
        }

        public void AlignWith(GObject obj)
        {
            _loader.xy = obj.xy;
            _loader.size = obj.size;
        }

        /// <summary>
        /// Skips rendering while unbound, paused or hidden; RenderModel renders regardless of pause
        /// or visibility.
        /// </summary>
        public void Update()
        {
            if (null == _rttModel || IsPaused || !_loader.visible) return;
            RenderModel();
        }

        public void RenderModel()
        {
            if (null == _rttModel) return;
            _rttModel.Update();
        }

        /// <summary>
        /// Runs when the model finishes creating. If no usable model came out, it switches to the
        /// icon with no scaling and does not raise OnModelPrepareFinished.
        /// </summary>
        private void OnModelPrepared()
        {
            if (!_rttModel.hasModel)
            {
                var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                var avatarIcon = !string.IsNullOrEmpty(appProxy.UserInfo.childAvatar)
                    ? appProxy.UserInfo.childAvatar
                    : appProxy.DefaultHeadIcon;
                _loader.url = avatarIcon;
                _loader.fill = FillType.None;
                return;
            }

            OnModelPrepareFinished?.Invoke();
        }
    }

    public partial class RTTModel
    {
        /// <summary>
        /// Owns a RenderTexture and a camera that is rendered only on demand into it. The camera
        /// either comes from a copy of the avatar stage made in CreateModel or is supplied through
        /// Init3D.
        /// </summary>
        private const string TAG = "[RTTModel]";
        private GameObject _playerRoot;
        private GameObject _player3DModel;
        private Camera _camera;
        private int _lastUpdateFrame;
        private bool _isCreatingModel;
        private bool _isDisposed;
        private float _viewHeight;

        public RTTModel(int viewWidth, int viewHeight)
        {
            // Low-memory devices get the 16-bit ARGB1555 format with a depth argument of 1, and
            // others get 32-bit ARGB with a 24-bit depth buffer.
            if (DeviceInfo.LowMemoryDevice)
                rtt = new RenderTexture(viewWidth, viewHeight, 1, RenderTextureFormat.ARGB1555);
            else
                rtt = new RenderTexture(viewWidth, viewHeight, 24, RenderTextureFormat.ARGB32);
        }

        public RenderTexture rtt { get; private set; }

        public bool hasModel { get; private set; }

        public Action OnModelPrepared;

        /// <summary>
        /// Async void, so callers cannot await it; completion is reported only through
        /// OnModelPrepared. A player who is not whitelisted returns at once with hasModel false and
        /// no event.
        /// </summary>
        public async void CreateModel()
        {
            hasModel = false;
            var player3dProxy = VeryFacade.Instance.RetrieveProxy("Player3DProxy") as Player3DProxy;

            if (!player3dProxy.IsInWhiteList)
            {
                return;
            }

            // A concurrent creation is waited out frame by frame, so two calls never build at the
            // same time.
            while (_isCreatingModel && !_isDisposed)
                // wait to finished
                await UnityAsyncExtensions.AsTask(new WaitForEndOfFrame());

            try
            {
                // create model
                if (null == _player3DModel && !_isDisposed)
                {
                    _isCreatingModel = true;
                    var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;

                    // If AvatarMgr has no player model yet, one is made only for this copy and
                    // destroyed again further down.
                    var shouldDestroyAvatar = (AvatarMgr.Instance.PlayerModel == null);

                    await UnityAsyncExtensions.AsTask(new WaitForEndOfFrame());

                    var initialized = AvatarMgr.Instance.PlayerModel != null;

                    // Flipped by the model's OnEquipDone event; the loop below waits on it.
                    Action onInitialized = () => { initialized = true; };

                    if (!initialized)
                    {
                        await AvatarMgr.Instance.Init();

                        AvatarMgr.Instance.PlayerModel.OnEquipDone += onInitialized;
						// A user id of -1 initializes the model with no data; otherwise the user's
						// starting avatar is fetched.
						if (appProxy.UserId == -1) 
						{
							AvatarMgr.Instance.PlayerModel.Initialize (null, null);
						}
						else
						{
							await player3dProxy.GetInitAvatar();
						}
					}

                    while (!initialized && !_isDisposed)
                        await UnityAsyncExtensions.AsTask(new WaitForEndOfFrame());

                    // Unhooked once the wait ends, so later equips do not touch this closure.
                    AvatarMgr.Instance.PlayerModel.OnEquipDone -= onInitialized;

					if (!_isDisposed) {
						// Copies the stage object; the model is the first SkinnedMeshRenderer
						// under SpawnPos, and without one SpawnPos itself is used to place the
						// camera.
						_playerRoot = UnityEngine.Object.Instantiate (AvatarMgr.Instance.Stage);
						_player3DModel = _playerRoot.transform.Find ("SpawnPos")
						    .GetComponentInChildren<SkinnedMeshRenderer> ()?.gameObject;
						var baseTransform = null != _player3DModel
							? _player3DModel.transform
							: _playerRoot.transform.Find ("SpawnPos");
						_playerRoot.transform.Find ("ground")?.gameObject.SetActive (false);

						var camera = _playerRoot.transform.Find ("PlayerCamera").GetComponent<Camera> ();
						// Puts the camera 10 units in front of the model, turned back to face it,
						// at a height of 0.8.
						var pos = baseTransform.position +
						          baseTransform.forward * 10;
						_camera = camera;
						_camera.transform.position = new Vector3 (pos.x, 0.8f, pos.z);
						_camera.transform.forward = -baseTransform.forward;
						_camera.rect = new Rect (0, 0, 1, 1);
						// Removed so the copied stage does not add another AudioListener to the
						// scene.
						UnityEngine.Object.Destroy (_camera.GetComponent<AudioListener> ());

						// calculate target position
						var height = UnityEngine.Screen.height * 0.5f * 0.01f;
						var smr = _player3DModel?.GetComponent<SkinnedMeshRenderer> ();
						if (null != smr) {
							// Extents are half the bounds: with extents.y 0.9 the camera y becomes
							// 0.9 + 0.225 + 0.09 = 1.215, and the orthographic size below becomes
							// 0.675.
							height = smr.bounds.extents.y;
							_camera.transform.position =
								new Vector3 (pos.x, height + height / 4 + (height * 0.1f), pos.z);
							// A missing mesh makes the comparison false, so hasModel is true only
							// for a mesh that has vertices.
							hasModel = (smr.sharedMesh?.vertexCount > 0);
						} else {
							hasModel = false;
						}

						camera.orthographic = true;
						camera.orthographicSize = height * 3 / 4;
						camera.targetTexture = rtt;
						// Disabled so it renders only when Update calls Render.
						camera.enabled = false;
					}

					if (shouldDestroyAvatar)
						AvatarMgr.Instance.Destroy ();
                }
            }
            finally
            {
                // Runs even if creation throws. If Dispose happened meanwhile, the copy is
                // destroyed here; otherwise the event fires whenever a model object exists, even
                // if hasModel is false.
                _isCreatingModel = false;
                if (_isDisposed)
                {
                    if (null != _playerRoot)
                    {
                        UnityEngine.Object.Destroy(_playerRoot);
                        _playerRoot = null;
                    }
                }
                else if (null != _player3DModel)
                {
                    OnModelPrepared?.Invoke();
                }
            }
        }

        /// <summary>
        /// Takes a camera and target from outside and marks hasModel true without checking them.
        /// The view height is kept for the framing in SetPerspective and SetOrthograph, which set
        /// position and size afterwards.
        /// </summary>
        public void Init3D(Camera camera, GameObject target, float viewHeight)
        {
            _viewHeight = viewHeight;
            _camera = camera;
            _camera.rect = new Rect(0, 0, 1, 1);
            _player3DModel = target;
            UnityEngine.Object.Destroy(_camera.GetComponent<AudioListener>());

            camera.orthographic = true;
            camera.targetTexture = rtt;
            camera.enabled = false;
            hasModel = true;
        }

        /// <summary>
        /// Swaps the target only; the camera is not reframed until SetPerspective or SetOrthograph
        /// runs.
        /// </summary>
        public void UpdateModel(GameObject go)
        {
            _player3DModel = go;
        }

        /// <summary>
        /// The frame check means several callers in one frame, such as RTTComponent and
        /// StageViewAvatar, trigger a single render.
        /// </summary>
        public void Update()
        {
            if (null != _camera)
            {
                if (_lastUpdateFrame != Time.frameCount)
                {
                    _lastUpdateFrame = Time.frameCount;
                    var prevRT = RenderTexture.active;
                    RenderTexture.active = rtt;
                    // Clears colour and depth to transparent so no earlier frame shows through,
                    // and the active target is restored afterwards.
                    GL.Clear(true, true, Color.clear);
                    _camera.Render();
                    RenderTexture.active = prevRT;
                }
            }
        }

        /// <summary>
        /// Destroys only the texture and the copied stage; a camera or target given through Init3D
        /// is only dropped. Setting _isDisposed lets a running CreateModel stop waiting and clean
        /// up.
        /// </summary>
        public void Dispose()
        {
            if (null != rtt)
            {
                UnityEngine.Object.Destroy(rtt);
                rtt = null;
            }

            if (null != _playerRoot)
            {
                UnityEngine.Object.Destroy(_playerRoot);
                _playerRoot = null;
            }

            _camera = null;

            _isDisposed = true;
        }
    }

    public partial class RTTModel
    {
        /// <summary>
        /// Places the camera so the model's height fills the view minus margins. With _viewHeight
        /// 720 and margin 100, view is 520/720 ≈ 0.722. A 60° field of view gives 43.3°, and a
        /// 1.8-tall model gives distance 0.9 / tan 21.7° ≈ 2.27. The camera's fieldOfView itself is
        /// not changed.
        /// </summary>
        public void SetPerspective(float margin = 30, float offset = 0)
        {
            if (null != _camera && hasModel)
            {
                _camera.orthographic = false;
                var smr = _player3DModel.GetComponent<SkinnedMeshRenderer>();
                Bounds bounds = default;
                if (null != smr)
                {
                    bounds = _player3DModel.GetComponent<SkinnedMeshRenderer>().bounds;
                }
                else
                {
                    // Without a skinned renderer, the bounds are built from the transform: its
                    // position as centre and its local scale as size.
                    var center = _player3DModel.transform.position;
                    var size = _player3DModel.transform.localScale;
                    bounds = new Bounds(center, size);
                }

                var viewHeight = _viewHeight - margin * 2;
                // Margins of half the height or more would leave no room, so 80% of the height is
                // used.
                if (viewHeight <= 0)
                    viewHeight = _viewHeight * 0.8f;
                var view = viewHeight / _viewHeight;
                var fov = _camera.fieldOfView * view;
                var fovRadian = fov * Mathf.Deg2Rad;
                var distance = (bounds.size.y * 0.5f) / Mathf.Tan(fovRadian * 0.5f);
                var pixelUnit = bounds.size.y / _viewHeight;
                // Converts the pixel offset to world units: 1.8 / 720 = 0.0025 per pixel, so an
                // offset of 100 raises the camera by 0.25.
                var offY = offset * pixelUnit;
                _camera.transform.position = bounds.center + Vector3.up * offY +
                                             _player3DModel.transform.forward * distance;
                _camera.transform.forward = -_player3DModel.transform.forward;
            }
        }

        /// <summary>
        /// Same framing with an orthographic camera: a 1.8-tall model and a view of 0.722 give a
        /// size of 0.9 / 0.722 ≈ 1.25, so the model fills about 72% of the height. The camera sits
        /// 10 units in front.
        /// </summary>
        public void SetOrthograph(float margin = 30, float offset = 0)
        {
            if (null != _camera && hasModel)
            {
                _camera.orthographic = true;
                var smr = _player3DModel.GetComponent<SkinnedMeshRenderer>();
                Bounds bounds = default;
                if (null != smr)
                {
                    bounds = _player3DModel.GetComponent<SkinnedMeshRenderer>().bounds;
                }
                else
                {
                    var center = _player3DModel.transform.position;
                    var size = _player3DModel.transform.localScale;
                    bounds = new Bounds(center, size);
                }

                var viewHeight = _viewHeight - margin * 2;
                if (viewHeight <= 0)
                    viewHeight = _viewHeight * 0.8f;
                var view = viewHeight / _viewHeight;
                var pixelUnit = bounds.size.y / _viewHeight;
                var offY = offset * pixelUnit;
                _camera.orthographicSize = (bounds.size.y * 0.5f) / view;
                _camera.transform.position =
                    bounds.center + Vector3.up * offY + _player3DModel.transform.forward * 10;
                _camera.transform.forward = -_player3DModel.transform.forward;
            }
        }
    }

    /// <summary>
    /// Shows the player's avatar inside an additively loaded 3D scene, rendered to texture and
    /// displayed in the stage container.
    /// </summary>
    public class StageViewAvatar : AbstractStageView
    {
        public const float ViewWidth = 960;
        public const float ViewHeight = 720;

        public const string TAG = "[StageViewAvatar]";
        public const string SceneName = "avatarstage/prepy/scenes/prepy";

        public const string AvatarPlaceName = "AvatarPlace";

        /// <summary>
        /// A layer index, used both as the camera's culling layer and for every object moved into
        /// the scene.
        /// </summary>
        public static int Layer3DScene = LayerMask.NameToLayer("3DScene");

        private RTTComponent _rttComponent;
        private RTTModel _rttModel;
        private SceneLoader _sceneLoader;

        private bool _perspective;
        private Camera _camera;
        private Player3DModel _player3DModel;

        private bool _avatarReady;

        private float _viewWidth;
        private float _viewHeight;
        private bool _lowMemory;

        /// <summary>
        /// A device counts as low quality when it is low on memory or the detector reports
        /// BasicQuality. Such devices render at 360 high instead of 720, with the width kept at
        /// 4:3, giving 480 instead of 960.
        /// </summary>
        public StageViewAvatar(bool perspective = true) : base(UIObjectFactory.NewObject(ObjectType.Component)
            .asCom)
        {
            _perspective = perspective;
            var deviceLowQuality = DeviceInfo.LowMemoryDevice;
            if (!deviceLowQuality && null != CreationQualitySettings.Instance.QualityDetector)
                deviceLowQuality = CreationQualitySettings.Instance.QualityDetector() ==
                                   Hetu.IDE.MobileDevicePerformance.BasicQuality;

            _lowMemory = deviceLowQuality;
            _viewHeight = _lowMemory ? 360 : ViewHeight;
            _viewWidth = 4f / 3f * _viewHeight;
        }

        /// <summary>
        /// A second call only logs. Exceptions here are logged and do not set error, so
        /// WaitForInitialized keeps waiting in that case.
        /// </summary>
        public override void Init(StageViewInitContext context)
        {
            try
            {
                if (initialized)
                {
                    HotLog.Debug($"{TAG}Init is called after already initialized!");
                    return;
                }

                base.Init(context);

                _rttComponent = new RTTComponent();
                // Index 0 puts the render under every other child of the container.
                _rttComponent.AddAsChild(container, 0);
                _rttComponent.AlignWith(container);

                _rttModel = new RTTModel((int)_viewWidth, (int)_viewHeight);
                // Passing false skips the whitelist check, so this view always binds the texture.
                _rttComponent.BindRTTModel(_rttModel, false);
                try
                {
                    _player3DModel = Player3DController.Instance.PlayerModel;
                    _player3DModel.OnEquipDone += HandleAvatarPrepared;
                }
                catch (Exception e)
                {
                    HotLog.Debug($"{TAG}Load player failed, error={e}");
                }

                LoadScene();
                // Covers the case where both the camera and the avatar are already ready;
                // otherwise the scene callback or the equip handler completes the init.
                CheckAllInitialized();
            }
            catch (Exception e)
            {
                HotLog.Debug($"{TAG}Init error={e}");
            }
        }

        /// <summary>
        /// Releases the scene loader, destroys the render texture, unhooks the equip handler and
        /// destroys the controller's model. It unloads the scene by the last segment of SceneName,
        /// then lets the base class unhook Update and dispose the container.
        /// </summary>
        public override void Dispose()
        {
            if (disposed)
                return;
            _sceneLoader?.Release();
            _sceneLoader = null;
            _rttModel?.Dispose();
            _rttModel = null;
            if (_player3DModel != null)
            {
                _player3DModel.OnEquipDone -= HandleAvatarPrepared;
                Player3DController.Instance.Destroy();
                _player3DModel = null;
            }

            UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(Path.GetFileName(SceneName));

            base.Dispose();
        }

        /// <summary>
        /// Renders only after init, when both the camera and the avatar are in place.
        /// </summary>
        protected override void Update()
        {
            if (initialized && _rttModel != null)
            {
                _rttModel.Update();
            }
        }

        /// <summary>
        /// The first equip marks the avatar ready and plays the greeting once. Every equip puts the
        /// model on the 3DScene layer again so newly equipped parts show in the camera, whose
        /// culling mask is that layer.
        /// </summary>
        private void HandleAvatarPrepared()
        {
            if (!_avatarReady)
            {
                _avatarReady = true;
                CheckAllInitialized();
                _player3DModel.PlayAnimation("hello");
            }
            SetLayerRecursive(_player3DModel.gameObject, Layer3DScene);
        }

        /// <summary>
        /// On success, and only if the view is still alive, the scene's objects move to the 3DScene
        /// layer and Camera45 is limited to that layer. On failure error is set, which ends
        /// WaitForInitialized with a message.
        /// </summary>
        private void LoadScene()
        {
            _sceneLoader = SceneLoader.StartLoad(SceneName, (succ) =>
            {
                HotLog.Debug($"{TAG} load scene success={succ}");
                if (succ)
                {
                    if (!disposed)
                    {
                        var scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(Path.GetFileName(SceneName));
                        MoveObjectsTo3DLayer(scene);

                        _camera = GameObject.Find("Camera45")?.GetComponent<Camera>();
                        if (null != _camera)
                        {
                            _camera.cullingMask = LayerMask.GetMask("3DScene");
                            UnityEngine.Object.Destroy(_camera.GetComponent<AudioListener>());
                            var bloom = _camera.GetComponent<FastMobileBloom>();
                            // Only a bloom that is already enabled is touched; it is turned off on
                            // low-quality devices.
                            if (null != bloom && bloom.enabled)
                            {
                                bloom.enabled = !_lowMemory;
                            }
                        }

                        CheckAllInitialized();
                    }
                }
                else
                {
                    error = $"load scene {SceneName} failed";
                }
            }, (progress) => { HotLog.Debug($"{TAG}Load scene progress=>{progress}"); }, LoadSceneMode.Additive);
        }

        /// <summary>
        /// May run several times; each run after init moves the avatar to AvatarPlace, if found,
        /// then calls Init3D and reframes the camera again.
        /// </summary>
        private void CheckAllInitialized()
        {
            initialized = !disposed && _avatarReady && null != _camera;

            if (initialized)
            {
                var avatarNode = GameObject.Find(AvatarPlaceName);
                if (null != avatarNode)
                {
                    _player3DModel.gameObject.transform.position = avatarNode.transform.position;
                    _player3DModel.gameObject.transform.rotation = avatarNode.transform.rotation;
                }
                _rttModel.Init3D(_camera, _player3DModel.gameObject, _viewHeight);
                
                UpdateCamera();
            }
        }

        private void UpdateCamera()
        {
            // Scales the margin with the view: 100 at 720 and 50 at 360, so view = 520/720 =
            // 260/360 and the framing stays the same.
            var margin = 100.0f * (_viewHeight / ViewHeight);
            var offset = margin;
            if (_perspective)
            {
                _rttModel.SetPerspective(margin, offset);
            }
            else
            {
                _rttModel.SetOrthograph(margin, offset);
            }
        }

        /// <summary>
        /// Scenes that are invalid or not loaded are skipped.
        /// </summary>
        private void MoveObjectsTo3DLayer(UnityEngine.SceneManagement.Scene scene)
        {
            if (!scene.IsValid() || !scene.isLoaded)
                return;

            GameObject[] rootObjects = scene.GetRootGameObjects();
            foreach (GameObject rootObject in rootObjects)
            {
                SetLayerRecursive(rootObject, Layer3DScene);
            }
        }

        /// <summary>
        /// Depth first over every descendant, including inactive ones, since transform children
        /// include them.
        /// </summary>
        private void SetLayerRecursive(GameObject obj, int layer)
        {
            obj.layer = layer;

            // 递归设置子对象
            for (int i = 0; i < obj.transform.childCount; i++)
            {
                GameObject child = obj.transform.GetChild(i).gameObject;
                SetLayerRecursive(child, layer);
            }
        }
    }
}
