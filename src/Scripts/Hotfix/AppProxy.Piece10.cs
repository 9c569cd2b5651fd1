namespace Scripts.Hotfix
{
    /// <summary>Members that AppProxy.10.cs uses.</summary>
    public partial class AppProxy
    {
        /// <summary>Sends the class-center API requests.</summary>
        private readonly ClassCenterRequestHandler requestHandler = new ClassCenterRequestHandler();

        /// <summary>
        /// Set by <see cref="RequestData"/> when a request fails on the network (or throws); shared
        /// by all requests and never reset here.
        /// </summary>
        public static bool NetFailRef;

        /// <summary>The temporary storage credentials the server last handed out for uploads.</summary>
        private string AccessKeyId;

        /// <summary>The secret of <see cref="AccessKeyId"/>.</summary>
        private string AccessKeySecret;

        /// <summary>The session token that goes with <see cref="AccessKeyId"/>.</summary>
        private string SecurityToken;
    }
}
