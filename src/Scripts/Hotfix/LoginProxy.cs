using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>What the app knows about the logged-in account beyond its id and token.</summary>
    public class LoginProxy : VeryProxy
    {
        public const string Name = "LoginProxy";

        public override string ProxyName => Name;

        /// <summary>Whether the account is a paying member (false until the membership is known).</summary>
        public bool IsPayMember { get; set; }
    }
}
