/*
 * Empty subclass of CodeQuestionRenderAction that passes the question, name, player and error
 * count straight to the base constructor and adds no behaviour.
 */
using Dravilix.Morton3D.Player.CPP;
using Scripts.Application;
using Scripts.Hotfix;
using DG.Tweening;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Player.CPP
{
    /**
     * 编程Ai回答
     */
    public class CPPQuestionRenderAction : CodeQuestionRenderAction
    {
        public CPPQuestionRenderAction(Question question, string name, IPlayer player, int errorCount) : base(question, name, player, errorCount)
        {
        }
    }
}
