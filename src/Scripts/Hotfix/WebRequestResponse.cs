namespace Scripts.Hotfix
{
    /// <summary>
    /// This structure holds easy-to-access informations about the server's response.
    /// </summary>
    public class WebRequestResponse : RequestResponse
    {
        public byte[] bytes;

        /// <summary>
        /// NetworkError is the code ViewRequestTask turns into a NetworkException.
        /// </summary>
        public enum Error
        {
            Success = 0,
            NetworkError = 1,
        }
    }
}
