namespace VeryFS.Framework.Runtime
{
    /// <summary>The kind of a short message of <see cref="UIModule.ShowMsg"/> (order guessed).</summary>
    public enum MessageType
    {
        Normal,
        SavingSuccess,
    }
}
