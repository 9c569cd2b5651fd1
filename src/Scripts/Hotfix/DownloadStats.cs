/*
 * Estimates download speed by sampling a running byte total at most once per second of Unity game
 * time and storing the growth since the last sample, while UpdateEx overwrites the speed directly.
 */
using System;
using UnityEngine;

namespace Scripts.Hotfix
{
    class DownloadStats
    {
        // 按平均最近1秒下载的字节数统计速度
        private UInt64 downloadSpeed;
        private UInt64 downloadBytes;
        private float lastTime;

        public UInt64 Speed
        {
            get
            {
                return downloadSpeed;
            }
        }

        public DownloadStats()
        {
            this.Reset();
        }

        public void Reset()
        {
            downloadSpeed = 0;
            downloadBytes = 0;
            lastTime = Time.time;
        }

        public void Update(UInt64 bytes)
        {
            var time = Time.time;

            // Calls that come less than a second after the last sample are ignored. For example,
            // with lastTime 10.0 and downloadBytes 2000, a call at 11.2 with bytes 5000 sets the
            // speed to 3000.
            if (time - lastTime >= 1)
            {
                lastTime = time;
                downloadSpeed = bytes - downloadBytes;
                downloadBytes = bytes;
            }
        }

        public void UpdateEx(UInt64 speed)
        {
            this.downloadSpeed = speed;
        }
    }
}
