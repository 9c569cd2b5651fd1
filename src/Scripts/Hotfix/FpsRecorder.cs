/*
 * Turns a per-player counter that normally only rises into an averaged rate. Update compares the
 * subclass's current value with the last baseline and, once the value has advanced by
 * RecordInterval, stores the advance divided by real seconds and by the playback factor. The last
 * ten rates are kept, and FpsAverage averages them. EngineFpsRecorder counts engine frames;
 * VideoFpsRecorder uses the video's playback time, which gives a ratio near 1 during smooth
 * playback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Scripts.Hotfix
{
    public abstract class FpsRecorder
    {
        //每帧记录时间间隔，10~15 是抗干扰记录比较合理的值; 如果为 0，则表示不需要这样的抗干扰过滤
        protected abstract float RecordInterval { get; }

        //队列最大储存帧数
        private const int QUEUE_MAX_FRAMES = 10;

        //fps 的默认值
        protected abstract float DefaultValue { get; }

        //fps 的最大值
        protected abstract float MaxValue { get; }

        //需要子类来做的事
        protected abstract float GetFrameValue(IVideoPlayer player);

        //记录帧数
        private readonly List<float> _fpsCollect = new List<float>();

        //每帧的时间
        protected float _lastRecordTime = -1f;

        //每帧的帧数 或 秒
        protected float _lastFrameValue = -1f;

        public float FpsAverage
        {
            get
            {
                // With fewer than two samples, the one stored rate is returned, or DefaultValue
                // when there is none, without clamping.
                if (_fpsCollect.Count < 2)
                {
                    if (_fpsCollect.Count > 0)
                        return _fpsCollect[0];
                    return DefaultValue;
                }

                float total = 0f;
                for (int i = 0; i < _fpsCollect.Count; i++)
                {
                    total += _fpsCollect[i];
                }

                return Mathf.Clamp(total / _fpsCollect.Count, 0f, MaxValue);
            }
        }

        public virtual void Reset()
        {
            _lastFrameValue = -1;
            _lastRecordTime = -1;
            _fpsCollect.Clear();
        }

        public void Update(IVideoPlayer player)
        {
            float frameValue = GetFrameValue(player);
            //小于0、帧值回退 或 记录时间超前时，复位
            if (_lastFrameValue < 0f || _lastFrameValue > frameValue || _lastRecordTime > Time.realtimeSinceStartup)
            {
                _lastRecordTime = Time.realtimeSinceStartup;
                _lastFrameValue = frameValue;
            }
            else
            {
                if ((frameValue - _lastFrameValue) >= RecordInterval)
                {
                    float deltaTime = Time.realtimeSinceStartup - _lastRecordTime;
                    // Engine example: 15 frames over 0.25 real seconds gives 60. Video example:
                    // 1.0 s of playback over 0.5 s at speed 2 gives 1.
                    float fps = (frameValue - _lastFrameValue) / deltaTime / GetFPSFactor(player);
                    // Rates of zero or below, such as a video clock that did not move, are not
                    // stored, but the baseline still moves forward.
                    if (fps > 0f)
                    {
                        _fpsCollect.Add(Mathf.Clamp(fps, 0f, MaxValue));
                    }

                    // Adding first and trimming afterwards keeps at most QUEUE_MAX_FRAMES entries,
                    // dropping the oldest.
                    if (_fpsCollect.Count > QUEUE_MAX_FRAMES)
                    {
                        _fpsCollect.RemoveAt(0);
                    }

                    _lastRecordTime = Time.realtimeSinceStartup;
                    _lastFrameValue = frameValue;
                }
            }
        }

        //播放速度和 FPS是成倍速关系
        protected virtual float GetFPSFactor(IVideoPlayer player)
        {
            return 1.0f;
        }
    }

    //基于引擎循环 Unity.Time.frameCount
    public class EngineFpsRecorder : FpsRecorder
    {
        protected override float RecordInterval
        {
            get { return 15f; }
        }

        protected override float DefaultValue
        {
            get { return 30; }
        }

        protected override float MaxValue
        {
            get { return 60; }
        }

        protected override float GetFrameValue(IVideoPlayer player)
        {
            return Time.frameCount;
        }
    }

    //基于视频回调获取的时间
    public class VideoFpsRecorder : FpsRecorder
    {
        protected override float RecordInterval
        {
            get { return 0; }
        }

        protected override float DefaultValue
        {
            get { return 0; }
        }

        protected override float MaxValue
        {
            get { return 1; }
        }

        protected override float GetFrameValue(IVideoPlayer player)
        {
            if (player != null)
            {
                float time = player.time;
                // A jump of more than one second, as after a seek, moves the baseline to the new
                // time, so Update measures zero advance instead of a spike.
                if (_lastFrameValue >= 0 && Math.Abs(time - _lastFrameValue) > 1.0f)
                {
                    _lastFrameValue = time;
                }
                return time;
            }

            // Reached only for a null player, so this returns -1, which keeps Update resetting its
            // baseline.
            return player != null ? player.time : -1;
        }

        protected override float GetFPSFactor(IVideoPlayer player)
        {
            if (player != null)
            {
                float speed = player.playbackSpeed;
                // Speeds of zero or below fall back to 1, so the division in Update stays defined.
                return speed <= 0f ? 1f : speed;
            }

            return base.GetFPSFactor(player);
        }
    }

}
