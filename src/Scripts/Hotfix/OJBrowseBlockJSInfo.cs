namespace Scripts.Hotfix
{
    /// <summary>One block of the course page the learner looked at, sent with a submission.</summary>
    public class OJBrowseBlockJSInfo
    {
    }
}
