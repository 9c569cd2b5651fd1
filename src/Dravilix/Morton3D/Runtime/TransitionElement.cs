/*
 * Draws a full-screen iris transition over everything: a black square with a circular hole whose
 * size follows progress, above a loader that can hold a screen capture. FadeOut centres the
 * capture and shrinks the hole; FadeIn moves the capture off screen and grows the hole. OnUpdate
 * drives the animation each frame, honouring the delay and pause flag. At the end it destroys the
 * capture, clears the capture context and fires the queued callbacks. CaptureScreen fills the
 * loader and the background layer with one shared texture, which DestroyTexture frees.
 */
using FairyGUI;
using Dravilix.Morton3D.Player;
using Scripts.Hotfix;
using System;
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Dravilix.Morton3D.Runtime
{
    public class TransitionElement : GUIElement
    {
        // 设置占位符declare，在不希望被替换时使用
        public const string ContextNotReplaceable = "ContextNotReplaceable";

        public const string Name = "TransitionElement";
        public const string TAG = "[TransitionElement]";
        /// <summary>
        /// Largest frame step, in seconds, that OnUpdate takes without scaling it down.
        /// </summary>
        public const float Interval = 1 / 30.0f;

        /// <summary>
        /// Callbacks queued by FadeIn or FadeOut with a positive duration; invoked once on
        /// completion and then cleared.
        /// </summary>
        private Action _onCompleted;

        private GComponent _fadeRoot;
        private GGraph _graph;
        private GGraph _circleGraph;
        private GLoader _loader;
        private Texture2D _captureTexture;
        private float _duration;
        private float _elapsed;
        private float _delay;
        private bool _fadeOut;
        /// <summary>
        /// Context of the last capture, used to skip capturing again for the same context.
        /// </summary>
        private object _context;
        private bool _paused;
        private bool _isCompleted;

        public bool IsPaused => _paused;
        public bool IsCompleted => _isCompleted;

        public TransitionElement() : base(UIObjectFactory.NewObject(ObjectType.Component).asCom)
        {
            name = Name;
            go.SetPivot(0, 0);
            go.pivotAsAnchor = false;
            go.SetScale(1f, 1f);

            var container = go.asCom;
            container.sortingOrder = 2000; //ger maximum order in current template
            container.MakeFullScreen(); //match baselayer container

            _loader = UIObjectFactory.NewObject(ObjectType.Loader).asLoader;
            _loader.size = container.size;
            _loader.fill = FillType.ScaleFree;
            container.AddChild(_loader);

            // The fade root is a square with the longer screen side, so the circle can cover any
            // aspect ratio.
            var size = Mathf.Max(container.width, container.height);

            _fadeRoot = UIObjectFactory.NewObject(ObjectType.Component).asCom;
            _fadeRoot.size = Vector2.one * size;
            container.AddChild(_fadeRoot);
            _fadeRoot.Center();

            _graph = UIObjectFactory.NewObject(ObjectType.Graph).asGraph;
            _graph.DrawRect(1, 1, 0, Color.black, Color.black);
            _graph.size = _fadeRoot.size;
            _fadeRoot.AddChild(_graph);

            _circleGraph = UIObjectFactory.NewObject(ObjectType.Graph).asGraph;
            _circleGraph.size = _graph.size;
            _circleGraph.pivot = Vector2.one * 0.5f;
            // The ellipse gets the square's width and height, so it is a circle.
            _circleGraph.DrawEllipse(_graph.width, _graph.height, Color.white);
            _fadeRoot.AddChild(_circleGraph);

            // With reversedMask the black rectangle shows only outside the circle, so a large
            // circle reveals the scene and a zero-size circle covers it.
            _fadeRoot.mask = _circleGraph.displayObject;
            _fadeRoot.reversedMask = true;
        }

        /// <summary>
        /// 暂停过渡动画，为了配合录制过程
        /// </summary>
        /// <param name="paused"></param>
        public void SetPaused(bool paused)
        {
            _paused = paused;
        }

        public override void AddToStage()
        {
            _elapsed = 0;
            _delay = 0;
            // Clearing the pause here means callers must pause after this call for the pause to
            // hold.
            _paused = false;
            _isCompleted = false;

            GRoot.inst.AddChild(go);
        }

        public override void RemoveFromStage()
        {
            Debug.Log($"{TAG}RemoveFromStage at {Time.frameCount}");
            base.RemoveFromStage();
        }

        public override void Dispose()
        {
            DestroyTexture();
            base.Dispose();
        }

        public override void OnUpdate()
        {
            if (!go.onStage)
            {
                return;
            }

            if (_paused)
            {
                return;
            }

            // A zero or negative duration means the fade already finished synchronously in FadeIn
            // or FadeOut, so nothing advances.
            if (_duration <= 0)
            {
                return;
            }
            
            // Computed before this frame's step, so completion lands on the frame after elapsed
            // reaches duration plus delay.
            var pass = _elapsed >= _duration + _delay;

            // 控制时间增量
            float delta = Time.deltaTime;
            if (delta > Interval)
            {
                // Long frames give smaller steps: a 0.1 s frame advances by (1/30)²/0.1 ≈ 0.011 s,
                // not 0.1, so a hitch slows the transition instead of skipping it.
                delta = Interval / delta * Interval;
            }

            // Delay frames only advance the clock, and the circle keeps the size set at the start.
            if (_elapsed < _delay)
            {
                _elapsed += delta;
                return;
            }

            var progress = _elapsed - _delay;
            progress = Mathf.Clamp(progress, 0, _duration);

            if (_fadeOut)
            {
                var p = progress / _duration;
                // Example: halfway through a fade-out p is 0.5, so the circle is 0.75 of the
                // square's side, down from 1.5.
                _circleGraph.size = (1f - p) * _graph.size * 1.5f;
            }
            else
            {
                // CubicIn starts slowly, so the hole opens little at first and fastest near the
                // end.
                var p = EaseManager.Evaluate(EaseType.CubicIn, progress, _duration);

                _circleGraph.size = p * _graph.size * 1.5f;
            }

            _isCompleted = pass;
            if (pass)
            {
                // Freeing the capture and clearing the context lets the next CaptureScreen call
                // capture again.
                DestroyTexture();
                _context = null;
                _onCompleted?.Invoke();
                _onCompleted = null;
            }
            else
            {
                _elapsed += delta;
            }
        }

        public void FadeOut(float duration, Action completed, float delay = 0)
        {
            Debug.Log($"{TAG}FadeOut at frame={Time.frameCount}");
            _elapsed = 0;
            _delay = delay;

            _fadeOut = true;

            if (duration > 0)
            {
                _duration = duration;
                // Using += lets several callers wait on the same fade; a later call adds to the
                // queue instead of replacing it.
                _onCompleted += completed;

                // A circle of 1.5 sides covers the whole square: its corners lie about 0.71 sides
                // from the centre, inside the 0.75 radius.
                _circleGraph.size = _graph.size * 1.5f;
                // Centring brings the capture back after FadeIn parked it off screen.
                _loader.Center();
            }
            else
            {
                // Zero or negative duration covers the screen at once, frees the capture and runs
                // the callback synchronously instead of queueing it.
                _duration = duration;
                _circleGraph.size = Vector2.zero;
                DestroyTexture();
                _isCompleted = true;
                completed?.Invoke();
            }
        }

        public void FadeIn(float duration, Action completed, float delay = 0)
        {
            Debug.Log($"{TAG}FadeIn at frame={Time.frameCount}");
            _elapsed = 0;
            _delay = delay;

            _fadeOut = false;
            _loader.x = -10000; //move it out while holding

            if (duration > 0)
            {
                _duration = duration;
                _onCompleted += completed;

                _circleGraph.size = Vector2.zero;
            }
            else
            {
                _duration = duration;
                // An instant fade-in opens the hole fully and runs the callback at once.
                _circleGraph.size = _graph.size * 1.5f;
                _isCompleted = true;
                completed?.Invoke();
            }
        }

        /// <summary>
        /// 截屏
        /// 截屏需要先刷新全局游戏视图，不再每一帧都截屏了，只有上下文改变才截屏
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public async FSTask CaptureScreen(object context)
        {
            if (context == null)
            {
                // A null context only makes the loader's visibility match whether a capture
                // exists.
                _loader.visible = null != _captureTexture;
                return;
            }

            // This is a reference comparison: the same context object never captures twice, while
            // an equal but distinct object does.
            if (_context == context)
            {
                return;
            }
            
            // Once the context is the ContextNotReplaceable marker, new contexts are ignored until
            // a finished fade clears it.
            if (null != _context && _context.Equals(ContextNotReplaceable))
            {
                return;
            }

            Debug.Log($"{TAG}CaptureScreen at {Time.frameCount}");

            _context = context;
            _loader.visible = false;
            DestroyTexture();

            // Waiting for the end of the frame lets the capture hold the fully rendered frame,
            // with the loader already hidden so its old image is not included.
            await new WaitForEndOfFrame().AsTask();
            var appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;
            _captureTexture = ScreenCapture.CaptureScreenshotAsTexture();
            _captureTexture = MortonMultiWindowUtils.GetMortonScreenCaptureTexture(_captureTexture, appProxy.isStudent);
            
            _loader.texture = new NTexture(_captureTexture);
            // DestroyMethod.None keeps ownership of the texture here, and DestroyTexture is what
            // destroys it.
            _loader.texture.destroyMethod = DestroyMethod.None;

            //记录在page or scene，替换元素时有用
            _loader.visible = true;

            //record on last 
            AVGStage.Instance.backgroundCapture?.SetTexture(_captureTexture);
        }

        public void DestroyTexture()
        {
            if (null != _captureTexture)
            {
                Debug.Log($"{TAG}DestroyTexture at {Time.frameCount}");
                UnityEngine.Object.Destroy(_captureTexture);
                _captureTexture = null;
                // The background layer shares this texture, so it is hidden as soon as the texture
                // is destroyed.
                AVGStage.Instance.backgroundCapture?.SetVisible(false);
            }
        }
    }
}
