using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>String helpers the app's screens call as extension methods.</summary>
public static class AppStringExtensions
{
    /// <summary>True when the text is neither null nor empty.</summary>
    public static bool IsNotNullAndEmpty(this string text)
    {
        return !string.IsNullOrEmpty(text);
    }

    /// <summary>The text's UTF-8 bytes (an empty array for null).</summary>
    public static byte[] Encodeing(this string text)
    {
        return Encoding.UTF8.GetBytes(text ?? string.Empty);
    }

    /// <summary>
    /// The date and time the text gives ("2024-05-01 08:30:00", ISO 8601, or Unix seconds or
    /// milliseconds); DateTime.MinValue when it gives none.
    /// </summary>
    public static DateTime ToDateTime(this string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return DateTime.MinValue;
        }
        if (long.TryParse(text, out long number))
        {
            var epoch = number > 99999999999L ? DateTimeOffset.FromUnixTimeMilliseconds(number) : DateTimeOffset.FromUnixTimeSeconds(number);
            return epoch.LocalDateTime;
        }
        return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var value) ? value : DateTime.MinValue;
    }

    /// <summary>
    /// Text written so it can sit inside a JavaScript string literal: backslashes, both quotes,
    /// line breaks, tabs and the line separators are escaped.
    /// </summary>
    public static string UnityTextToJsStr(this string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }
        var sb = new StringBuilder(text.Length + 8);
        foreach (char c in text)
        {
            switch (c)
            {
                case '\\': sb.Append("\\\\"); break;
                case '"': sb.Append("\\\""); break;
                case '\'': sb.Append("\\'"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                case '\u2028': sb.Append("\\u2028"); break;
                case '\u2029': sb.Append("\\u2029"); break;
                default: sb.Append(c); break;
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// The line a compiler error points at ("file.cpp:12:5: error ..." gives 12); 0 when the
    /// message names no line.
    /// </summary>
    public static int GetIndexFromOjError(this string errorMsg)
    {
        if (string.IsNullOrEmpty(errorMsg))
        {
            return 0;
        }
        var m = Regex.Match(errorMsg, @":(\d+)(?::\d+)?:");
        return m.Success && int.TryParse(m.Groups[1].Value, out int line) ? line : 0;
    }

    /// <summary>The file name of a storage URL, without its query ("a/b/c.mp3?x=1" gives "c.mp3").</summary>
    public static string GetOssUrlFileName(this string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return string.Empty;
        }
        string path = url;
        int query = path.IndexOfAny(new[] { '?', '#' });
        if (query >= 0)
        {
            path = path.Substring(0, query);
        }
        return Path.GetFileName(path);
    }

    /// <summary>The text without its empty or blank lines (lines joined with "\n").</summary>
    public static string RemoveEmptyLines(this string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }
        var kept = new System.Collections.Generic.List<string>();
        foreach (string line in text.Replace("\r\n", "\n").Split('\n'))
        {
            if (line.Trim().Length > 0)
            {
                kept.Add(line);
            }
        }
        return string.Join("\n", kept);
    }

    /// <summary>As <see cref="IL2CppUtility.SplitContentAndInsert"/>, called on the text.</summary>
    public static string[] SplitContentAndInsert(this string text, string separator, string marker, int index)
    {
        return IL2CppUtility.SplitContentAndInsert(text, separator, marker, index);
    }

    /// <summary>As <see cref="IL2CppUtility.ReplaceTargetStr"/>, called on the text.</summary>
    public static string ReplaceTargetStr(this string text, string target, string replacement)
    {
        return IL2CppUtility.ReplaceTargetStr(text, target, replacement);
    }
}
