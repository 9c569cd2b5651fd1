/*
 * Empty subclass of CodeQuestionRenderAction for the new C++ path that forwards all constructor
 * arguments to the base and adds no behaviour.
 */
using DG.Tweening;
using Dravilix.Morton3D.Player.CppNew;
using Scripts.Application;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Player.CPPNew
{
    /**
     * 编程Ai回答
     */
    public class CPPNewQuestionRenderAction : CodeQuestionRenderAction
    {
        public CPPNewQuestionRenderAction(Question question, string name, IPlayer player, int errorCount) : base(question, name, player, errorCount)
        {
        }
    }
}
