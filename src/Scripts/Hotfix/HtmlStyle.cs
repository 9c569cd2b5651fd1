/*
 * Holds CSS-like "key: value" pairs parsed from a style string and applies a few of them to
 * FairyGUI objects: width and height to any GObject, and text-align, font-size and color to a text
 * format. SetDefaultStyle replaces the whole set, while OverrideStyle merges new pairs over it, so
 * a caller lays down a base style first and then overrides single properties. Keys match
 * case-insensitively. Values are kept as text and are only interpreted inside the Apply methods.
 * Colour strings go through ParseColorString, which accepts rgb(), rgba(), hex and a short list of
 * names and throws ArgumentException on anything else.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FairyGUI;
using FairyGUI.Utils;
using LitJson;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class HtmlStyle
    {
        /// <summary>
        /// Clears every stored property before parsing, so nothing from an earlier style survives.
        /// </summary>
        public void SetDefaultStyle(string styleString)
        {
            _dict.Clear();
            FromStyleString(styleString);
        }

        /// <summary>
        /// Parses on top of the current set: a key already present is replaced and all other keys
        /// are kept.
        /// </summary>
        public void OverrideStyle(string styleString)
        {
            FromStyleString(styleString);
        }

        /// <summary>
        /// Extracts every "name: value" pair, and a later pair for the same key wins. For
        /// "color:#202328; font-size: 18px;" the result is color = #202328 and font-size = 18px.
        /// Null, empty or whitespace input leaves the set unchanged.
        /// </summary>
        private void FromStyleString(string styleString)
        {
            if (string.IsNullOrWhiteSpace(styleString)) return;

            // The name is letters, digits, underscores or hyphens; the value runs up to the next
            // semicolon or the end of the string.
            string pattern = @"([\w-]+)\s*:\s*([^;]+)";
            MatchCollection matches = Regex.Matches(styleString, pattern);
            foreach (Match match in matches)
            {
                if (match.Groups.Count == 3)
                {
                    var key = match.Groups[1].Value.Trim();
                    var value = match.Groups[2].Value.Trim();
                    _dict[key] = value;
                }
            }
        }

        /// <summary>
        /// Resizes obj starting from its current size. A value ending in % scales the current
        /// dimension, a value ending in px sets it directly, and any other value leaves it as it
        /// is. When only one of width and height is given, the other follows the object's current
        /// aspect ratio.
        /// </summary>
        public void Apply(GObject obj)
        {
            float width = obj.width;
            float height = obj.height;
            if (_dict.TryGetValue("width", out var widthStr))
            {
                if (widthStr.EndsWith("%"))
                {
                    // For example, "50%" on a 200 x 100 object gives width 100.
                    width = float.Parse(widthStr.Replace("%", "")) * 0.01f * width;
                }
                else if (widthStr.EndsWith("px"))
                {
                    width = float.Parse(widthStr.Replace("px", ""));
                }

                // With no height key, height keeps the original ratio: width 100 on a 200 x 100
                // object gives height 100 / (200 / 100) = 50.
                if (!_dict.ContainsKey("height"))
                {
                    height = width / (obj.width / obj.height);
                }
            }

            if (_dict.TryGetValue("height", out var heightStr))
            {
                if (heightStr.EndsWith("%"))
                {
                    // The percentage is taken of the original height, because height was only
                    // changed above when no height key exists.
                    height = float.Parse(heightStr.Replace("%", "")) * 0.01f * height;
                }
                else if (heightStr.EndsWith("px"))
                {
                    height = float.Parse(heightStr.Replace("px", ""));
                }

                if (!_dict.ContainsKey("width"))
                {
                    width = height * (obj.width / obj.height);
                }
            }

            obj.width = width;
            obj.height = height;
        }

        /// <summary>
        /// Reads the field's format, changes it, then assigns it back so the field takes the new
        /// values through its textFormat setter.
        /// </summary>
        public void Apply(GTextField target)
        {
            var format = target.textFormat;
            Apply(format);
            target.textFormat = format;
        }

        public void Apply(TextFormat format)
        {
            // Only "center" and "right" are recognised; any other value, such as "left" or
            // "justify", selects Left.
            if (_dict.TryGetValue("text-align", out var align))
            {
                switch (align)
                {
                    case "center":
                        format.align = AlignType.Center;
                        break;
                    case "right":
                        format.align = AlignType.Right;
                        break;
                    default:
                        format.align = AlignType.Left;
                        break;
                }
            }

            if (_dict.TryGetValue("font-size", out var fontSize))
            {
                // Only px sizes are applied: "18px" gives size 18, while a bare number or "1.2em"
                // is ignored.
                if (fontSize.EndsWith("px")) format.size = int.Parse(fontSize.Replace("px", ""));
            }

            if (_dict.TryGetValue("color", out var color))
            {
                // Throws ArgumentException for any colour string that ParseColorString cannot
                // read.
                format.color = ParseColorString(color);
            }
        }

        /// <summary>
        /// Null or empty input gives white. The text is trimmed and lower-cased first, so "#FFF", "
        /// RGB(1,2,3)" and "Red" are all accepted. The "rgb(" test cannot match an rgba string,
        /// because the fourth character differs.
        /// </summary>
        public static Color ParseColorString(string colorString)
        {
            if (string.IsNullOrEmpty(colorString)) return Color.white;
            colorString = colorString.Trim().ToLower();
            if (colorString.StartsWith("rgb("))
            {
                return ParseRGB(colorString);
            }
            else if (colorString.StartsWith("rgba("))
            {
                return ParseRGBA(colorString);
            }
            else if (colorString.StartsWith("#"))
            {
                return ParseHex(colorString);
            }
            else
            {
                return ParseColorName(colorString);
            }
        }

        /// <summary>
        /// Channels are whole numbers clamped to 0..255 and divided by 255, so "rgb(255, 128, 0)"
        /// gives (1, 0.502, 0). Alpha stays at the Color default of 1.
        /// </summary>
        private static Color ParseRGB(string rgbString)
        {
            var match = Regex.Match(
                rgbString,
                @"rgb\(\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)\s*\)");
            if (match.Success)
            {
                int r = Mathf.Clamp(int.Parse(match.Groups[1].Value), 0, 255);
                int g = Mathf.Clamp(int.Parse(match.Groups[2].Value), 0, 255);
                int b = Mathf.Clamp(int.Parse(match.Groups[3].Value), 0, 255);

                return new Color(r / 255f, g / 255f, b / 255f);
            }
            else
            {
                throw new ArgumentException("无效的 RGB 格式: " + rgbString);
            }
        }

        /// <summary>
        /// Works like ParseRGB with a fourth, decimal alpha clamped to 0..1, so "rgba(300, 0, 0,
        /// 2)" becomes (1, 0, 0, 1).
        /// </summary>
        private static Color ParseRGBA(string rgbaString)
        {
            var match = Regex.Match(
                rgbaString,
                @"rgba\(\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)\s*,\s*([\d.]+)\s*\)");

            if (match.Success)
            {
                int r = Mathf.Clamp(int.Parse(match.Groups[1].Value), 0, 255);
                int g = Mathf.Clamp(int.Parse(match.Groups[2].Value), 0, 255);
                int b = Mathf.Clamp(int.Parse(match.Groups[3].Value), 0, 255);
                float a = Mathf.Clamp01(float.Parse(match.Groups[4].Value));

                return new Color(r / 255f, g / 255f, b / 255f, a);
            }
            else
            {
                throw new ArgumentException("无效的 RGBA 格式: " + rgbaString);
            }
        }

        /// <summary>
        /// Accepts 6, 3 or 8 hex digits after the leading '#'. "#ff8000" gives (1, 0.502, 0).
        /// "#fa0" is expanded digit by digit to ff, aa and 00. The 8-digit form reads its last pair
        /// as alpha, so "#ff000080" has alpha 128 / 255 ≈ 0.502. Any other length throws
        /// ArgumentException.
        /// </summary>
        private static Color ParseHex(string hexString)
        {
            hexString = hexString.TrimStart('#');

            if (hexString.Length == 6)
            {
                var r = Convert.ToInt32(hexString.Substring(0, 2), 16) / 255f;
                var g = Convert.ToInt32(hexString.Substring(2, 2), 16) / 255f;
                var b = Convert.ToInt32(hexString.Substring(4, 2), 16) / 255f;
                return new Color(r, g, b);
            }
            else if (hexString.Length == 3)
            {
                var r = Convert.ToInt32("" + hexString[0] + hexString[0], 16) / 255f;
                var g = Convert.ToInt32("" + hexString[1] + hexString[1], 16) / 255f;
                var b = Convert.ToInt32("" + hexString[2] + hexString[2], 16) / 255f;
                return new Color(r, g, b);
            }
            else if (hexString.Length == 8)
            {
                var r = Convert.ToInt32(hexString.Substring(0, 2), 16) / 255f;
                var g = Convert.ToInt32(hexString.Substring(2, 2), 16) / 255f;
                var b = Convert.ToInt32(hexString.Substring(4, 2), 16) / 255f;
                var a = Convert.ToInt32(hexString.Substring(6, 2), 16) / 255f;
                return new Color(r, g, b, a);
            }
            else
            {
                throw new ArgumentException("无效的十六进制颜色格式: #" + hexString);
            }
        }

        /// <summary>
        /// Compares against lower-case names only, which ParseColorString guarantees; gray and grey
        /// return the same value.
        /// </summary>
        private static Color ParseColorName(string colorName)
        {
            switch (colorName)
            {
                case "red":
                    return Color.red;
                case "green":
                    return Color.green;
                case "blue":
                    return Color.blue;
                case "white":
                    return Color.white;
                case "black":
                    return Color.black;
                case "yellow":
                    return Color.yellow;
                case "cyan":
                    return Color.cyan;
                case "magenta":
                    return Color.magenta;
                case "gray":
                case "grey":
                    return Color.gray;
                case "orange":
                    return new Color(1f, 0.5f, 0f);
                case "purple":
                    return new Color(0.5f, 0f, 0.5f);
                case "pink":
                    return new Color(1f, 0.75f, 0.8f);
                case "brown":
                    return new Color(0.65f, 0.16f, 0.16f);
                default:
                    throw new ArgumentException("未知的颜色名称: " + colorName);
            }
        }

        /// <summary>
        /// Maps each property name to its raw value text; the OrdinalIgnoreCase comparer makes
        /// "Width" and "width" the same key.
        /// </summary>
        Dictionary<string, string> _dict = new(StringComparer.OrdinalIgnoreCase);
    }
}
