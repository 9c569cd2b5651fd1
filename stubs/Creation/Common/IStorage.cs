// Stand-in for the 3D creation engine's IStorage (the engine is not here): a stored file that is
// loaded from the cloud.
using Hetu.IDE;

namespace VeryFS.Creation.Common
{
    /// <summary>A stored file: where it comes from and how loading went.</summary>
    public interface IStorage
    {
    }
}
