/*
 * Provides the value types stored in attributes: int, float, string, bool and a generic list, all
 * behind the abstract AttributeValue. The base class supplies loose conversions that test the
 * runtime subclass in a fixed order and otherwise fall back to parsing ToString(), so callers can
 * read any scalar as an int, float or bool. Each subclass implements comparison, boxing through
 * GetValue, and Clone. ArrayValue<T> deep-copies its elements when cloned.
 */
using System;
using System.Collections.Generic;

namespace Dravilix.Morton3D.Player
{
    public abstract class AttributeValue
    {
        /// <summary>
        /// Subclasses compare directly against a value of their own type; otherwise they pass the
        /// boxed result of obj.GetValue() to the primitive's CompareTo(object).
        /// </summary>
        public abstract int CompareTo(AttributeValue obj);

        public abstract object GetValue();

        public abstract AttributeValue Clone();

        /// <summary>
        /// Floats truncate toward zero (2.9 gives 2, -2.9 gives -2) and booleans map to 1 or 0.
        /// Anything else must parse as an integer from ToString(), so a StringValue of "42" gives
        /// 42, while "4.5" throws InvalidCastException.
        /// </summary>
        public int ToInt()
        {
            IntValue v1 = this as IntValue;
            if (v1 != null) return v1.value;

            FloatValue v2 = this as FloatValue;
            if (v2 != null) return (int) v2.value;

            BooleanValue v3 = this as BooleanValue;
            if (v3 != null) return v3.value ? 1 : 0;

            int n;
            if (Int32.TryParse(ToString(), out n))
                return n;

            throw new InvalidCastException(GetType().Name + ".ToInt(): " + ToString());
        }

        /// <summary>
        /// Text goes through float.TryParse with the current culture, so "3.5" parses only where
        /// the culture uses a dot as its decimal separator; unparsable text throws
        /// InvalidCastException.
        /// </summary>
        public float ToFloat()
        {
            FloatValue v1 = this as FloatValue;
            if (v1 != null) return v1.value;

            IntValue v2 = this as IntValue;
            if (v2 != null) return v2.value;

            BooleanValue v3 = this as BooleanValue;
            if (v3 != null) return v3.value ? 1 : 0;

            float n;
            if (float.TryParse(ToString(), out n))
                return n;

            throw new InvalidCastException(GetType().Name + ".ToFloat(): " + ToString());
        }

        /// <summary>
        /// A float is truncated before the zero test, so 0.5 yields false and 1.2 yields true. Any
        /// other value is true only when its text equals "true" ignoring case, so "1" or "yes" give
        /// false.
        /// </summary>
        public bool ToBoolean()
        {
            BooleanValue v1 = this as BooleanValue;
            if (v1 != null) return v1.value;

            IntValue v2 = this as IntValue;
            if (v2 != null) return v2.value != 0;

            FloatValue v3 = this as FloatValue;
            if (v3 != null) return (int) v3.value != 0;

            return string.Compare(ToString(), "true", StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Succeeds only when the runtime type is exactly ArrayValue&lt;StringValue&gt;; an
        /// ArrayValue&lt;IntValue&gt; fails the cast and throws. The same instance is returned, not
        /// a copy.
        /// </summary>
        public ArrayValue<StringValue> ToStringArray()
        {
            ArrayValue<StringValue> v = this as ArrayValue<StringValue>;
            if (v != null) return v;

            throw new InvalidCastException(GetType().Name + ".ToStringArray(): " + ToString());
        }

        public ArrayValue<IntValue> ToIntArray()
        {
            ArrayValue<IntValue> v = this as ArrayValue<IntValue>;
            if (v != null) return v;

            throw new InvalidCastException(GetType().Name + ".ToIntArray(): " + ToString());
        }

        public static ArrayValue<IntValue> NewIntArray()
        {
            return new ArrayValue<IntValue>();
        }

        public static ArrayValue<StringValue> NewStringArray()
        {
            return new ArrayValue<StringValue>();
        }
    }

    public class IntValue : AttributeValue
    {
        public int value;


        public override string ToString()
        {
            return value.ToString();
        }

        public override int CompareTo(AttributeValue obj)
        {
            var typed = obj as IntValue;
            if (typed != null)
            {
                return value.CompareTo(typed.value);
            }
            else
            {
                return value.CompareTo(obj.GetValue());
            }
        }

        public override object GetValue()
        {
            return value;
        }

        /// <summary>
        /// The field is copied into a new object, so later changes to either value do not affect
        /// the other.
        /// </summary>
        public override AttributeValue Clone()
        {
            return new IntValue() {value = value};
        }
    }

    public class FloatValue : AttributeValue
    {
        public float value;

        /// <summary>
        /// Formats with the current culture, the same culture ToFloat parses with, so a round trip
        /// through text keeps the decimal separator consistent.
        /// </summary>
        public override string ToString()
        {
            return value.ToString();
        }

        public static explicit operator float(FloatValue v)
        {
            return v.value;
        }

        public override int CompareTo(AttributeValue obj)
        {
            var typed = obj as FloatValue;
            if (typed != null)
            {
                return value.CompareTo(typed.value);
            }
            else
            {
                return value.CompareTo(obj.GetValue());
            }
        }

        public override object GetValue()
        {
            return value;
        }

        public override AttributeValue Clone()
        {
            return new FloatValue() {value = value};
        }
    }

    public class StringValue : AttributeValue
    {
        public string value;

        public override string ToString()
        {
            // Returns null when value is null; ToInt and ToFloat then throw, and ToBoolean gives
            // false.
            return value;
        }

        public static explicit operator string(StringValue v)
        {
            return v.value;
        }

        public override int CompareTo(AttributeValue obj)
        {
            var typed = obj as StringValue;
            if (typed != null)
            {
                // Ordinal comparison orders by UTF-16 code units regardless of culture, so "B"
                // sorts before "a".
                return string.Compare(value, typed.value, StringComparison.Ordinal);
            }
            else
            {
                return value.CompareTo(obj.GetValue());
            }
        }

        public override object GetValue()
        {
            return value;
        }

        public override AttributeValue Clone()
        {
            return new StringValue() {value = value};
        }
    }

    public class BooleanValue : AttributeValue
    {
        public bool value;

        public override string ToString()
        {
            // Gives "True" or "False", which ToBoolean's case-insensitive test accepts.
            return value.ToString();
        }

        public static explicit operator bool(BooleanValue v)
        {
            return v.value;
        }

        public override int CompareTo(AttributeValue obj)
        {
            var typed = obj as BooleanValue;
            if (typed != null)
            {
                return value.CompareTo(typed.value);
            }
            else
            {
                return value.CompareTo(obj.GetValue());
            }
        }

        public override object GetValue()
        {
            return value;
        }

        public override AttributeValue Clone()
        {
            return new BooleanValue() {value = value};
        }
    }

    public abstract class ArrayValueBase : AttributeValue
    {
        /// <summary>
        /// Elements are kept as object so the non-generic base can hold them; ArrayValue&lt;T&gt;
        /// adds only T instances through Add.
        /// </summary>
        protected readonly List<object> values = new List<object>();
    }

    public class ArrayValue<T> : ArrayValueBase where T : AttributeValue, new()
    {
        public override int CompareTo(AttributeValue obj)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the live backing list, so changes made through it show up in this array.
        /// </summary>
        public override object GetValue()
        {
            return values;
        }

        /// <summary>
        /// Deep copy: each element is cloned, so editing a string in the clone leaves the source
        /// unchanged.
        /// </summary>
        public override AttributeValue Clone()
        {
            var newArr = new ArrayValue<T>();

            for (var i = 0; i < values.Count; i++)
            {
                var val = (AttributeValue) values[i];
                newArr.values.Add(val.Clone());
            }

            return newArr;
        }

        public int Count => values.Count;

        /// <summary>
        /// An out-of-range index throws ArgumentOutOfRangeException from the list.
        /// </summary>
        public T this[int idx] => values[idx] as T;

        public void Add(T ele)
        {
            values.Add(ele);
        }

        public void RemoveAll()
        {
            values.Clear();
        }

        public void RemoveAt(int idx)
        {
            values.RemoveAt(idx);
        }
    }
}
