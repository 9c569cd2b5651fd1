/*
 * Behaviour-tree action that, each time it runs, resets the held question's timing with
 * ResetTime(true) and then returns whatever the base LearningAction execution returns.
 */
using System;
using Dravilix.Morton3D.Player.Config;
using VeryFS.BehaviorTree.Runtime;

namespace Dravilix.Morton3D.Player
{
    //设置题目开始时间操作
    public class QuestionBeginAction: LearningAction
    {
        private readonly Question _obj;
        private Func<bool> _conditionFunc;
        public QuestionBeginAction(IPlayer player, Question question)
            : base(player)
        {
            _obj = question;
        }
        
        //重置所有时间
        protected override BTNodeStatus OnExecute()
        {
            _obj.ResetTime(true);
            return base.OnExecute();
        }
    }
}
