/*
 * Adds an operator block that rounds a number to a given count of decimal places and returns the
 * result as text. ReturnValue reads the count and the number from the block, clamps the count, and
 * formats through SafeRoundToString, which turns NaN and infinities into symbols before any
 * rounding.
 */
using System;
using UnityEngine;
using VeryFS.Creation.Runtime;
using VeryFS.Utilities;
using VeryFS.Creation.Common;
using VeryFS.Creation.Editor;
using Hetu.Block;
using Hetu.Block.Instructions;
using Hetu.IDE;

namespace Scripts.Hotfix
{
    [Hetu.IDE.HetuExtension("UI", false)]
    [BlockDefineExtensionHotfix("operators")]
    internal sealed class KeepNDecimalPlacesDefine : BlockDefineHotfixImpl<KeepNDecimalPlaces>
    {
        public override string Name => "KeepNDecimalPlaces";
        protected override void OnCreate(Hetu.Block.Block block)
        {
            block.GetSection(0).AddLabel("保留").AddVariable("1").AddLabel("位小数").AddVariable("3.1415926");
        }
    }

    internal sealed class KeepNDecimalPlaces : Hetu.Block.Instructions.Operation
    {
        public override SimpleValue ReturnValue(IInstructionStack stack)
        {
            int decimalPlaces = block.GetParameterValue(stack, 0).AsInt;
            // The number is read as a float and widened to double, so the result carries float
            // precision. For example, 3.1415926 with 2 places gives "3.14".
            float number =  block.GetParameterValue(stack, 1).AsFloat;


            decimalPlaces = Math.Clamp(decimalPlaces, 0, 15); // 设置保留位数的范围为0到15

            // For example, a count of 20 becomes 15 and a count of -3 becomes 0 before formatting.
            mValue.Set(SafeRoundToString(number, decimalPlaces));
            return mValue;
        }  

        public static string SafeRoundToString(double value, int decimalPlaces, bool keepZero = true)

        {

            if (double.IsNaN(value)) return "NaN";

            if (double.IsPositiveInfinity(value)) return "∞";

            if (double.IsNegativeInfinity(value)) return "-∞";

            // 执行舍入并保留指定位数的格式化字符串

            if (keepZero)
            {
                // The F format pads with zeros to exactly decimalPlaces digits, so 2.5 at 3 places
                // prints "2.500". ReturnValue always takes this branch because it uses the default
                // keepZero.
                return Math.Round(value, decimalPlaces).ToString($"F{decimalPlaces}");
            }
            else
            {
                return Math.Round(value, decimalPlaces).ToString($"G{decimalPlaces}");
            }

        }
    }
}
