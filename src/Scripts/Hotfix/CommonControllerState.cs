namespace Scripts.Hotfix
{
    /// <summary>
    /// The pages of the live room's "state" controller, shared by every live-class screen (the
    /// special room's mediator uses the same page numbers: 1 and 2 are the end-of-live pages, 3 the
    /// network error).
    /// </summary>
    public enum CommonControllerState
    {
        /// <summary>The class is live and the teacher is on screen.</summary>
        CONTROLLER_STATE_NORMAL = 0,

        /// <summary>The live class has ended; the room is left after a countdown.</summary>
        CONTROLLER_STATE_LIVE_END = 1,

        /// <summary>The live class is over and the pupil may go on to learn.</summary>
        CONTROLLER_STATE_LIVE_OVER_GO = 2,

        /// <summary>The network failed; a refresh button is offered.</summary>
        CONTROLLER_STATE_NET_ERROR = 3,

        /// <summary>Waiting for the teacher to (re)start the live class.</summary>
        CONTROLLER_STATE_WAIT_LIVE = 4,

        /// <summary>The stream needs a refresh (e.g. the teacher came back).</summary>
        CONTROLLER_STATE_REFRESH = 5,

        /// <summary>There is no live class.</summary>
        CONTROLLER_STATUE_EMPTY = 6,
    }
}
