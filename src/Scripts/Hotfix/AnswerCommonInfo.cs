namespace Scripts.Hotfix
{
    /// <summary>
    /// The common fields an IDE answer carries to the server, all as text (numbers and on/off
    /// flags included). Built directly or through <see cref="CreateBuilder"/>.
    /// </summary>
    public class AnswerCommonInfo
    {
    }
}
