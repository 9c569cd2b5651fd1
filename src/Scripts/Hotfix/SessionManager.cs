namespace Scripts.Hotfix
{
    /// <summary>The learning session: encrypts session texts with the session's key (AES, ECB, PKCS7, base64).</summary>
    public class SessionManager
    {
        private static readonly SessionManager s_instance = new SessionManager();

        public static SessionManager Instance
        {
            get { return s_instance; }
        }

        /// <summary>The key of the session (set when the session starts; empty: AES's default key).</summary>
        public string SessionKey = string.Empty;

        public string Encrypt(string text)
        {
            return AES.EcbEncryptString(text, SessionKey);
        }
    }
}
