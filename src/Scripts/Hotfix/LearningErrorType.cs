namespace Scripts.Hotfix
{
    /// <summary>Error codes of the course's key technical points, as tracked by TrackTechKeyPointChapterError.</summary>
    public enum LearningErrorType
    {
        /// <summary>The project (sb3) could not be made or saved to the cloud.</summary>
        SaveSb3ToCloudFailed = 20001,

        /// <summary>An API call answered with an error code.</summary>
        WebAPIError = 20030,
    }
}
