namespace Scripts.Hotfix
{
    /// <summary>
    /// The live room's "state" controller pages that must not be replaced by teacher or course
    /// changes (the same numbers as <see cref="CommonControllerState"/>).
    /// </summary>
    public enum LiveUIState
    {
        /// <summary>The live class has ended (the room is left after a countdown).</summary>
        eLiveUIState_Locked = CommonControllerState.CONTROLLER_STATE_LIVE_END,

        /// <summary>The live class is over and the pupil may go on to learn.</summary>
        eLiveUIState_LockedOver = CommonControllerState.CONTROLLER_STATE_LIVE_OVER_GO,

        /// <summary>The network failed.</summary>
        eLiveUIState_NetError = CommonControllerState.CONTROLLER_STATE_NET_ERROR,
    }
}
