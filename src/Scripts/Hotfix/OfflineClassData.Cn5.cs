namespace Scripts.Hotfix
{
    public partial class OfflineClassData
    {
    }
}
