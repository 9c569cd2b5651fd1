// Stand-in for DOTween's DG.Tweening.Tween (the library is not here): the base of tweeners and
// sequences. A tween runs on the frame loop (DOTween.ManualUpdate), honours its delay, loops and
// ease, and fires its callbacks.
using System;

namespace DG.Tweening
{
    /// <summary>A timed animation: a <see cref="Tweener"/> or a <see cref="Sequence"/>.</summary>
    public abstract class Tween
    {
        /// <summary>Speed factor of this tween (1 is normal).</summary>
        public float timeScale = 1f;

        /// <summary>Id given with SetId, used by DOTween.Kill(id).</summary>
        public object id;

        /// <summary>Target given with SetTarget, used by DOTween.Kill(target).</summary>
        public object target;

        /// <summary>Called once, the first time the tween starts running.</summary>
        public TweenCallback onStart;

        /// <summary>Called every time the tween's value changes.</summary>
        public TweenCallback onUpdate;

        /// <summary>Called when the tween reaches its end.</summary>
        public TweenCallback onComplete;

        /// <summary>Called when the tween is killed.</summary>
        public TweenCallback onKill;

        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType;
        internal float easeOvershootOrAmplitude = 1.70158f;
        internal float easePeriod;
        internal bool autoKill = true;
        internal bool isPlaying = true;
        internal bool active = true;
        internal bool isComplete;
        internal bool started;
        internal bool inSequence;
        internal float elapsedDelay;
        internal float totalTime;

        /// <summary>Length of one loop in seconds (delay not included).</summary>
        internal abstract float LoopDuration { get; }

        /// <summary>Seconds from the tween's start (after its delay) to its end; infinite loops count once.</summary>
        internal float FullDuration
        {
            get { return loops < 0 ? LoopDuration : LoopDuration * Math.Max(1, loops); }
        }

        /// <summary>Called once before the first render: tweeners read their start value here.</summary>
        internal virtual void Startup()
        {
        }

        /// <summary>Shows the tween at <paramref name="loopTime"/> seconds into a loop.</summary>
        internal abstract void Render(float loopTime, bool forward);

        /// <summary>Moves the top-level tween on by <paramref name="deltaTime"/> seconds.</summary>
        internal void Update(float deltaTime)
        {
            if (!active || !isPlaying || isComplete)
            {
                return;
            }
            float dt = deltaTime * timeScale;
            if (elapsedDelay < delay)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay)
                {
                    return;
                }
                dt = elapsedDelay - delay;
                elapsedDelay = delay;
            }
            SetTotalTime(totalTime + dt, true);
        }

        /// <summary>
        /// Puts the tween at <paramref name="time"/> seconds from its start (loops included), renders
        /// it and fires onStart, onUpdate and onComplete as they fall due.
        /// </summary>
        internal void SetTotalTime(float time, bool forward)
        {
            if (!active)
            {
                return;
            }
            if (!started)
            {
                started = true;
                Startup();
                Invoke(onStart);
                if (!active)
                {
                    return;
                }
            }
            bool infinite = loops < 0;
            float loopDuration = LoopDuration;
            float full = infinite ? float.PositiveInfinity : loopDuration * Math.Max(1, loops);
            if (time < 0f)
            {
                time = 0f;
            }
            if (time >= full)
            {
                time = full;
            }
            totalTime = time;
            int loop;
            float local;
            if (loopDuration <= 0f)
            {
                loop = infinite ? 0 : Math.Max(1, loops) - 1;
                local = 0f;
            }
            else
            {
                loop = (int)(time / loopDuration);
                local = time - loop * loopDuration;
                if (!infinite && loop >= Math.Max(1, loops))
                {
                    loop = Math.Max(1, loops) - 1;
                    local = loopDuration;
                }
            }
            bool backwards = loopType == LoopType.Yoyo && loop % 2 == 1;
            Render(backwards ? loopDuration - local : local, forward && !backwards);
            Invoke(onUpdate);
            if (!infinite && time >= full)
            {
                if (!isComplete)
                {
                    isComplete = true;
                    Invoke(onComplete);
                    if (autoKill && !inSequence)
                    {
                        KillNow(false);
                    }
                }
            }
            else
            {
                isComplete = false;
            }
        }

        /// <summary>Stops the tween for good (optionally jumping to its end first).</summary>
        internal void KillNow(bool complete)
        {
            if (!active)
            {
                return;
            }
            if (complete && !isComplete && loops >= 0)
            {
                SetTotalTime(FullDuration, true);
                if (!active)
                {
                    return;
                }
            }
            active = false;
            isPlaying = false;
            Invoke(onKill);
            TweenManager.Remove(this);
        }

        /// <summary>Stops the tween without any callback (DOTween.Clear).</summary>
        internal void Drop()
        {
            active = false;
            isPlaying = false;
            TweenManager.Remove(this);
        }

        internal static void Invoke(TweenCallback callback)
        {
            if (callback == null)
            {
                return;
            }
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[DOTween] callback failed: " + e);
            }
        }
    }
}
