namespace Scripts.Hotfix
{
    public abstract partial class AbstractStageView
    {
    }
}
