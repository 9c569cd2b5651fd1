namespace Scripts.Hotfix.Proxies
{
    public partial class MortonLearningProxy
    {
    }
}
