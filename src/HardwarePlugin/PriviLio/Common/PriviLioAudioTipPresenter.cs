/*
 * Wraps an audio tip's mode, visibility and playback times in an immutable payload and posts it at
 * once as the "EVENT_PRIVILIO_AUDIO_TIP" notification through VeryFacade. Update sends a visible
 * tip with progress, and Hide sends an invisible one with zero times.
 */
using VeryFS.Framework.Runtime.MVC;

namespace HardwarePlugin.PriviLio.Common
{
    public sealed class PriviLioAudioTipData
    {
        public PriviLioAudioTipMode Mode { get; }
        public bool Visible { get; }
        public float CurrentSeconds { get; }
        public float TotalSeconds { get; }

        public PriviLioAudioTipData(
            PriviLioAudioTipMode mode,
            bool visible,
            float currentSeconds,
            float totalSeconds)
        {
            Mode = mode;
            Visible = visible;
            // Negative times are clamped to zero, so -1.5 becomes 0 while 3.2 stays 3.2.
            CurrentSeconds = currentSeconds < 0f ? 0f : currentSeconds;
            TotalSeconds = totalSeconds < 0f ? 0f : totalSeconds;
        }
    }

    public static class PriviLioAudioTipPresenter
    {
        public static void Update(
            PriviLioAudioTipMode mode,
            float currentSeconds,
            float totalSeconds)
        {
            Send(new PriviLioAudioTipData(mode, true, currentSeconds, totalSeconds));
        }

        public static void Hide(PriviLioAudioTipMode mode)
        {
            // Hiding uses the same event as updating, so listeners must read Visible to tell the
            // two apart.
            Send(new PriviLioAudioTipData(mode, false, 0f, 0f));
        }

        private static void Send(PriviLioAudioTipData data)
        {
            VeryFacade.Instance.SendNoLogNotificationImmediately(
                "EVENT_PRIVILIO_AUDIO_TIP",
                data,
                null);
        }
    }
}
