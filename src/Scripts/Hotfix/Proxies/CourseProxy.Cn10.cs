namespace Scripts.Hotfix.Proxies
{
    /// <summary>The selected course and its class-track state, as the C++ IDE reads them.</summary>
    public partial class CourseProxy
    {
        /// <summary>The course the user selected (null before one is).</summary>
        public SelectedCourseInfo SelectCourse { get; set; }

        /// <summary>Whether the current class is being tracked.</summary>
        public CourseTrackInfo CourseInfo { get; } = new CourseTrackInfo();

        /// <summary>The name the callers retrieve this proxy by: PureMVC's inherited Proxy.NAME ("Proxy") would find nothing.</summary>
        public new const string NAME = Name;
    }
}
