using Dravilix.Morton3D.Player.Config;
using Scripts.Application;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// 游戏题数据
    /// </summary>
    public class QuestionGameData
    {
    }

    public class QuestionGameDataGold : QuestionGameData
    {
        /// <summary>
        /// 本题是否有金宝石
        /// </summary>
        public bool hasGold { get; set; } = true;
        /// <summary>
        /// true表示是作业
        /// </summary>
        public bool isHomework { get; set; } = false;
        /// <summary>
        /// -1表示不用区分是否首次正确 0表示一次错误 1表示一次正确
        /// </summary>
        public int isFirstTryCorrect { get; set; } = -1;
    }
}
