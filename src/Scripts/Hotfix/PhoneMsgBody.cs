namespace Scripts.Hotfix
{
/// <summary>
/// type is not described here.
/// </summary>
public class PhoneMsgBody : MsgBody
{
    /// <summary>
    /// 状态 1 开始电话 2结束电话
    /// </summary>
    public int status;
    
    /// <summary>
    /// 信息 "voiceCall/videoCall"
    /// </summary>
    public string info;
    
    /// <summary>
    /// 持续时间
    /// </summary>
    public int duration;
    
    public string type;
}
}
