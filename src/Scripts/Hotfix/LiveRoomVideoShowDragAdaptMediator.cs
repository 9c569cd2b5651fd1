/*
 * Binds the drag video-show mediator to the adapted small-class main view under its own name.
 */
using Scripts.Application;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("LiveRoomAdaptSmallClass.Main")]

    public class LiveRoomVideoShowDragAdaptMediator : LiveRoomVideoShowDragMediator
    {
        public override string MediatorName => "LiveRoomVideoShowDragAdaptMediator";
    }
}
