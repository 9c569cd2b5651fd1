// Stand-in for the block IDE's Hetu.IDE.IDEQualityRequestMessage (the 3D creation engine is not
// here): asks the running project to change its quality.
using VeryFS.Creation.Runtime;

namespace Hetu.IDE
{
    /// <summary>Asks the running project to switch to <see cref="setting"/>.</summary>
    public class IDEQualityRequestMessage : Message
    {
        public CreationQualitySetting setting;
    }
}
