/*
 * Static UI helpers that wire a component's back-navigation button, format floats to at most one
 * decimal, compute a percentage rounded up to one decimal, and join list items with a separator
 * through one shared StringBuilder.
 */
using System.Collections.Generic;
using System;
using System.Text;
using Newtonsoft.Json;
using FairyGUI;
using Scripts.Hotfix;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public static class MVCHelper
    {


        /// <summary>全局按钮音效筛选方法，返回 false 时跳过自动播放。</summary>
        public static Func<GObject, bool> GlobalButtonSfxFilter;

        /// <summary>
        /// Expects the component to have a child named btnNavBack that is a button. Each call adds
        /// a click handler that navigates back through the facade.
        /// </summary>
        public static void InitBtnNavBack(GComponent com)
        {
            var button = com.GetChild("btnNavBack").asButton;
            button.onClick.Add(() =>
            {
                VeryFacade.Instance.NavigateBack();
            });
        }

        /// <summary>
        /// 将float数据存为只保留一位小数的字符串
        /// </summary>
        public static string ShowOneDecimal(float value)
        {
            // Round-trip formatting leaves whole numbers and values ending in .0 as they are, so 7
            // stays "7". Any other value with a decimal point, such as 1.26, is reformatted with
            // F1 to "1.3".
            var str = value.ToString("R");
            if (str.Contains(".") && !str.EndsWith(".0"))
            {
                return value.ToString("F1");
            }
            return str;
        }

        /// <summary>
        /// 计算好评率/正确率  count/total
        /// 参数1：评论或回答正确的数量
        /// 参数2：总数
        /// 返回值0-100单位%，向上取一位小数
        /// 示例：CalculateRate(2,3)	 overScore	66.7f
        /// 示例：CalculateRate(1,3)  overScore	33.4f
        /// 示例：CalculateRate(1,2)	 overScore	50.0f
        /// 示例：CalculateRate(9,10) overScore	90.0f
        /// 示例：CalculateRate(87,100)	overScore	87.0f
        /// </summary>
        public static float CalculateRate(int count, int total)
        {
            // A zero total yields 0 instead of dividing by zero.
            if (total == 0)
            {
                return 0;
            }
            //先向上取进位数，再取一位小数    51.166667 向上取=512  取小数位数:51.2
            float overScore = MathF.Ceiling(count * 1000f / total) * 0.1f;
            return overScore;
        }

        /// <summary>
        /// Shared by every ListToString call and cleared at the start of each, so each result is
        /// copied out with ToString before the method returns.
        /// </summary>
        static StringBuilder s_Sb = new StringBuilder();

        /// <summary>
        /// 将列表拼接成一个字符串 使用连接符
        /// </summary>
        /// <param name="linkSymbol">连接符</param>
        public static string ListToString<T>(List<T> list, char linkSymbol = '_')
        {
            s_Sb.Clear();
            for (int i = 0; i < list.Count; i++)
            {
                s_Sb.Append(list[i]);
                // The separator goes only between items: [1,2,3] with '_' gives "1_2_3", and an
                // empty list gives an empty string.
                if (i < list.Count - 1)
                {
                    s_Sb.Append(linkSymbol);
                }
            }
            return s_Sb.ToString();
        }
    }
}
