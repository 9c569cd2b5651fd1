/*
 * Wraps one conditional feedback: its condition script compiled into an expression, plus a
 * triggered flag. The constructor rewrites option, blank and answer-pattern comparisons so that
 * each also requires a matching _init variable. It then binds every listened variable to a default
 * with _init false, so a condition on a value not yet reported stays false. Trigger binds the
 * reported values and sets their _init to true. It also binds the current stay time, the wrong
 * count and, for time-range feedback, keyboard visibility, and then evaluates. A fired trigger
 * stays fired unless it is time-range, which is evaluated again on each call.
 */
using System.Text.RegularExpressions;
using org.matheval;

using Scripts.Hotfix;

using UnityEngine;
namespace Dravilix.Morton3D.Player
{
    public class QuestionFeedbackTrigger
    {
        public const string TAG = "[QuestionFeedbackTrigger]";

        public Config.QuestionFeedback feedback;
        public Expression expression;
        /// <summary>
        /// Holds the result of the last evaluation, and is false after an evaluation error.
        /// </summary>
        public bool triggered = false;

        /// <summary>
        /// 键盘是否显示
        /// </summary>
        private const string VarIsKeyBoardVisible = "isKeyboardVisible";

        public QuestionFeedbackTrigger(Config.QuestionFeedback feedback)
        {
            string scriptContent = feedback.conditionCodeScript;
            // Only scripts that name these parts are rewritten, and all others compile as written.
            if (scriptContent.Contains("_Option_") || scriptContent.Contains("_Blank_") || 
            // 向后兼容
            scriptContent.Contains("_answerPattern"))
            {
                string transformedScript = TransformConditionExpression(scriptContent);
                Debug.Log("[QuestionFeedbackTrigger]Transform " + scriptContent + " to " + transformedScript);
                scriptContent = transformedScript;
            }

            if(feedback.answerType == Config.QuestionFeedback.AnswerType.TIME_RANGE)
            {
                // Time-range conditions also require the keyboard to be hidden. For example, "x >
                // 5" becomes "(x > 5) && isKeyboardVisible == false".
                scriptContent = $"({scriptContent}) && {VarIsKeyBoardVisible} == false";
            }

            expression = new Expression(scriptContent);
            this.feedback = feedback;
            // Defaults are 0f for stay times, 0 for wrong counts, false for option and blank
            // values, an empty string for whole answer patterns and false for regex patterns. Each
            // _init is false. The order of checks matters: a name containing both _Blank_ and
            // _answerPattern skips the option and blank branch and falls through to the pattern
            // branches.
            if (null != feedback.listenVars)
            {
                foreach (string s in feedback.listenVars)
                {
                    if (s.Contains("_StayTime"))
                    {
                        expression.Bind(s, 0f);
                    }
                    else if (s.Contains("WrongNumber"))
                    {
                        expression.Bind(s, 0);
                    }
                    else if (s.Contains("_Option_") || (s.Contains("_Blank_") && !s.Contains("_answerPattern")))
                    {
                        expression.Bind(s + "_init", false);
                        expression.Bind(s, false);
                    }
                    else if(s.EndsWith("_answerPattern")){
                        expression.Bind(s + "_init", false);
                        expression.Bind(s, "");
                    }
                    else if (s.Contains("_answerPattern_regex_"))
                        {
                            expression.Bind(s + "_init", false);
                            expression.Bind(s, false);
                        }
                }
        }
    }
        public virtual bool Trigger(IQuestionElement element, System.Collections.Generic.Dictionary<string, object> varsDic = null)
        {
            // 触发过了就不用再检测了
            // 时间范围反馈不限制，多次出现
            if (triggered && feedback.answerType != Config.QuestionFeedback.AnswerType.TIME_RANGE)
            {
                return false;
            }
            //只绑定表达式相关变量
            if(varsDic != null)
            {
                // Only listened names found in varsDic are bound. Names that varsDic lacks keep
                // their earlier value and _init state.
                if (null != feedback.listenVars)
                {
                    foreach (string s in feedback.listenVars)
                    {
                        if(varsDic.ContainsKey(s))
                        {   // 参数表中只有属于表达式里所需要的参数，那么不是没有取到值就赋初值
                            expression.Bind(s + "_init", true);
                            expression.Bind(s, varsDic[s]);
                        }
                    }
                }
            }
            if (null != feedback.listenVars)
            {
                foreach (string s in feedback.listenVars)
                {
                    // Stay time and wrong count are refreshed on every call after varsDic, so they
                    // override any entry in it with the same name.
                    if (s.Contains("_StayTime"))
                    {
                        float currentTime = Time.realtimeSinceStartup;
                        expression.Bind(s, currentTime - element.EnterTime);
                    }
                    else if (s.Contains("WrongNumber"))
                    {
                        expression.Bind(s, element.WrongTimes);
                    }
                }  
            }

            // 绑定 隐藏状态
            if(this.feedback.answerType == Config.QuestionFeedback.AnswerType.TIME_RANGE)
            {
                // Either the system touch keyboard or the custom keyboard popup counts as visible.
                var isKeyboardVisible = TouchScreenKeyboard.visible || PopupDiyKeyboardMediator.Visible;
                expression.Bind(VarIsKeyBoardVisible, isKeyboardVisible);
            }

            try
            {
                // A non-boolean result fails the cast and is treated as not triggered.
                triggered = (bool)expression.Eval();
                if(triggered){
                    HotLog.Debug($"{TAG}Trigger id={feedback.id}, condition={feedback.conditionCodeScript} true!");
                }
            }
            catch (System.Exception e)
            {
                HotLog.Debug($"{TAG}Evalue condition error={e}");
                triggered = false;
            }
            
            return triggered;
        }

        /// <summary>
        /// 将类似 "var_out_386_Option_isRight == true" 的条件表达式
        /// 转换为 "(var_out_386_Option_isRight_init == true && var_out_386_Option_isRight == true)" 的形式
        /// </summary>
        /// <param name="expression">原始条件表达式</param>
        /// <returns>转换后的条件表达式</returns>
        public static string TransformConditionExpression(string expression)
        {
            // Null, empty or whitespace-only input is returned unchanged.
            if (string.IsNullOrWhiteSpace(expression))
                return expression;

            // 使用正则表达式匹配形如 "var_out_数字_选项名_isRight" 的模式
            // 匹配模式：var_out_数字_ + 任意字母数字下划线（作为选项名） + _isRight
            string pattern = @"(var_out_\d+_(\w+)_isRight)\s*(==|!=)\s*(true|false)";

            var result = Regex.Replace(expression, pattern, match =>
            {
                string varName = match.Groups[1].Value;         // var_out_386_Option_isRight
                string prefix = match.Groups[2].Value;          // Option
                string operatorSymbol = match.Groups[3].Value;  // ==
                string boolValue = match.Groups[4].Value;       // true

                // 提取前缀，例如从 "var_out_386_Option_isRight" 中提取 "var_out_386_" 部分
                Match prefixMatch = Regex.Match(varName, @"(var_out_\d+_)");
                // This match always succeeds, because group 1 begins with var_out_, digits and an
                // underscore.
                if (prefixMatch.Success)
                {
                    string varPattern = prefixMatch.Groups[1].Value; // var_out_386_
                    string isRightInitName =  varPattern + prefix + "_isRight_init == true";

                    return $"({isRightInitName} && {varName} {operatorSymbol} {boolValue})";
                }

                return expression; // 如果格式不匹配，返回原表达式
            });

            // 2. 匹配 Pattern 类型: var_out_386_answerPattern_xxx == 'some_string' 或 var_out_386_answerPattern_fill_xxx != 10
            // 这里的 (var_out_\d+_[^,\s\(\)]*?_answerPattern[^,\s\(\)]*?) 匹配 'var_out_' 后面到 '_answerPattern' 结束的整个变量名
            // *? 表示非贪婪匹配，以兼容变量名中可能存在的 _answerPattern 部分
            string patternPatternExpression = @"(var_out_\d+_(?:[^,\s\(\)]*?_)?answerPattern[^,\s\(\)]*?)\s*(==|!=)\s*('[^']*'|true|false|\d+)";

            // The second pass runs on the output of the first. For example,
            // "var_out_12_answerPattern_fill_a != 10" becomes
            // "(var_out_12_answerPattern_fill_a_init == true && var_out_12_answerPattern_fill_a !=
            // 10)".
            result = Regex.Replace(result, patternPatternExpression, match =>
            {
                string baseVarName = match.Groups[1].Value;         // var_out_386_answerPattern
                string operatorSymbol = match.Groups[2].Value;      // == 或 !=
                string conditionValue = match.Groups[3].Value;      // 'some_string' 或 true 或 10

                string isSetVarName = baseVarName + "_init";        // var_out_386_answerPattern_init
                
                // *******************************************************************
                // 注意：这里依赖 "initialization" 机制来赋初值
                // *******************************************************************
                return $"({isSetVarName} == true && {baseVarName} {operatorSymbol} {conditionValue})";
            });

            return result;
        }
    }
}
