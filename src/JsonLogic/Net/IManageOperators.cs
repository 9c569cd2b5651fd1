/*
 * Declares a JSON Logic operator registry keyed by name, and the Apply call that evaluates a
 * JToken rule against data.
 */
using System;
using Newtonsoft.Json.Linq;

namespace JsonLogic.Net
{
    public interface IManageOperators
    {
        void AddOperator(string name, Func<IProcessJsonLogic, JToken[], object, object> operation);
        Func<IProcessJsonLogic, JToken[], object, object> GetOperator(string name);
        void DeleteOperator(string name);
    }

    public interface IProcessJsonLogic
    {
        object Apply(JToken rule, object data);
    }
}
