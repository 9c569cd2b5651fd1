using System;
using Dravilix.Morton3D.Player;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Names of the commit kinds (EventBuilder.EventType) sent when a question is finished.
    /// </summary>
    public static class FSFinishQuestionAnswer
    {
        /// <summary>The question is finished and the course goes on to the next one by itself.</summary>
        public const string AUTO_NEXT = nameof(EventBuilder.EventType.Finish);
    }
}
