namespace Scripts.Hotfix
{
    /// <summary>The result screen that tells learners how far they went past the goal; its view is "CultureResultView.Common", shown with a <see cref="SurpassResult"/>.</summary>
    public class CultureResultView
    {
    }
}
