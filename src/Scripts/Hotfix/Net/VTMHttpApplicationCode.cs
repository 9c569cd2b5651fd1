namespace Scripts.Hotfix
{
    /// <summary>The client application a request of the course back end is made for.</summary>
    public enum VTMHttpApplicationCode
    {
        /// <summary>The children's app (the only client that the API calls name).</summary>
        KidsApp = 1,
    }
}
