namespace Scripts.Hotfix
{
    /// <summary>Members that AppProxy.10.cs uses.</summary>
    public partial class AppProxy
    {
        /// <summary>Sends the class-center API requests.</summary>
        private readonly ClassCenterRequestHandler requestHandler = new ClassCenterRequestHandler();
    }
}
