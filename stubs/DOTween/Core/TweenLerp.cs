// Stand-in helper of DOTween's value plugins (the library is not here): interpolates numbers and
// structs made of numbers (vectors, colours, rects) field by field.
using System;
using System.Reflection;

namespace DG.Tweening.Core
{
    /// <summary>Linear interpolation between two values of type <typeparamref name="T"/>.</summary>
    public static class TweenLerp<T>
    {
        private static readonly FieldInfo[] fields = FindFields();

        /// <summary>The value a fraction <paramref name="p"/> of the way from a to b.</summary>
        public static T Lerp(T a, T b, float p)
        {
            object oa = a;
            object ob = b;
            if (oa is float)
            {
                return (T)(object)((float)oa + ((float)ob - (float)oa) * p);
            }
            if (oa is double)
            {
                return (T)(object)((double)oa + ((double)ob - (double)oa) * p);
            }
            if (oa is int)
            {
                return (T)(object)(int)Math.Round((int)oa + ((int)ob - (int)oa) * (double)p);
            }
            if (oa is long)
            {
                return (T)(object)(long)Math.Round((long)oa + ((long)ob - (long)oa) * (double)p);
            }
            if (fields.Length > 0 && oa != null && ob != null)
            {
                object result = oa;
                foreach (FieldInfo f in fields)
                {
                    f.SetValue(result, LerpField(f.GetValue(oa), f.GetValue(ob), p));
                }
                return (T)result;
            }
            return p >= 1f ? b : a;
        }

        private static object LerpField(object a, object b, float p)
        {
            if (a is float)
            {
                return (float)a + ((float)b - (float)a) * p;
            }
            if (a is double)
            {
                return (double)a + ((double)b - (double)a) * p;
            }
            if (a is int)
            {
                return (int)Math.Round((int)a + ((int)b - (int)a) * (double)p);
            }
            if (a is byte)
            {
                return (byte)Math.Max(0, Math.Min(255, Math.Round((byte)a + ((byte)b - (byte)a) * (double)p)));
            }
            return p >= 1f ? b : a;
        }

        private static FieldInfo[] FindFields()
        {
            Type t = typeof(T);
            if (!t.IsValueType || t.IsPrimitive || t.IsEnum)
            {
                return new FieldInfo[0];
            }
            FieldInfo[] all = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (FieldInfo f in all)
            {
                Type ft = f.FieldType;
                if (ft != typeof(float) && ft != typeof(double) && ft != typeof(int) && ft != typeof(byte))
                {
                    return new FieldInfo[0];
                }
            }
            return all;
        }
    }
}
