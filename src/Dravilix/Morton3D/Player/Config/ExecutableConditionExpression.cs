/******************************************************************************
* 用于条件判断的表达式表达式                                                          
*                                                                                                        
*    ConditionValue是只读的                                                         
*                                                                                                                              
******************************************************************************/
using org.matheval;
using System;
using System.Collections.Generic;
using UnityEngine;
using Dravilix.Morton3D.Runtime;
#pragma warning disable 0184
namespace Dravilix.Morton3D.Player.Config
{
    /// <summary>
    /// Wraps a matheval Expression that is parsed once from the condition script. Each read of
    /// ConditionValue binds the current value of every supplied variable under its name and then
    /// evaluates the expression.
    /// </summary>
    public class ExecutableConditionExpression : IConditionExpression
    {
        private Expression _evaluator = null;

        private string _executeCode;
        private Dictionary<string, EventVar> _vars = new Dictionary<string, EventVar>();

        public ExecutableConditionExpression(Dictionary<string, EventVar> vars, string executeCode)
        { 
            _executeCode = executeCode;
            _vars = vars;
            _evaluator = new Expression(_executeCode);
        }

        public bool ConditionValue
        {
            get
            {
                try
                {
                    // Values are bound again on every read, so the result reflects the variables
                    // at that moment, including values that FuncVar delegates recompute.
                    foreach (var item in _vars)
                    {
                        _evaluator.Bind(item.Key, item.Value.value);
                    }
                    // A result that is not a bool makes this cast throw. The catch below then
                    // turns that into false.
                    var isOk = (bool)_evaluator.Eval(); // true|false

                    return isOk;
                }
                catch (Exception ex)
                {
                    // Any failure, whether in binding, evaluating or casting, is only logged, and
                    // the condition reads as false.
                    MortonLog.Info("[ExecutableConditionExpression]evalue code={0} failed!, error={1}", _executeCode, ex.Message);
                }
                return false;
            }
        }
    }
}
#pragma warning restore 0184
