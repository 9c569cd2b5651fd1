namespace VeryFS.Framework.Runtime
{
    /// <summary>Settings of the code IDE screens.</summary>
    public class CodeIdeSettings
    {
        /// <summary>The volume (0..1) that the programs' sounds play at.</summary>
        public float globalMediaControl = 1f;
    }
}
