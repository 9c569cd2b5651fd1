/*
 * Tracks one AI chat session's id, subject, activity flag and timing. Times are Unix milliseconds
 * from TimeUtil while the timeout is in seconds, so IsTimeout scales it by 1000. SetActive counts
 * as activity and also refreshes the last-update time.
 */
namespace Scripts.Hotfix
{
    public class IMAISession
    {
        /// <summary>
        /// 会话唯一标识
        /// </summary>
        public string sessionId;

        /// <summary>
        /// 会话创建时间的时间戳 1970.1.1 毫秒
        /// </summary>
        private long createTime;

        /// <summary>
        /// 会话最后更新时间的时间戳 1970.1.1 毫秒
        /// </summary>
        private long lastUpdateTime;

        /// <summary>
        /// 会话超时时常 单位秒
        /// </summary>
        private float timeoutDuration = 300f; // 默认5分钟超时

        private int subjectId = 0;
        
        /// <summary>
        /// 会话是否已激活（完整会话的开始与结束）
        /// </summary>
        private bool isActive = false;

        /// <summary>
        /// Creates a new session: creation and last-update times are both now, and the session
        /// starts inactive.
        /// </summary>
        public IMAISession(string id,int subjectId, float timeout = 300f)
        {
            sessionId = id;
            createTime = TimeUtil.GetTimestampMillisecond();
            lastUpdateTime = createTime;
            timeoutDuration = timeout;
            this.subjectId = subjectId;
        }
        /// <summary>
        /// Restores a saved session with the timestamps exactly as given, so it can already be
        /// timed out when created.
        /// </summary>
        public IMAISession(string id,long ct,long ud,bool ac,int subjectId, float timeout = 300f)
        {
            sessionId = id;
            createTime = ct;
            lastUpdateTime = ud;
            isActive = ac;
            timeoutDuration = timeout;
            this.subjectId = subjectId;
        }

        /// <summary>
        /// 检查会话是否超时
        /// </summary>
        public bool IsTimeout()
        {
            // Example: timeout 300 gives 300000 ms; with an update at 1,000,000 ms this is false
            // at 1,300,000 and true from 1,300,001 on, because the test is strictly greater.
            return TimeUtil.GetTimestampMillisecond() - lastUpdateTime > timeoutDuration * 1000;
        }

        /// <summary>
        /// 更新会话时间
        /// </summary>
        public void UpdateTime()
        {
            lastUpdateTime = TimeUtil.GetTimestampMillisecond();
        }

        /// <summary>
        /// 获取会话是否已激活
        /// </summary>
        public bool IsActive()
        {
            return isActive;
        }

        /// <summary>
        /// 设置会话激活状态
        /// </summary>
        public void SetActive(bool active)
        {
            isActive = active;
            UpdateTime();
        }

        public int GetSubjectId()
        {
            return subjectId;
        }
    }
}
