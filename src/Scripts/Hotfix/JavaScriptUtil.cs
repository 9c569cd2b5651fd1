using System;
using System.Collections.Generic;
using System.Globalization;
using LitJson;
using org.matheval;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The calculator of course variables that the web side does: each server-calculated
    /// variable's name carries its formula after the marker "ServerCalCul" and a separator
    /// (':' '=' or '_'), e.g. "ServerCalCul:a+b*2"; the formula is evaluated with the values given.
    /// </summary>
    public static class JavaScriptUtil
    {
        private const string Marker = "ServerCalCul";

        /// <summary>
        /// Calculates the request's variables at once (so no answer is ever "wait"). The answer is
        /// {code, message, requestId, status, values}: code 0 (Success) with status "success" when
        /// every formula was evaluated, else status "fail" and a message naming the first that was
        /// not; asked again with a <paramref name="requestId"/> (a pending request, which never
        /// happens here), code 1 and status "fail".
        /// </summary>
        public static FSTask<JsonData> CalculServerCalcu(RequestServerCalculData data, string requestId = null)
        {
            JsonData answer;
            if (!string.IsNullOrEmpty(requestId))
            {
                answer = new JsonData();
                answer["code"] = (int)AppLoggableException.ErrorCode.Failed;
                answer["message"] = "no pending request " + requestId;
                answer["requestId"] = requestId;
                answer["status"] = "fail";
                return FSTask.FromResult(answer);
            }

            requestId = Guid.NewGuid().ToString("N");
            answer = new JsonData();
            answer["code"] = (int)AppLoggableException.ErrorCode.Success;
            answer["requestId"] = requestId;
            JsonData values = new JsonData();
            values.SetJsonType(JsonType.Object);
            string failure = null;
            if (data != null && data.variables != null)
            {
                foreach (string name in data.variables)
                {
                    string formula = FormulaOf(name);
                    try
                    {
                        values[name] = Convert.ToString(Calculate(formula, null), CultureInfo.InvariantCulture);
                    }
                    catch (Exception e)
                    {
                        failure = failure ?? $"{name}: {e.Message}";
                    }
                }
            }
            answer["values"] = values;
            answer["status"] = failure == null ? "success" : "fail";
            answer["message"] = failure ?? string.Empty;
            return FSTask.FromResult(answer);
        }

        /// <summary>Evaluates <paramref name="formula"/> with the variables given (a decimal, bool or text).</summary>
        public static object Calculate(string formula, IDictionary<string, object> variables)
        {
            if (string.IsNullOrWhiteSpace(formula))
            {
                throw new FormatException("no formula");
            }
            Expression expression = new Expression(formula);
            if (variables != null)
            {
                foreach (KeyValuePair<string, object> pair in variables)
                {
                    expression.Bind(pair.Key, pair.Value);
                }
            }
            return expression.Eval();
        }

        private static string FormulaOf(string variableName)
        {
            if (string.IsNullOrEmpty(variableName))
            {
                return string.Empty;
            }
            int at = variableName.IndexOf(Marker, StringComparison.Ordinal);
            if (at < 0)
            {
                return string.Empty;
            }
            string rest = variableName.Substring(at + Marker.Length);
            if (rest.Length > 0 && (rest[0] == ':' || rest[0] == '=' || rest[0] == '_'))
            {
                rest = rest.Substring(1);
            }
            return rest;
        }
    }
}
