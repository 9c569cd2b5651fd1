namespace Scripts.Hotfix
{
    /// <summary>
    /// Values the home page's profile and red-dot requests filter with: Hardware is the subject
    /// whose units are filtered to HARDWARE_PROJECT (19, as the page's own maps give it); Morton
    /// is the course-category id added after each subject's ccids in the mistake filter. The
    /// server's number for Morton is not known here; 0 is the enum's natural first value.
    /// </summary>
    public enum SubjFilterDefine
    {
        Morton = 0,
        Hardware = 19,
    }
}
