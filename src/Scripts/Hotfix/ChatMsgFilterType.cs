/*
 * Three chat message filters, numbered 0 to 2.
 */
namespace Scripts.Hotfix
{
    public enum ChatMsgFilterType
    {
        All     = 0,  // 显示全部
        Teacher = 1,  // 显示老师消息
        Nothing = 2   // 显示啥也没有
    }
}
