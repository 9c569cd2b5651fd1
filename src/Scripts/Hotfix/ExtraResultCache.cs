namespace Scripts.Hotfix
{
    /// <summary>Extra results of a code run, kept with its <see cref="CodeRunResult"/>.</summary>
    public class ExtraResultCache
    {
    }
}
