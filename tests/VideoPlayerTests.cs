/*
 * Opens a throwaway one-byte file as a video in the AVPro player and steps the engine loop until
 * the player reports the end. It checks the callbacks fire in order: prepared once, complete once,
 * no error. It then points the same player at a path that does not exist and checks the load error
 * arrives and the prepared flag is cleared.
 */
using System;
using System.IO;
using System.Threading;
using FairyGUI;
using Scripts.Hotfix;
using UnityEngine;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>The lessons' AVPro video player: what it tells its owner as a video opens, plays and ends.</summary>
    public class VideoPlayerTests
    {
        [Fact]
        public void VideoReportsPreparedOnceThenItsEndAndAMissingFileReportsTheLoadError()
        {
            // A fresh GUID in the name keeps parallel or repeated runs from sharing one file.
            string file = Path.Combine(Path.GetTempPath(), "hotfix-video-" + Guid.NewGuid().ToString("N") + ".mp4");
            File.WriteAllBytes(file, new byte[] { 0 });
            var player = new AVProVideoPlayer(new GLoader());
            int prepared = 0;
            int completed = 0;
            string error = null;
            // Counters rather than flags, so a second prepared or completed callback fails the
            // equality checks below.
            player.OnPlayPrepared = () => prepared++;
            player.OnComplete = () => completed++;
            player.OnErrorReceived = (text, fatal) => error = text;
            try
            {
                player.url = file;
                player.Prepare();
                // The loop is capped at 1000 frames of 1/30 s, so a player that never completes
                // fails the assertions instead of hanging. The one-millisecond sleep gives other
                // threads time between ticks.
                for (int i = 0; i < 1000 && completed == 0; i++)
                {
                    EngineLoop.Tick(1f / 30f);
                    Thread.Sleep(1);
                }
                Assert.Equal(1, prepared);
                Assert.Equal(1, completed);
                Assert.True(player.isPrepared);
                Assert.Null(error);

                // Reusing the same player shows that a later failed Prepare resets the state left
                // by the earlier success.
                player.url = file + ".missing";
                player.Prepare();
                for (int i = 0; i < 1000 && error == null; i++)
                {
                    EngineLoop.Tick(1f / 30f);
                    Thread.Sleep(1);
                }
                Assert.Equal("VideoLoadError", error);
                Assert.False(player.isPrepared);
            }
            finally
            {
                // This runs even when an assertion throws, so the player is released and the temp
                // file removed.
                player.Dispose();
                File.Delete(file);
            }
        }
    }
}
