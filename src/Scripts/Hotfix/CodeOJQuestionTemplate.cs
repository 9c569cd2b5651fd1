namespace Scripts.Hotfix
{
    /// <summary>The template of an OJ (judged) code question; its reference codes are <c>Codes</c>.</summary>
    public abstract class CodeOJQuestionTemplate : CodeQuestionTemplate
    {
    }
}
