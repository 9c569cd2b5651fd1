// Stand-in for DOTween's DG.Tweening.Sequence (the library is not here): a timeline of tweens,
// intervals and callbacks that plays as one tween.
using System;
using System.Collections.Generic;
using DG.Tweening.Core.Easing;

namespace DG.Tweening
{
    /// <summary>Tweens and callbacks placed on one timeline.</summary>
    public sealed class Sequence : Tween
    {
        private readonly List<Item> items = new List<Item>();
        private float endTime;
        private float lastStart;
        private float lastRenderTime;

        internal Sequence()
        {
            easeType = Ease.Linear;
        }

        internal override float LoopDuration
        {
            get { return endTime; }
        }

        /// <summary>Adds a tween at the end of the timeline.</summary>
        public Sequence Append(Tween t)
        {
            return Insert(endTime, t);
        }

        /// <summary>Adds a tween at the start time of the last one added.</summary>
        public Sequence Join(Tween t)
        {
            return Insert(lastStart, t);
        }

        /// <summary>Adds a tween at <paramref name="atPosition"/> seconds.</summary>
        public Sequence Insert(float atPosition, Tween t)
        {
            if (t == null || t == this)
            {
                return this;
            }
            t.inSequence = true;
            TweenManager.Remove(t);
            float start = Math.Max(0f, atPosition);
            items.Add(new Item { Start = start, Tween = t });
            lastStart = start;
            endTime = Math.Max(endTime, start + t.delay + t.FullDuration);
            return this;
        }

        /// <summary>Adds an empty pause at the end of the timeline.</summary>
        public Sequence AppendInterval(float interval)
        {
            lastStart = endTime;
            endTime += Math.Max(0f, interval);
            return this;
        }

        /// <summary>Adds a callback at the end of the timeline.</summary>
        public Sequence AppendCallback(TweenCallback callback)
        {
            return InsertCallback(endTime, callback);
        }

        /// <summary>Adds a callback at <paramref name="atPosition"/> seconds.</summary>
        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            float start = Math.Max(0f, atPosition);
            items.Add(new Item { Start = start, Callback = callback });
            lastStart = start;
            endTime = Math.Max(endTime, start);
            return this;
        }

        internal override void Render(float loopTime, bool forward)
        {
            float time = easeType == Ease.Linear || endTime <= 0f
                ? loopTime
                : EaseManager.Evaluate(easeType, loopTime, endTime, easeOvershootOrAmplitude, easePeriod) * endTime;
            bool restarted = time < lastRenderTime && forward;
            lastRenderTime = time;
            foreach (Item item in items.ToArray())
            {
                if (!active)
                {
                    return;
                }
                if (item.Tween != null)
                {
                    Tween t = item.Tween;
                    float local = time - item.Start - t.delay;
                    if (local < 0f)
                    {
                        if (t.started)
                        {
                            t.SetTotalTime(0f, forward);
                        }
                        continue;
                    }
                    t.SetTotalTime(local, forward);
                }
                else
                {
                    if (restarted || !forward)
                    {
                        item.Fired = item.Fired && time >= item.Start;
                    }
                    if (!item.Fired && forward && time >= item.Start)
                    {
                        item.Fired = true;
                        Invoke(item.Callback);
                    }
                }
            }
        }

        private sealed class Item
        {
            public float Start;
            public Tween Tween;
            public TweenCallback Callback;
            public bool Fired;
        }
    }
}
