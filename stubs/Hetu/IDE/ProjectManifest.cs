// Stand-in for the block IDE's project manifest (the block IDE is not here): what identifies a
// project across copies.
namespace Hetu.IDE
{
    /// <summary>What identifies a project across copies: its uuid and name.</summary>
    public class ProjectManifest
    {
        public string uuid = System.Guid.NewGuid().ToString("N");

        public ProjectManifest Clone()
        {
            return (ProjectManifest)MemberwiseClone();
        }
    }
}
