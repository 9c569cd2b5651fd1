using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>The mediator that saves the cloud code's make records when it is on.</summary>
    public class CloudCodeHandler : VeryMediator
    {
        public new const string NAME = "CloudCodeHandler";

        /// <summary>Whether the handler reports by itself.</summary>
        public bool enabled;

        public override string MediatorName => NAME;
    }
}
