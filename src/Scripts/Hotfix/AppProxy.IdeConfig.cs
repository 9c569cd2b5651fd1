namespace Scripts.Hotfix
{
    public partial class AppProxy
    {
        /// <summary>Settings of the code IDEs.</summary>
        public IDEConfigModel IDEConfigModel { get; } = new IDEConfigModel();
    }
}
