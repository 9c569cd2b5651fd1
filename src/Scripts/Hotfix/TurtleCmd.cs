namespace Scripts.Hotfix
{
    /// <summary>The commands the turtle runtime prints.</summary>
    public static class TurtleCmd
    {
        /// <summary>The program waits for input.</summary>
        public const string WAIT_INPUT = "__WAIT_INPUT__";
    }
}
