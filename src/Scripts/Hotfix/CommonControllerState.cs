namespace Scripts.Hotfix
{
    /// <summary>
    /// The pages of the live room's "state" controller, shared by every live-class screen.
    /// </summary>
    public enum CommonControllerState
    {
        /// <summary>The class is live and the teacher is on screen.</summary>
        CONTROLLER_STATE_NORMAL = 0,

        /// <summary>Waiting for the teacher to start the live class.</summary>
        CONTROLLER_STATE_WAIT_LIVE = 1,

        /// <summary>The stream needs a refresh (e.g. the teacher left or came back).</summary>
        CONTROLLER_STATE_REFRESH = 2,

        /// <summary>The network failed; a refresh button is offered.</summary>
        CONTROLLER_STATE_NET_ERROR = 3,

        /// <summary>The live class has ended.</summary>
        CONTROLLER_STATE_LIVE_END = 4,

        /// <summary>The live class is over and the pupil may go on.</summary>
        CONTROLLER_STATE_LIVE_OVER_GO = 5,

        /// <summary>There is no live class.</summary>
        CONTROLLER_STATUE_EMPTY = 6,
    }
}
