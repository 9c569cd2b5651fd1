namespace Scripts.Hotfix
{
    /// <summary>
    /// Common terminal messages of the code IDEs.
    /// </summary>
    public static class CommonDef
    {
        /// <summary>The learner's program failed while running.</summary>
        public const string StudentRunJavaError = "程序运行出错";

        /// <summary>The code service failed for everyone (not the learner's program).</summary>
        public const string GlobalError = "服务异常，请稍后再试";
    }
}
