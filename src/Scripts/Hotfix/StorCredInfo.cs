namespace Scripts.Hotfix
{
    /// <summary>The temporary storage credentials of an upload, as the token service hands them out.</summary>
    public class StorCredInfo
    {
        /// <summary>Access key id.</summary>
        public string ak;

        /// <summary>Access key secret.</summary>
        public string sk;

        /// <summary>Security token.</summary>
        public string stk;

        /// <summary>When the credentials expire, as a Unix time in ms (-1: unknown).</summary>
        public long exptime = -1;
    }
}
