// Stand-in for the block IDE's Hetu.IDE.Project (the block IDE is not here): the members of a
// project that use engine types.
using UnityEngine;

namespace Hetu.IDE
{
    public partial class Project
    {
        /// <summary>The stage size the project was designed for, in UI pixels.</summary>
        public Vector2 DesignStageViewport = new Vector2(MathUtils.StageWidth, MathUtils.StageHeight);
    }
}
