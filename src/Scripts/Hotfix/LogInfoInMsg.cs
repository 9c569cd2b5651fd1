using System;

namespace Scripts.Hotfix
{
    /// <summary>
    /// One line of a live room's log that is sent along with the room's messages: the channel,
    /// the learner, how important it is, the text and when it happened.
    /// </summary>
    public class LogInfoInMsg
    {
        /// <summary>How important a log line is.</summary>
        public enum MessageLevel
        {
            Info,
        }

        public string channelId;
        public long userId;
        public MessageLevel level;
        public string message;
        public DateTime time;

        public LogInfoInMsg(string channelId, long userId, MessageLevel level, string message, DateTime time)
        {
            this.channelId = channelId;
            this.userId = userId;
            this.level = level;
            this.message = message;
            this.time = time;
        }
    }
}
