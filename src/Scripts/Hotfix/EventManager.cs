/*
 * Keeps a process-wide table of named string values with change callbacks. FireEvent stores the
 * value and then notifies that variable's subscribers, and Get reads the last stored value at any
 * time. A subscriber added after a FireEvent is not called back for it and must use Get.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Scripts.Hotfix
{
    public static class EventManager
    {
        // 事件订阅表，每个变量名映射到一个回调列表，回调接收两个参数：变量名和值
        private static readonly Dictionary<string, List<Action<string, string>>> _listeners = new();

        // 变量值存储
        private static readonly Dictionary<string, string> _values = new();

        public static void Subscribe(string variable, Action<string, string> callback)
        {
            if (!_listeners.TryGetValue(variable, out var list))
            {
                list = new List<Action<string, string>>();
                _listeners[variable] = list;
            }

            // Each delegate is kept once per variable, so subscribing twice still gives one call
            // per event.
            if (!list.Contains(callback))
                list.Add(callback);
        }

        public static void Unsubscribe(string variable, Action<string, string> callback)
        {
            if (_listeners.TryGetValue(variable, out var list))
                list.Remove(callback);
        }

        public static void FireEvent(string variable, string value)
        {
            // Stored before the subscriber check, so values are kept even for variables nobody
            // listens to.
            _values[variable] = value;

            if (!_listeners.TryGetValue(variable, out var list) || list.Count == 0)
                return;

            var toExecute = new List<Action<string, string>>(list); // 遍历副本，允许回调中修改订阅
            foreach (var cb in toExecute) cb(variable, value);
        }

        public static string Get(string variable)
        {
            // Missing variables and stored nulls both come back as an empty string.
            _values.TryGetValue(variable, out var value);
            return value ?? string.Empty; // 返回空字符串而不是 null
        }

        public static void UnsubscribeAll(Action<string, string> callback)
        {
            // Removes the delegate under every variable but leaves the lists, possibly now empty,
            // in the table.
            foreach (var list in _listeners.Values) list.Remove(callback);
        }

        public static void ClearAllValues()
        {
            // Subscriptions survive; only the stored values go.
            _values.Clear();
        }

        public static void ClearValue(string variable)
        {
            _values.Remove(variable);
        }

        public static void Reset()
        {
            _listeners.Clear();
            _values.Clear();
            // 清空所有订阅和变量值
        }
    }
}
