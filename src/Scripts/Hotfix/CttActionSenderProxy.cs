namespace Scripts.Hotfix
{
    /// <summary>
    /// Whether the student's clicks are under the control of another side (e.g. a teacher who
    /// drives the class); then screens only show the outcome of a click instead of acting on it.
    /// </summary>
    public static class CttActionSenderProxy
    {
        /// <summary>Set while clicks are controlled from elsewhere.</summary>
        public static bool NeedControllClick { get; set; }

        public static bool IsNeedControllClick()
        {
            return NeedControllClick;
        }
    }
}
