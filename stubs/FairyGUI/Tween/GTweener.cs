// Stand-in for FairyGUI's GTweener (the UI library is not here): one running tween, moved on by
// the frame loop (Stage.inst.Tick); it sets its target's property and calls back.
using System;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>A tween of one to four numbers from a start to an end value.</summary>
    public class GTweener
    {
        private GTweenCallback _onStart;
        private GTweenCallback _onUpdate;
        private GTweenCallback _onComplete;
        private GTweenCallback1 _onStart1;
        private GTweenCallback1 _onUpdate1;
        private GTweenCallback1 _onComplete1;
        private ITweenListener _listener;
        private bool _started;
        private bool _yoyo;
        /// <summary>
        /// Never changed in this stub, so dt is used as given. FairyGUI's SetTimeScale lets callers
        /// change it.
        /// </summary>
        private float _timeScale = 1;
        private int _valueSize;

        public GTweener()
        {
            startValue = new TweenValue();
            endValue = new TweenValue();
            value = new TweenValue();
            deltaValue = new TweenValue();
        }

        public object target { get; private set; }
        public TweenPropType propType { get; private set; }
        public TweenValue startValue { get; private set; }
        public TweenValue endValue { get; private set; }
        public TweenValue value { get; private set; }
        public TweenValue deltaValue { get; private set; }
        public float delay { get; private set; }
        public float duration { get; private set; }
        public int repeat { get; private set; }
        public EaseType easeType { get; private set; }
        public bool paused { get; private set; }
        public bool killed { get; private set; }

        /// <summary>The time passed, delay excluded.</summary>
        public float elapsedTime { get; private set; }

        public float normalizedTime
        {
            get { return duration <= 0 ? 1 : Math.Min(1, elapsedTime / duration); }
        }

        public bool completed { get; private set; }

        internal void Init(int valueSize)
        {
            _valueSize = valueSize;
        }

        public GTweener SetDelay(float value)
        {
            delay = value;
            return this;
        }

        public GTweener SetDuration(float value)
        {
            duration = value;
            return this;
        }

        public GTweener SetEase(EaseType value)
        {
            easeType = value;
            return this;
        }

        public GTweener SetRepeat(int times, bool yoyo)
        {
            repeat = times;
            _yoyo = yoyo;
            return this;
        }

        public GTweener SetTarget(object value)
        {
            return SetTarget(value, TweenPropType.None);
        }

        public GTweener SetTarget(object value, TweenPropType propType)
        {
            target = value;
            this.propType = propType;
            return this;
        }

        public GTweener OnComplete(GTweenCallback callback)
        {
            _onComplete = callback;
            return this;
        }

        public GTweener OnUpdate(GTweenCallback1 callback)
        {
            _onUpdate1 = callback;
            return this;
        }

        public void Kill()
        {
            Kill(false);
        }

        /// <summary>Stops the tween; with complete it first jumps to the end and calls back.</summary>
        public void Kill(bool complete)
        {
            if (killed)
            {
                return;
            }

            if (complete && !completed)
            {
                elapsedTime = duration;
                Apply();
                Finish();
            }

            killed = true;
        }

        /// <summary>Moves the tween on by dt seconds; false when it is over.</summary>
        internal bool Advance(float dt)
        {
            if (killed)
            {
                return false;
            }

            // paused has no setter here and stays false, so this branch never runs. FairyGUI sets
            // it through SetPaused.
            if (paused)
            {
                return true;
            }

            dt *= _timeScale;
            if (delay > 0)
            {
                delay -= dt;
                if (delay > 0)
                {
                    return true;
                }

                dt = -delay;
                delay = 0;
            }

            if (!_started)
            {
                _started = true;
                CallStart();
                if (killed)
                {
                    return false;
                }
            }

            elapsedTime += dt;
            if (elapsedTime >= duration && repeat != 0)
            {
                if (repeat > 0)
                {
                    // This stub counts repeat down on each wrap, so the repeat property shows the
                    // rounds left. FairyGUI keeps the count that was set and works out the round
                    // from the elapsed time.
                    repeat--;
                }

                elapsedTime = duration > 0 ? elapsedTime % duration : 0;
                // On a yoyo wrap this stub swaps startValue and endValue, so readers of those
                // properties see them exchanged. FairyGUI keeps both and plays the odd rounds by
                // reversing the time instead.
                if (_yoyo)
                {
                    TweenValue t = new TweenValue();
                    t.CopyFrom(startValue);
                    startValue.CopyFrom(endValue);
                    endValue.CopyFrom(t);
                }
            }

            Apply();
            if (elapsedTime >= duration)
            {
                Finish();
                killed = true;
                return false;
            }

            return true;
        }

        private void Apply()
        {
            float t = EaseManager.Evaluate(easeType, normalizedTime);
            for (int i = 0; i < 4; i++)
            {
                float old = value[i];
                value[i] = startValue[i] + (endValue[i] - startValue[i]) * t;
                deltaValue[i] = value[i] - old;
            }

            value.d = startValue.d + (endValue.d - startValue.d) * t;
            ApplyToTarget();
            if (_onUpdate1 != null)
            {
                _onUpdate1(this);
            }

            if (_onUpdate != null)
            {
                _onUpdate();
            }

            if (_listener != null)
            {
                _listener.OnTweenUpdate(this);
            }
        }

        private void ApplyToTarget()
        {
            GObject g = target as GObject;
            if (g == null || propType == TweenPropType.None)
            {
                return;
            }

            switch (propType)
            {
                case TweenPropType.X: g.x = value.x; break;
                case TweenPropType.Y: g.y = value.x; break;
                case TweenPropType.Z: g.z = value.x; break;
                case TweenPropType.XY: g.xy = value.vec2; break;
                case TweenPropType.Position: g.position = value.vec3; break;
                case TweenPropType.Width: g.width = value.x; break;
                case TweenPropType.Height: g.height = value.x; break;
                case TweenPropType.Size: g.size = value.vec2; break;
                case TweenPropType.ScaleX: g.scaleX = value.x; break;
                case TweenPropType.ScaleY: g.scaleY = value.x; break;
                case TweenPropType.Scale: g.scale = value.vec2; break;
                case TweenPropType.Rotation: g.rotation = value.x; break;
                case TweenPropType.RotationX: g.rotationX = value.x; break;
                case TweenPropType.RotationY: g.rotationY = value.x; break;
                case TweenPropType.Alpha: g.alpha = value.x; break;
                case TweenPropType.Progress:
                    if (g is GProgressBar bar)
                    {
                        bar.Update(value.d);
                    }

                    break;
            }
        }

        private void CallStart()
        {
            if (_onStart1 != null)
            {
                _onStart1(this);
            }

            if (_onStart != null)
            {
                _onStart();
            }

            if (_listener != null)
            {
                _listener.OnTweenStart(this);
            }
        }

        private void Finish()
        {
            completed = true;
            if (_onComplete1 != null)
            {
                _onComplete1(this);
            }

            if (_onComplete != null)
            {
                _onComplete();
            }

            if (_listener != null)
            {
                _listener.OnTweenComplete(this);
            }
        }
    }
}
