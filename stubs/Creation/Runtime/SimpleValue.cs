// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.SimpleValue (the engine is not
// here): a loosely typed value that scripts pass around.
using System;
using System.Globalization;

namespace VeryFS.Creation.Runtime
{
    /// <summary>A value held as text, number or flag, read back as any of them.</summary>
    public class SimpleValue
    {
        private object mValue;

        public SimpleValue()
        {
        }

        public SimpleValue(object value)
        {
            mValue = value;
        }

        /// <summary>The held value as it was set.</summary>
        public object Raw => mValue;

        /// <summary>Sets a text value.</summary>
        public void Set(string value)
        {
            mValue = value;
        }

        /// <summary>Sets a flag.</summary>
        public void SetBool(bool value)
        {
            mValue = value;
        }

        /// <summary>Sets any value.</summary>
        public void Assign(object value)
        {
            mValue = value is SimpleValue other ? other.mValue : value;
        }

        /// <summary>The value as text ("" when empty; numbers in invariant form).</summary>
        public string AsString
        {
            get
            {
                switch (mValue)
                {
                    case null:
                        return string.Empty;
                    case bool b:
                        return b ? "true" : "false";
                    case IFormattable f:
                        return f.ToString(null, CultureInfo.InvariantCulture);
                    default:
                        return mValue.ToString();
                }
            }
        }

        /// <summary>The value as a number (0 when it is not one).</summary>
        public float AsFloat
        {
            get
            {
                switch (mValue)
                {
                    case null:
                        return 0f;
                    case bool b:
                        return b ? 1f : 0f;
                    case IConvertible c when !(mValue is string):
                        return Convert.ToSingle(c, CultureInfo.InvariantCulture);
                    default:
                        float.TryParse(AsString, NumberStyles.Float, CultureInfo.InvariantCulture, out var f);
                        return f;
                }
            }
        }

        /// <summary>The value as a whole number (rounded; 0 when it is not a number).</summary>
        public int AsInt => (int)Math.Round(AsFloat);

        public override string ToString()
        {
            return AsString;
        }
    }
}
