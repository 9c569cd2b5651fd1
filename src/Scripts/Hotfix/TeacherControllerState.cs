namespace Scripts.Hotfix
{
    /// <summary>
    /// The pages of the live room's "teacher state" controller; also the teacher states the live
    /// player reports (0 present).
    /// </summary>
    public enum TeacherControllerState
    {
        /// <summary>The teacher is in the room.</summary>
        CONTROLLER_STATE_EXIST = 0,

        /// <summary>The teacher has left the room.</summary>
        CONTROLLER_STATE_LEAVE = 1,
    }
}
