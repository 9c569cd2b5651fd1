using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The controller's link to the web IDE page: it tells the page to reset its submit label and
    /// to commit the learner's work (through notifications the page's mediator handles).
    /// </summary>
    public class CppNewIdeBridge
    {
        /// <summary>Notification: put the submit button's label back.</summary>
        public const string RevertSubmitLabelNotification = "CppNewIdeBridge.RevertSubmitLabel";

        /// <summary>Notification: commit the work; body is string[] { url, uploadUrl, token }.</summary>
        public const string CommitWorkNotification = "CppNewIdeBridge.CommitWork";

        public void RevertSubmitLabel()
        {
            VeryFacade.Instance.SendNotification(RevertSubmitLabelNotification);
        }

        public void CommitWork(string sb3Url, string sb3UploadUrl, string sb3Token)
        {
            VeryFacade.Instance.SendNotification(CommitWorkNotification, new[] { sb3Url, sb3UploadUrl, sb3Token });
        }
    }
}
