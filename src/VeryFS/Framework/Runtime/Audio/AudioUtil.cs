namespace VeryFS.Framework.Runtime
{
    /// <summary>Plays short sounds by URL, loading each the first time.</summary>
    public static class AudioUtil
    {
        /// <summary>Plays <paramref name="url"/> on the effect channel once it is loaded.</summary>
        public static async void PlaySound(string url, AudioChannel channel = AudioChannel.Effect)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            if (!AudioModule.IsSoundExists(url))
            {
                await AudioModule.LoadSound(url);
            }
            if (AudioModule.IsSoundExists(url))
            {
                AudioModule.PlaySound(url, channel);
            }
        }
    }
}
