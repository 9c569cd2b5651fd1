/*
 * An event variable whose value can come from a delegate. When a delegate is set, reads call it;
 * otherwise they fall back to the stored base value. The class also tracks whether the variable
 * takes part in export. It also tracks whether its exported text carries a string-type prefix,
 * which lets FromValue restore a string, int or bool from saved text. Subclasses change behaviour
 * by assigning _func, overriding value or turning export off.
 */
using System;
using Scripts.Hotfix;

namespace Dravilix.Morton3D.Player.Config
{
	/// <summary>
	/// 函数变量
	/// 通过函数获得当前变量的值
	/// </summary>
	public class FuncVar : EventVar
	{
		/// <summary>
		/// Value-type codes: STRING makes GetExportValue add STRING_PREFIX, so FromValue can tell
		/// saved strings from numbers and booleans.
		/// </summary>
		private const int NORMAL = 0;
		private const int STRING = 1;
		private const string STRING_PREFIX = "funcvarstringtype_";

		public const string TypeName = "func";
		private int valueType;
		override public string typeName => TypeName;

		/// <summary>
		/// 获取值的函数
		/// </summary>
		protected Func<object> _func;

		public override object value
		{
			get
			{
				// While a delegate is set, the setter still writes the base value, but reads keep
				// returning the delegate's result, so assignments do not show.
				if (_func != null)
					return _func();
				return base.value;
			}
			set
			{
				base.value = value;
			}
		}

		public FuncVar(string name) : this(name, null)
		{
			valueType = NORMAL;
		}

		/// <summary>
		/// Export is on by default; both NeedResetOnLoad and ShouldExport depend on it.
		/// </summary>
		private bool export = true;

		public FuncVar(string name, Func<Object> func) : base(name)
		{
			_func = func;
			valueType = NORMAL;
		}

        /// <summary>
        /// Returns this so the call can be chained after construction.
        /// </summary>
        public FuncVar SetAsString()
        {
            valueType = STRING;
            return this;
        }

		/// <summary>
		/// Returns this for chaining, as in NewFuncVar(...).SetExport(false).
		/// </summary>
		public FuncVar SetExport(bool export)
		{
			this.export = export;
			return this;
		}

        public override bool NeedResetOnLoad()
        {
            return export;
        }

        /// <summary>
        /// do not change value, just force update
        /// </summary>
        public override void Reset()
        {
        }

        /// <summary>
        /// Example: with the STRING type and a base export value of "abc", this returns
        /// "funcvarstringtype_abc".
        /// </summary>
        public override object GetExportValue()
        {
            switch (valueType)
            {
                case STRING:
                    return $"{STRING_PREFIX}{base.GetExportValue()}";
                default:
                    return base.GetExportValue();
            }
        }

        /// <summary>
        /// The checks run in order: prefix, then int, then bool. "12" becomes int 12 and "true"
        /// becomes bool true. "1.5" matches none, so value is left unchanged and valueType stays
        /// NORMAL.
        /// </summary>
        public override void FromValue(string val)
        {
            valueType = NORMAL;
            if (val.StartsWith(STRING_PREFIX))
            {
                valueType = STRING;
                // Replace removes every occurrence of the prefix in the text, not only the leading
                // one.
                this.value = val.Replace(STRING_PREFIX, string.Empty);
                HotLog.Debug("[MortonBranch]Func var is string, storaged value=" + val + ", parsed value=" + this.value);
            }
            else if (int.TryParse(val, out int v))
            {
                this.value = v;
            }
            else if (bool.TryParse(val, out bool b))
            {
                this.value = b;
            }
        }

        /// <summary>
        /// needs to export var
        /// attributes: "name=course-do" "value=non_zero_value"
        /// for example:
        /// know,{"eventType":"end","eventData":{"interruptType":"div_click","costSec":0.76,"selected":["53d507208bf15270b621b390de75e6b4_3"]},"eventTime":1611635634,"createdTimestampMs":1611635634762,"parentType":"arrangement","parentId":36956,"sourceType":"senseBackground","sourceId":36957,"arrangementId":36956,"businessKey":"","isOffline":false,"sessionId":"36956_-3217","positionId":"","sendTimestamp":1611635634,"sendRealTimestamp":1611635636,"realTimestamp":1611635636999}
        /// </summary>
        /// <returns></returns>
        public override bool ShouldExport()
        {
            // Exported only when export is on and the value is a non-empty string, a non-zero int,
            // or true. Any other type, null included, is never exported. The value read here goes
            // through the delegate when one is set.
            if (export)
            {
                if (value is string)
                {
                    var s = (string)value;
                    return !string.IsNullOrEmpty(s);
                }
                else if (value is int)
                {
                    return ((int)value) != 0;
                }
                else if (value is bool)
                {
                    return (bool)value;
                }

            }
            return false;
        }
    }
}
