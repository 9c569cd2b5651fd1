/*
 * Helpers for program-reading questions. They rewrite and split condition expressions over
 * var_blank_N variables, parse a small subset of HTML into Node trees, and flatten top-level <p>
 * nodes into ParagraphInfo lists. Each list holds ContentInfo runs: either text with colour, bold
 * and size, or a blank placeholder. The HTML path runs ExtractParagraphs → ParseHtml →
 * ExtractIntegratedContent → TraverseNodesForContent, which reads styles through ExtractColor and
 * ExtractFontSize. HitOnButton reports whether the current touch lands inside any button.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FairyGUI;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using Match = System.Text.RegularExpressions.Match;
using Regex = System.Text.RegularExpressions.Regex;

namespace Scripts.Hotfix
{
    public class ProgramReadingUtil
    {


        // 定义一个类用于存储解析后的条件
        public class ParsedCondition
        {
            public string Variable { get; set; }
            public string Operator { get; set; }
            public string Value { get; set; }

            public override string ToString()
            {
                return $"Variable: '{Variable}', Operator: '{Operator}', Value: '{Value}'";
            }
        }
        /// <summary>
        /// Adds "_str" to a var_blank_N variable that is compared with == or !=, and "_num" to one
        /// compared with ordering operators. Whitespace before the operator is dropped. For
        /// example, "var_blank_1 == \"a\" &amp;&amp; var_blank_2 &gt;= 3" becomes
        /// "var_blank_1_str== \"a\" &amp;&amp; var_blank_2_num&gt;= 3". With &gt;=, the &gt;
        /// alternative matches first and the following "=" is left in place, so the result is the
        /// same. Text outside these matches is unchanged.
        /// </summary>
        public static string AddSuffixToVariables(string expression)
        {
            // 定义匹配 var_blank_n 的正则表达式
            // var_blank_\d+ 是实际变量名称；(==|!=|>|<|>=|<=) 是比较运算符
            string pattern = @"(var_blank_(\d+))\s*(==|!=|>|<|>=|<=)";
            string result = Regex.Replace(expression, pattern, (match) =>
            {
                string operatorPart = match.Groups[3].Value;          // 比较运算符

                // 根据运算符确定添加后缀
                string suffix = "";
                if (operatorPart == "==" || operatorPart == "!=")
                {
                    suffix = "_str";
                }
                else if (operatorPart == ">" || operatorPart == "<" || operatorPart == ">=" || operatorPart == "<=")
                {
                    suffix = "_num";
                }
                string combined =  match.Groups[1].Value +suffix;
                // 构造替换结果：原样添加后缀和运算符
                return combined + match.Groups[3].Value;
            });

            return result;
        }
        /// <summary>
        /// Returns a flat list of comparisons. The &amp;&amp; and || connectives are used only to
        /// split the input and are not recorded, so the result cannot tell "and" from "or". Null or
        /// blank input returns an empty list.
        /// </summary>
        public static List<ParsedCondition> ParseExpression(string expression)
        {
            List<ParsedCondition> parsedConditions = new();

            if (string.IsNullOrWhiteSpace(expression) || string.IsNullOrEmpty(expression))
            {
                return parsedConditions;
            }

            // 初步切分：使用逻辑运算符进行简单切分
            string[] conditions = expression.Split(new[] { "&&", "||" }, System.StringSplitOptions.RemoveEmptyEntries);

            // 定义正则表达式，匹配比较运算符（包括复合运算符）
            string pattern = @"([^!><=]+)(==|!=|>=|<=|>|<)(.*)";

            foreach (string cond in conditions)
            {
                var condStr = cond.Trim();
                Match match = Regex.Match(condStr, pattern);
                if (match.Success)
                {
                    string leftPart = match.Groups[1].Value.Trim(); // 变量                       
                    string op = match.Groups[2].Value;       // 运算符
                    string rightPart = match.Groups[3].Value;// 值

                    // 清理字符串型值中的引号和空格
                    string value = rightPart.Trim();
                    // Surrounding double quotes are removed only when both ends have one. The
                    // length check keeps a lone `"` unchanged, and single quotes are never
                    // removed.
                    if (value.StartsWith("\"") && value.EndsWith("\"") && value.Length >= 2)
                    {
                        value = value.Substring(1, value.Length - 2);
                    }

                    parsedConditions.Add(new ParsedCondition()
                    {
                        Variable = leftPart, Operator = op, Value = value
                    });
                }
                else
                {
                    // Parts that do not match are logged and left out, so the list can be shorter
                    // than the number of parts.
                    UnityEngine.Debug.Log($"警告: 无法解析部分 '{condStr}'");
                }
            }

            return parsedConditions;
        }
        public static List<ParagraphInfo> ExtractParagraphs(string html)
        {
            // 解析HTML字符串为节点数组
            List<Node> nodes = ParseHtml(html);
            return ExtractIntegratedContent(nodes);
        }

        /// <summary>
        /// Parses in one pass with a stack. An element is attached to its parent, or to the
        /// top-level list, only when a closing tag pops it. Closing tag names are not compared with
        /// the opening ones, so any closing tag pops the most recent open element. Elements still
        /// open at the end of the input never reach the result. Entities are not decoded.
        /// </summary>
        public static List<Node> ParseHtml(string html)
        {
            List<Node> nodes = new List<Node>();
            Stack<Node> stack = new Stack<Node>();
            int index = 0;

            while (index < html.Length)
            {
                if (html[index] == '<')
                {
                    int end = html.IndexOf('>', index);
                    // An unterminated '<' ends parsing, and the rest of the input is dropped.
                    if (end == -1) break;

                    string tag = html.Substring(index + 1, end - index - 1).Trim();
                    if (tag.StartsWith("/"))
                    {
                        // 结束标签
                        if (stack.Count > 0)
                        {
                            Node node = stack.Pop();
                            if (stack.Count > 0)
                            {
                                stack.Peek().Children.Add(node);
                            }
                            else
                            {
                                nodes.Add(node);
                            }
                        }
                    }
                    else
                    {
                        // 开始标签或自闭合标签
                        bool selfClosing = tag.EndsWith("/");
                        if (selfClosing)
                        {
                            tag = tag.TrimEnd('/');
                        }
                        string lowerTag = tag.ToLower();
                        if (lowerTag.StartsWith("br"))
                        {
                            // 将带属性的 <br> 转为自闭合
                            selfClosing = true;
                            if (lowerTag.Length > 2) // 带属性
                            {
                                tag = tag.Substring(2).Trim(); // 去掉 "br"，保留属性
                            }
                            else
                            {
                                tag = "";
                            }
                        }

                        // Splits at the first space into the tag name and the attribute text. The
                        // name is lowercased; attribute names keep their case.
                        string[] parts = tag.Split(new[] { ' ' }, 2);
                        string name = parts.Length > 0 ? parts[0].ToLower() : "";
                        Dictionary<string, string> attributes = new Dictionary<string, string>();

                        if (parts.Length > 1)
                        {
                            // 解析属性
                            string attrString = parts[1].Trim();
                            int attrIndex = 0;
                            // For example, `style="color: red" data-x=1` gives style → "color:
                            // red" and data-x → "1". A repeated name overwrites the earlier value.
                            // Parsing stops at the first part with no '=' or with an unclosed
                            // quote.
                            while (attrIndex < attrString.Length)
                            {
                                int equalsIndex = attrString.IndexOf('=', attrIndex);
                                if (equalsIndex == -1) break;

                                string attrName = attrString.Substring(attrIndex, equalsIndex - attrIndex).Trim();
                                if (equalsIndex + 1 < attrString.Length)
                                {
                                    char quoteChar = attrString[equalsIndex + 1];
                                    if (quoteChar == '"' || quoteChar == '\'')
                                    {
                                        int valueEndIndex = attrString.IndexOf(quoteChar, equalsIndex + 2);
                                        if (valueEndIndex == -1) break;

                                        string attrValue = attrString.Substring(equalsIndex + 2, valueEndIndex - equalsIndex - 2).Trim();
                                        attributes[attrName] = attrValue;
                                        attrIndex = valueEndIndex + 1;
                                    }
                                    else
                                    {
                                        // 处理没有引号的属性
                                        int valueEndIndex = attrString.IndexOf(' ', equalsIndex + 1);
                                        if (valueEndIndex == -1)
                                        {
                                            valueEndIndex = attrString.Length;
                                        }
                                        string attrValue = attrString.Substring(equalsIndex + 1, valueEndIndex - equalsIndex - 1).Trim();
                                        attributes[attrName] = attrValue;
                                        attrIndex = valueEndIndex;
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }

                        Node node = new Node(name, attributes);

                        // 检查是否是自闭合标签（包括 <br> 和带属性的 <br>）
                        if (name == "br" || selfClosing)
                        {
                            if (stack.Count > 0)
                            {
                                stack.Peek().Children.Add(node);
                            }
                            else
                            {
                                nodes.Add(node);
                            }
                        }
                        else
                        {
                            // A non-self-closing element waits on the stack until its closing tag
                            // arrives, so text found before that goes into it as children.
                            stack.Push(node);
                        }
                    }
                    index = end + 1;
                }
                else
                {
                    // 解析文本节点
                    int textEnd = html.IndexOf("<", index);
                    if (textEnd == -1) textEnd = html.Length;

                    string textContent = html.Substring(index, textEnd - index);
                    if (!string.IsNullOrEmpty(textContent))
                    {
                        // Text nodes keep their raw text, including whitespace, and are added to
                        // the innermost open element right away.
                        Node textNode = new Node("#text", new Dictionary<string, string>(), textContent);
                        if (stack.Count > 0)
                        {
                            stack.Peek().Children.Add(textNode);
                        }
                        else
                        {
                            nodes.Add(textNode);
                        }
                    }
                    index = textEnd;
                }
            }
            return nodes;
        }

        private static void PrintNodes(List<Node> nodes, int level)
        {
            foreach (var node in nodes)
            {
                Console.WriteLine($"{new string(' ', level * 2)}Node: {node.Name}");
                foreach (var attr in node.Attributes)
                {
                    Console.WriteLine($"{new string(' ', level * 2)}Attribute: {attr.Key} = {attr.Value}");
                }
                if (node.Text != null)
                {
                    Console.WriteLine($"{new string(' ', level * 2)}Text: {node.Text}");
                }
                PrintNodes(node.Children, level + 1);
            }
        }

        /// <summary>
        /// Only top-level &lt;p&gt; nodes are turned into paragraphs; other top-level nodes and
        /// text are ignored. A paragraph that yields no runs gets a single "\n" run, so an empty
        /// &lt;p&gt; still takes up a line.
        /// </summary>
        public static List<ParagraphInfo> ExtractIntegratedContent(List<Node> nodes)
        {
            List<ParagraphInfo> paragraphInfos = new List<ParagraphInfo>();

            // 遍历所有 <p> 节点
            foreach (var node in nodes)
            {
                if (node.Name == "p")
                {
                    // 创建 ParagraphInfo 对象
                    ParagraphInfo paragraphInfo = new ParagraphInfo();

                    // 遍历 <p> 标签的子节点
                    TraverseNodesForContent(node.Children, paragraphInfo, false, "");
                    if (paragraphInfo.ContentInfos.Count == 0)
                    {
                        paragraphInfo.ContentInfos.Add(new ContentInfo("\n", "", false, null));
                    }
                    // 将 paragraphInfo 添加到结果列表中
                    paragraphInfos.Add(paragraphInfo);
                }
            }

            return paragraphInfos;
        }

        /// <summary>
        /// Formatting is passed down through the recursion. &lt;strong&gt; turns bold on for its
        /// subtree. A styled &lt;span&gt; replaces both colour and font size with what its own
        /// style gives, even when the style has no value for one of them. For example, an inner
        /// span with only "font-size:14px" inside a red span produces colour "". Tags not listed
        /// here pass the current formatting through unchanged.
        /// </summary>
        public static void TraverseNodesForContent(List<Node> nodes, ParagraphInfo paragraphInfo, bool isBold = false,
            string color = "", int? fontSize = null)
        {
            foreach (var node in nodes)
            {
                if (node.Name == "#text")
                {
                    // 文本内容直接添加到 ContentInfos
                    paragraphInfo.ContentInfos.Add(new ContentInfo(node.Text, color, isBold, fontSize));
                }
                else if (node.Name == "strong")
                {
                    // 如果是加粗标签，设置 isBold 为 true，并递归处理子节点
                    TraverseNodesForContent(node.Children, paragraphInfo, true, color, fontSize);
                }
                else if (node.Name == "br")
                {
                    paragraphInfo.ContentInfos.Add(new ContentInfo("\n", color, isBold, fontSize));
                }
                else if (node.Name == "span" && node.Attributes.ContainsKey("style"))
                {
                    // 如果是颜色标签，提取颜色属性，并递归处理子节点
                    string style = node.Attributes["style"];
                    string newColor = ExtractColor(style);
                    int? newFontSize = ExtractFontSize(style);
                    TraverseNodesForContent(node.Children, paragraphInfo, isBold, newColor, newFontSize);
                }
                else if (node.Name == "span" && node.Attributes.ContainsKey("data-w-e-type") &&
                         node.Attributes["data-w-e-type"] == "blank")
                {
                    // A blank span without data-blank-id adds nothing.
                    if (node.Attributes.ContainsKey("data-blank-id"))
                    {
                        var id = node.Attributes["data-blank-id"];
                        paragraphInfo.ContentInfos.Add(new ContentInfo(id, true));
                    }
                }
                else
                {
                    // 继续递归处理其他子节点
                    TraverseNodesForContent(node.Children, paragraphInfo, isBold, color, fontSize);
                }
            }
        }

        /// <summary>
        /// Takes the text after the first "color:" up to the next ';', removes every space, and
        /// adds a ';' at the end. For example, "font-size: 14px; color: rgb(255, 0, 0);" gives
        /// "rgb(255,0,0);". A style with no "color:" returns "" with no semicolon.
        /// </summary>
        public static string ExtractColor(string style)
        {
            // 从样式字符串中提取颜色值
            int colorStart = style.IndexOf("color:");
            if (colorStart == -1)
            {
                return "";
            }
            int colorIndex = colorStart + "color:".Length;
            int colorEndIndex = style.IndexOf(";", colorIndex);
            if (colorEndIndex == -1)
            {
                colorEndIndex = style.Length;
            }
            string colorValue = style.Substring(colorIndex, colorEndIndex - colorIndex).Trim();

            colorValue = colorValue.Replace(" ", "");
            colorValue = $"{colorValue};";
            return colorValue;
        }

        /// <summary>
        /// Only whole-number pixel sizes match. "14px" gives 14, while "14.5px" or "1em" give null.
        /// </summary>
        private static int? ExtractFontSize(string style)
        {
            Match match = Regex.Match(style, @"font-size:\s*(\d+)px");
            if (match.Success && int.TryParse(match.Groups[1].Value, out int fontSize))
            {
                return fontSize;
            }

            return null;
        }

        /// <summary>
        /// Walks from the touched object's owner up through its parents, so a touch on any child
        /// inside a button also counts. Returns false when nothing is touched.
        /// </summary>
        public static bool HitOnButton()
        {
            var target = Stage.inst.touchTarget;
            if (target == null) return false;
            var node = target.gOwner;
            while (node != null)
            {
                if (node is GButton)
                {
                    return true;
                }

                node = node.parent;
            }

            return false;
        }
    }

    /// <summary>
    /// Name is the lowercased tag name, or "#text" for text nodes; Text is set only for text nodes.
    /// </summary>
    public class Node
    {
        public string Name { get; set; }
        public Dictionary<string, string> Attributes { get; set; }
        public string Text { get; set; }
        public List<Node> Children { get; set; }

        public Node(string name, Dictionary<string, string> attributes, string text = null)
        {
            Name = name;
            Attributes = attributes;
            Text = text;
            Children = new List<Node>();
        }
    }

    /// <summary>
    /// Holds one of two kinds of run: styled text from the first constructor, or a blank
    /// placeholder from the second. A placeholder leaves Text, Color and FontSize null and UColor
    /// at its default.
    /// </summary>
    public class ContentInfo
    {
        public string Text { get; set; }
        public string Color { get; set; }
        public bool IsBold { get; set; }

        public string BlankId { get; set; }
        public bool IsBlank { get; set; }
        public int? FontSize { get; set; }
        public Color UColor { get; set; }

        public ContentInfo(string text, string color, bool isBold, int? fontSize)
        {
            Text = text;
            Color = color;
            IsBold = isBold;
            IsBlank = false;
            this.FontSize = fontSize;
            // UColor is computed once here, so changing Color later does not update it.
            this.UColor = UIUtil.ParseRgbString(color);
        }

        public ContentInfo(string blankId, bool isBlank)
        {
            BlankId = blankId;
            IsBlank = isBlank;
        }
    }

    public class ParagraphInfo
    {
        public List<ContentInfo> ContentInfos { get; set; }

        public ParagraphInfo()
        {
            ContentInfos = new List<ContentInfo>();
        }
    }
}
