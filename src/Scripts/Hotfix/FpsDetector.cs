/*
 * Adapts FpsRecorder rates to the detector interface: each Detect passes the player to a recorder,
 * and Reset clears that recorder. VideoFpsDetector scales the video rate to a 0–100 score and
 * flags lasting drops; RenderFpsDetector reports engine frames per second.
 */
using UnityEngine;

namespace Scripts.Hotfix
{
    class FpsDetector:VideoTroubleDetector
    {
        protected FpsRecorder recorder;

        public virtual int fps
        {
            get { return (int)recorder.FpsAverage; }
        }

        protected FpsDetector(FpsRecorder recorder)
        {
            this.recorder = recorder;
        }

        public override void Detect(IVideoPlayer player, float deltaTime)
        {
            recorder.Update(player);
        }

        public override void Reset()
        {
            recorder.Reset();
        }
    }

    class VideoFpsDetector : FpsDetector
    {
        private const float CHECK_INTERVAL = 0.1f;
        private const int BAD_FPS_THRESHOLD = 20;

        private float elapsedTime;

        private int lowFpsCount;

        public bool LowFPS
        {
            get { return lowFpsCount >= BAD_FPS_THRESHOLD; }
        }

        public int LowFPSCounter
        {
            get { return lowFpsCount; }
        }

        public override int fps
        {
            // The video recorder's average is capped at 1, so this reads from 0 to 100, where 100
            // means playback is advancing at its set speed.
            get { return (int)(100*recorder.FpsAverage); }
        }

        public VideoFpsDetector() : base(new VideoFpsRecorder())
        {
            
        }

        public override void Reset()
        {
            base.Reset();
            lowFpsCount = 0;
            elapsedTime = 0;
        }

        public override void Detect(IVideoPlayer player, float deltaTime)
        {
            base.Detect(player,deltaTime);

            elapsedTime += deltaTime;
            // A score below 60 on 20 checks in a row, about two seconds, sets LowFPS; a single
            // check at 60 or more clears the streak.
            if (elapsedTime >= CHECK_INTERVAL)
            {
                elapsedTime = 0;

                if (fps < 60)
                {
                    lowFpsCount++;
                }
                else
                {
                    lowFpsCount = 0;
                }
            }
        }
    }

    class RenderFpsDetector : FpsDetector
    {
        public RenderFpsDetector() : base(new EngineFpsRecorder())
        {
            
        }
    }
}
