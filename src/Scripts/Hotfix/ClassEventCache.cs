namespace Scripts.Hotfix
{
    /// <summary>Class events gathered during a code run, kept with its <see cref="CodeRunResult"/>.</summary>
    public class ClassEventCache
    {
    }
}
