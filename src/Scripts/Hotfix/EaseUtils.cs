/*
 * Maps the easing names chosen in block drop-lists to FairyGUI EaseType values, using each name's
 * position in one shared array.
 */
using System;

using FairyGUI;

namespace Scripts.Hotfix
{
    internal static class EaseUtils
    {
        public static string[] easingTypes =
        {
            "linear", "sine in", "sine out", "sine inout", "quad in", "quad out", "quad inout", "cubic in", "cubic out", "cubic inout"
            , "quart in", "quart out", "quart inout", "quint in", "quint out", "quint inout", "expo in", "expo out", "expo inout"
            , "circ in", "circ out", "circ inout", "elastic in", "elastic out", "elastic inout", "back in", "back out", "back inout"
            , "bounce in", "bounce out", "bounce inout"
        };

        public static EaseType GetEaseType(string easeType)
        {
            var index = Array.IndexOf(easingTypes, easeType);
            EaseType easeT = EaseType.Linear;
            if (index != -1)
            {
                // This relies on EaseType values following the array's order from Linear. For
                // example, "sine out" at index 2 becomes Linear + 2. A name not in the array falls
                // back to Linear.
                easeT = (EaseType)(((int)EaseType.Linear) + index);
            }
            return easeT;
        }
    }
}
