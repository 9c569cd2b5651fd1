using System;

namespace Scripts.Hotfix
{
    /// <summary>
    /// What the home page tells of the room the learner came from.
    /// </summary>
    public class HomeDataProxy
    {
        /// <summary>Whether the learner is in a PK (contest) room.</summary>
        public bool isPKRoom;
    }
}
