namespace Scripts.Hotfix
{
    /// <summary>A reviewed unit's detail: the project (work) that the learner handed in for it.</summary>
    public class ReviewUnitDetailInfo
    {
        /// <summary>The id of the handed-in project, as text (empty when there is none).</summary>
        public string projectID = string.Empty;
    }
}
