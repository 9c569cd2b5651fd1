namespace Scripts.Hotfix
{
    /// <summary>Notification names of the Scratch part of the IDEs.</summary>
    public static class ScratchProxy
    {
        /// <summary>Sent once an IDE has loaded its draft (also when loading failed).</summary>
        public const string EvtIdeDraftLoaded = "EvtIdeDraftLoaded";
    }
}
