namespace Scripts.Hotfix
{
    /// <summary>
    /// The small-class live room's own page of the "state" controller, after the pages of
    /// <see cref="CommonControllerState"/>.
    /// </summary>
    public enum AdaptSmallControllerState
    {
        /// <summary>The pupil is learning in the course player; the teacher's video is hidden.</summary>
        CONTROLLER_STATE_LEARNING = CommonControllerState.CONTROLLER_STATUE_EMPTY + 1,
    }
}
