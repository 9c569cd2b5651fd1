/*
 * Defines message bodies for plain text and for AI chat markers: a titled divider, an
 * end-of-answer flag and a placeholder shown while an AI reply is pending. The placeholder
 * measures time with realtimeSinceStartup in seconds, so its timeout is not affected by game time
 * scaling. ResetWaitStartTime restarts the timer and sets isWaiting again.
 */
namespace Scripts.Hotfix
{
public class TextMsgBody : MsgBody
{
    public string content;



    public TextMsgBody(string content) 
    {
        this.content  = content;
    }
}

public class AISplitBarMsgBody : MsgBody
{
    //AI消息分割，使用该Msgbody 可以形成单独的一个分割线，可在AI聊天中分割不同的对话
    public string title ="—— 分割线 ——";
    
    public AISplitBarMsgBody(string s)
    {
        // This constructor always replaces the default title, so a null argument leaves the title
        // null.
        title = s;
    }
}

public class AIEndMsgBody : MsgBody
{
    //AI消息回答结束
    public bool isLoading = false;
    public AIEndMsgBody(bool status)
    {
        isLoading = status;
    }
}
public class AIAnswerWaitMsgBody : MsgBody
{
    /// <summary>
    /// 当前占位符绑定的AI消息类型
    /// </summary>
    public IMMessage.MessageType waitMessageType;
    
    /// <summary>
    /// 当前占位符绑定的msgId
    /// </summary>
    public string waitMsgId = "";
    
    /// <summary>
    /// 是否正在等待AI回复
    /// </summary>
    public bool isWaiting = true;
    
    /// <summary>
    /// 等待开始时间
    /// </summary>
    public float waitStartTime = 0f;
    public AIAnswerWaitMsgBody(string waitMsgId, IMMessage.MessageType t)
    {
        this.waitMsgId = waitMsgId;
        waitMessageType = t;
        // The timer starts when the placeholder is created.
        waitStartTime = UnityEngine.Time.realtimeSinceStartup;
    }
    
    /// <summary>
    /// 检查是否超时
    /// </summary>
    /// <param name="timeoutDuration">超时时间（秒）</param>
    /// <returns>是否超时</returns>
    public bool IsTimeout(float timeoutDuration)
    {
        // Example: started at 10.0 s with a timeout of 30 gives true from 40.0 s on, because the
        // test is inclusive.
        return UnityEngine.Time.realtimeSinceStartup - waitStartTime >= timeoutDuration;
    }
    
    /// <summary>
    /// 重置等待时间（收到新消息时调用）
    /// </summary>
    public void ResetWaitStartTime()
    {
        waitStartTime = UnityEngine.Time.realtimeSinceStartup;
        // Also sets isWaiting back to true, in case it had been cleared.
        isWaiting = true;
    }
}
}
