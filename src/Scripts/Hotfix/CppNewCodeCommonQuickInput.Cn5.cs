namespace Scripts.Hotfix
{
    public partial class CppNewCodeCommonQuickInput
    {
    }
}
