namespace VeryFS.Framework.Runtime
{
    public static partial class UIModule
    {
        /// <summary>The settings of the code IDE screens.</summary>
        public static CodeIdeSettings pythonSoft { get; } = new CodeIdeSettings();
    }
}
