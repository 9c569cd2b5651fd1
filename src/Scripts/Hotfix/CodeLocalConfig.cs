namespace Scripts.Hotfix
{
    /// <summary>The local settings of a code project in the IDE.</summary>
    public class CodeLocalConfig
    {
        /// <summary>The last saved work: a local archive path, or a JSON project whose "inputs" names it.</summary>
        public string lastWork;
    }
}
