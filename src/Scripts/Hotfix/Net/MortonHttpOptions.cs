namespace Scripts.Hotfix
{
    /// <summary>
    /// How one request of the course back end is sent: which application and API version it is
    /// made for, whether a failure is retried, thrown or shown, and whether the answer must come
    /// back on the main thread. Made with <see cref="Create"/> and set up by chaining, e.g.
    /// <c>MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.1.16")._ShouldRetry(true)._ShouldThrow(true)</c>.
    /// </summary>
    public class MortonHttpOptions
    {
        /// <summary>The application the request is made for.</summary>
        public VTMHttpApplicationCode ApplicationCode { get; set; }

        /// <summary>The API version the call was written against, e.g. "2.2.0".</summary>
        public string ApiVersion { get; set; }

        /// <summary>Whether a failed request is offered again (GET and POST alike).</summary>
        public bool ShouldRetry { get; set; }

        /// <summary>Whether a failed request throws instead of answering null.</summary>
        public bool ShouldThrow { get; set; }

        /// <summary>Whether a failed GET is offered again.</summary>
        public bool GetRetry { get; set; }

        /// <summary>Whether a failed POST (or PUT) is offered again.</summary>
        public bool PostRetry { get; set; }

        /// <summary>Whether the answer must be handed back on the main thread.</summary>
        public bool IsMainThread { get; set; }

        /// <summary>Whether the modal wait (HUD) is shown while the request runs.</summary>
        public bool IsShowHud { get; set; }

        /// <summary>Options for a request of <paramref name="code"/> written against API <paramref name="version"/>.</summary>
        public static MortonHttpOptions Create(VTMHttpApplicationCode code, string version)
        {
            return new MortonHttpOptions { ApplicationCode = code, ApiVersion = version };
        }

        public MortonHttpOptions _ShouldRetry(bool value)
        {
            ShouldRetry = value;
            return this;
        }

        public MortonHttpOptions _ShouldThrow(bool value)
        {
            ShouldThrow = value;
            return this;
        }

        public MortonHttpOptions _GetRetry(bool value)
        {
            GetRetry = value;
            return this;
        }

        public MortonHttpOptions _PostRetry(bool value)
        {
            PostRetry = value;
            return this;
        }

        public MortonHttpOptions _IsMainThread(bool value)
        {
            IsMainThread = value;
            return this;
        }

        public MortonHttpOptions _IsShowHud(bool value)
        {
            IsShowHud = value;
            return this;
        }
    }
}
