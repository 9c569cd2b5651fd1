namespace VeryFS.Framework.Runtime
{
    /// <summary>One playing of a sound (see <see cref="AudioModule.PlaySound"/>).</summary>
    public interface ISoundInstance
    {
        /// <summary>Whether it is still playing (a paused one counts as playing).</summary>
        bool IsPlaying { get; }

        bool Paused { get; set; }

        /// <summary>Whether it starts again when it reaches its end.</summary>
        bool Loop { get; set; }

        /// <summary>The sound's length in seconds (0 if unknown).</summary>
        float GetDuration();

        /// <summary>How far it has played, in ms.</summary>
        uint GetPositionMS();

        void Stop();
    }
}
