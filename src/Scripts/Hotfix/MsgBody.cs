using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Base class for all chat message bodies.
    /// </summary>
    public class MsgBody
    {
        /// <summary>
        /// 扩展数据
        /// </summary>
        public JsonData extraData;
        
        /// <summary>
        /// -1 ： 撤回状态未用到默认状态  0老师撤回 1 学生撤回
        /// </summary>
        public int recallStatus = -1;
    }
}
