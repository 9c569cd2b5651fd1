// Stand-in for the block IDE's Hetu.IDE.UI.CameraService (the block IDE is not here): the project
// service that holds the camera the stage is seen through.
using UnityEngine;
using VeryFS.Creation.Runtime;

namespace Hetu.IDE.UI
{
    /// <summary>The project service holding the stage camera.</summary>
    [CreationService("CameraService", false, true)]
    public class CameraService : VeryFS.Creation.Runtime.Object
    {
        public CameraService(ObjectDefine define, string id)
            : base(define, id)
        {
        }

        /// <summary>The camera the stage is seen through (null when none is made).</summary>
        public Camera current;
    }
}
