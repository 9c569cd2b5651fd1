namespace Scripts.Hotfix
{
    public abstract partial class CodeCommonTerminal
    {
    }
}
