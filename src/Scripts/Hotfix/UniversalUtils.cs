/*
 * Shared text and app helpers. Text is measured by weight: one for characters below U+0100 and two
 * for all others. GetConstrainedString cuts a string by that weight, and CalculateTextLength sums
 * it. CalculateTextWidth measures rendered width by briefly swapping a text field's content.
 * ClearUniversalModels resets the homepage, lesson, live and gold models, and TryShowHardwareErr
 * opens a hardware error popup on x86-64 Android.
 */
using FairyGUI;
using Newtonsoft.Json;
using Scripts.Hotfix;
using Scripts.Hotfix.Services.Runtime;
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    public static class UniversalUtils
    {
        //计算字符截取的位置（一个英文字母为1，中文字为2）
        public static string GetConstrainedString(string source,int length)
        {
            if (string.IsNullOrEmpty(source))
            {
                return source;
            }
            try
            {
                UnicodeEncoding encodingUnicode = new UnicodeEncoding();
                byte[] unicodeBytes = encodingUnicode.GetBytes(source);
                int totalLength = 0;
                int stringLength = 0;
                int numBytes = unicodeBytes.Length / 2;
                for (int i = 0; i < numBytes; ++i)
                {
                    // UnicodeEncoding produces UTF-16 little-endian bytes, so byte i*2+1 is the
                    // high byte of char i. A nonzero high byte means a code unit of U+0100 or
                    // above, which weighs 2; each half of a surrogate pair therefore counts as 2.
                    int currentByte = unicodeBytes[i * 2 + 1];

                    if (currentByte > 0)
                        totalLength += 2;
                    else
                        totalLength += 1;

                    if (totalLength <= length)
                        stringLength++;

                    // For "abc" followed by nine CJK characters and a length of 20, the running
                    // weight is 19 after eleven characters and 21 after the twelfth. The eleventh
                    // character is the last one kept, and the result is those eleven plus "...",
                    // so the ellipsis goes beyond the limit.
                    if (totalLength >= length)
                    {
                        break;
                    }
                }
                var cutStr = source;
                // With a length of 0 or less, the first character already reaches the limit, so
                // any non-empty string becomes just "...".
                if (stringLength < source.Length)
                {
                    cutStr = source.Substring(0, stringLength) + "...";
                }

                return cutStr;
            }
            catch
            {
                return source;
            }
        }

        public static void ClearUniversalModels()
        {
            // Each proxy is looked up by its registered name and skipped if it is absent or of
            // another type.
            var facade = VeryFacade.Instance;
            //清除通用模型
            var homepageProxy = facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
            if (homepageProxy != null)
            {
                homepageProxy.ClearModel();
            }
            var lessonProxy = facade.RetrieveProxy("LessonProxy") as LessonProxy;
            if (lessonProxy != null)
            {
                lessonProxy.ClearModel();
            }
            var liveProxy = facade.RetrieveProxy("LiveProxy") as LiveProxy;
            if (liveProxy != null)
            {
                liveProxy.ClearModel();
            }
            var goldProxy = facade.RetrieveProxy("GoldProxy") as GoldProxy;
            goldProxy?.ClearModel();
        }

        public static int CalculateTextLength(string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return 0;
            }
            try
            {
                UnicodeEncoding encodingUnicode = new UnicodeEncoding();
                byte[] unicodeBytes = encodingUnicode.GetBytes(source);
                int totalLength = 0;
                int numBytes = unicodeBytes.Length / 2;
                for (int i = 0; i < numBytes; ++i)
                {
                    int currentByte = unicodeBytes[i * 2 + 1];
                    if (currentByte > 0)
                        totalLength += 2;
                    else
                        totalLength += 1;
                }
                return totalLength;
            }
            catch
            {
                // Falls back to a plain character count if encoding fails.
                return source.Length;
            }
        }

        public static float CalculateTextWidth(string text, GTextField textField,float bonus = 0,int maxText = 0)
        {
            // The field's original text is restored after textWidth is read, so callers see no
            // change on the field.
            var originText = textField.text;
            textField.text = maxText > 0 ? GetConstrainedString(text,maxText) : text ;
            var textWidth = textField.textWidth + bonus;
            textField.text = originText;
            return textWidth;
        }

        public static float CalculateTextWidth(string[] candidates, GTextField textField, float bonus = 0, int maxText = 0)
        {
            // An empty array returns float.MinValue.
            float max = float.MinValue;
            foreach (var candidate in candidates)
            {
                var width = CalculateTextWidth(candidate, textField, bonus, maxText);
                if(width > max)
                {
                    max = width;
                }
            }
            return max;
        }

        //尝试显示硬件错误弹窗
        public static bool TryShowHardwareErr(bool isAtHomepage=false)
        {
            if (UnityEngine.Application.platform == RuntimePlatform.Android)
            {
                // Only Android devices whose processor type contains x86-64, in any letter case,
                // get the popup, and a return of true tells the caller it was shown.
                if (SystemInfo.processorType.ToLower().Contains("x86-64"))
                {
                    VeryFacade.Instance.ShowWindowAsync("PopupHardwareErr.Universal", new object[] { isAtHomepage },true);
                    return true;
                }
            }
            return false;
        }
    }
}
