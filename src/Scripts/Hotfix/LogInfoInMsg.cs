using System;

namespace Scripts.Hotfix
{
    /// <summary>One line of a live room's log: which room and user, how severe, what, and when.</summary>
    public class LogInfoInMsg
    {
        /// <summary>How severe a log line is.</summary>
        public enum MessageLevel
        {
            Info,
            Warning,
            Error,
        }

        public readonly string channelId;
        public readonly long userId;
        public readonly MessageLevel level;
        public readonly string message;
        public readonly DateTime time;

        public LogInfoInMsg(string channelId, long userId, MessageLevel level, string message, DateTime time)
        {
            this.channelId = channelId;
            this.userId = userId;
            this.level = level;
            this.message = message;
            this.time = time;
        }

        /// <summary>The line as text, e.g. "2026-01-02 10:00:00 [Info] room=abc user=7 JoinLiveRoomGroup abc 7".</summary>
        public override string ToString()
        {
            return $"{time:yyyy-MM-dd HH:mm:ss} [{level}] room={channelId} user={userId} {message}";
        }
    }
}
