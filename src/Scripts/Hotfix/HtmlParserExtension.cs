/*
 * Extends a FairyGUI HTML parser so that it handles video, sample divs, paragraphs, markers,
 * images, code blocks, headings, spans, tables and line breaks, turning each into HtmlElement
 * entries or text-format changes. It also tracks mark ids. Comma-separated ids from data-mark-ids
 * attributes collect in the live parse context, are merged onto code and typed span elements, and
 * are recorded for each appended text run as HtmlMarkTextInfo ranges. Nested tags save and restore
 * that context through PushContext and PopContext, while _elementStack pairs the start and end
 * tags of tags that build elements. Parse resets the div stack before parsing and trims a trailing
 * lone newline afterwards.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using FairyGUI.Utils;
using LitJson;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class HtmlParserExtension : HtmlParser
    {
#region
        /// <summary>
        /// Attribute holding comma-separated mark ids. It is read from pre, heading and span tags,
        /// and MergeMarkIds writes it back onto code and typed span elements.
        /// </summary>
        public const string AttributeMarkIds = "data-mark-ids";
        /// <summary>
        /// Key under which AppendText stores the List&lt;HtmlMarkTextInfo&gt; on the element that
        /// received text.
        /// </summary>
        public const string AttributeMarkInfos = "markInfos";
        public const string AttributeBlockCode = "blockCode";
#endregion

        /// <summary>
        /// Splits the element's data-mark-ids on commas, so "a,b" gives ["a","b"]. A missing or
        /// empty value gives an empty array instead of one empty id. Unlike AddOrCreateMarkIds,
        /// this does not filter out empty entries, so "a,,b" keeps an empty middle id.
        /// </summary>
        public static string[] GetMarkIds(HtmlElement target)
        {
            string markIdsStr = target.GetString(AttributeMarkIds);
            if (string.IsNullOrEmpty(markIdsStr))
            {
                return Array.Empty<string>();
            }

            return markIdsStr.Split(",");
        }

        /// <summary>
        /// Handles the tag at the iterator's current position. It returns false for tags it leaves
        /// unhandled: non-sample divs, stray div ends and any tag outside the switch.
        /// </summary>
        protected override bool ProcessTag(string tag)
        {
            bool success = true;
            switch (tag)
            {
                case "video":
                    if (XMLIterator.tagType == XMLTagType.Start)
                    {
                        // The context is saved so that the videoUrl set by a nested source tag is
                        // dropped again by PopContext at the end tag. The element stays on
                        // _elementStack until then.
                        PushContext();
                        HtmlElement ele = HtmlElement.GetElement(HtmlElementType.Vidoe);
                        ele.FetchAttributes();
                        _elements.Add(ele);
                        _elementStack.Push(ele);
                    }
                    else if (XMLIterator.tagType == XMLTagType.End)
                    {
                        // The src is written only at the end tag, because the source child arrives
                        // between the start and end tags. The type check stops the URL from
                        // landing on some other element if the stack is out of step.
                        var ele = _elementStack.Pop();
                        if (ele.type == HtmlElementType.Vidoe)
                        {
                            ele.Set("src", _parseContext.videoUrl);
                        }

                        PopContext();
                    }
                    break;

                case "source":
                    // Source tags of any form only record the URL in the current context, where
                    // the enclosing video end tag reads it.
                    var url = XMLIterator.GetAttribute("src");
                    _parseContext.videoUrl = url;
                    break;

                case "div":
                    if (XMLIterator.tagType == XMLTagType.Start)
                    {
                        // The skip counter rises only on a sample div start, and the matching end
                        // tag decrements it to keep text from staying suppressed.
                        var ele = HtmlElement.GetElement(HtmlElementType.Div);
                        ele.FetchAttributes();
                        var type = ele.GetString("data-w-e-type");
                        bool isSample = type == "sample";
                        // Every div start pushes a flag, even a non-sample one that reports false,
                        // so the matching end tag can tell whether this div raised the skip
                        // counter.
                        _divSampleStack.Push(isSample);
                        if (isSample)
                        {
                            ++_skipText;
                            // The sample div is emitted as an element but is not pushed on
                            // _elementStack.
                            _elements.Add(ele);
                        }
                        else
                        {
                            success = false;
                        }
                    }
                    else if (XMLIterator.tagType == XMLTagType.End)
                    {
                        // A close tag with an empty flag stack or a false flag reports unhandled
                        // and leaves _skipText untouched.
                        if (_divSampleStack.Count > 0 && _divSampleStack.Pop())
                            --_skipText;
                        else
                            success = false;
                    }
                    break;

                case "p":
                    if (XMLIterator.tagType == XMLTagType.Start)
                    {
                        // The format is pushed before alignment changes, so PopTextFormat at the
                        // end tag restores the earlier alignment. A missing or unknown align value
                        // keeps the inherited one.
                        PushTextFormat();
                        var align = XMLIterator.GetAttribute("align");
                        switch (align)
                        {
                            case "center":
                                _format.align = AlignType.Center;
                                break;
                            case "right":
                                _format.align = AlignType.Right;
                                break;
                            default:
                                break;
                        }
                        // Starts the paragraph on a fresh line without doubling a newline that is
                        // already there.
                        if (!IsNewLine())
                            AppendText("\n");
                        PushContext();
                        // underPTag lives in the pushed context, so block images inside the
                        // paragraph skip their own surrounding newlines.
                        _parseContext.underPTag = true;
                    }
                    else if (XMLIterator.tagType == XMLTagType.End)
                    {
                        _parseContext.underPTag = false;
                        PopContext();
                        // The closing newline is appended while the paragraph format is still
                        // active, before PopTextFormat.
                        AppendText("\n");
                        _skipNextCR = true;
                        PopTextFormat();
                    }
                    break;

                case "marker":
                    if (XMLIterator.tagType == XMLTagType.Start)
                    {
                        PushTextFormat();
                        _format.marker = true;
                        string color = XMLIterator.GetAttribute("color");
                        // A marker with no color attribute falls back to black. The marker format
                        // lasts until the end tag pops it.
                        if (color != null)
                            _format.markerColor = ToolSet.ConvertFromHtmlColor(color);
                        else
                            _format.markerColor = Color.black;
                    }
                    else if (XMLIterator.tagType == XMLTagType.End)
                    {
                        PopTextFormat();
                    }
                    break;

                case "img":
                    // Start and void forms are treated alike, so "<img ...>" and "<img .../>" each
                    // give one element, and end tags do nothing.
                    if (XMLIterator.tagType == XMLTagType.Start || XMLIterator.tagType == XMLTagType.Void)
                    {
                        HtmlElement ele = HtmlElement.GetElement(HtmlElementType.Image);
                        ele.FetchAttributes();
                        string alt = ele.GetString("alt");
                        // An alt of "__block__" marks a block image. Outside a paragraph it gets
                        // its own line through newlines before and after it. Inside a p tag it
                        // relies on the paragraph's newlines.
                        bool block = alt == "__block__";
                        if (block)
                        {
                            if (!_parseContext.underPTag)
                            {
                                if (!IsNewLine()) AppendText("\n");
                            }
                        }

                        ele.name = ele.GetString("name");
                        // The image takes the current alignment, e.g. centered inside <p
                        // align="center">.
                        ele.format.align = _format.align;
                        _elements.Add(ele);

                        if (block)
                        {
                            if (!_parseContext.underPTag)
                            {
                                if (!IsNewLine()) AppendText("\n");
                            }
                        }
                    }
                    break;

                case "strong":
                    if (XMLIterator.tagType == XMLTagType.Start)
                    {
                        PushTextFormat();
                        _format.bold = true;
                    }
                    else
                    {
                        // Every non-start form (end or void) copies the bold format into the
                        // innermost open video, code or span element before popping. This
                        // overwrites whatever format that element held.
                        if (_elementStack.Count > 0)
                        {
                            var ele = _elementStack.Peek();
                            ele.format.CopyFrom(_format);
                        }
                        PopTextFormat();
                    }
                    break;

                case "pre":
                    if (XMLIterator.tagType == XMLTagType.Start)
                    {
                        // Marks the context as a code block so that code tags inside get
                        // block=true. It also adds pre's mark ids so they reach the inner code
                        // element. Both are undone by PopContext.
                        PushContext();
                        _parseContext.codeBlock = true;
                        
                        AddOrCreateMarkIds(XMLIterator.GetAttribute(AttributeMarkIds));
                    }
                    else
                    {
                        _parseContext.codeBlock = false;
                        PopContext();
                    }
                    break;

                case "code":
                    if (XMLIterator.tagType == XMLTagType.Start)
                    {
                        // The element snapshots the current format. _skipText is raised so the
                        // code's inner text is not emitted as ordinary text, and textStartTag
                        // records where to slice the source at the end tag.
                        var ele = HtmlElement.GetElement(HtmlElementType.Code);
                        ele.format.CopyFrom(_format);
                        ele.FetchAttributes();
                        ele.name = ele.GetString("name");
                        ele.InvalidateBaseline();
                        _skipText++;
                        _parseContext.textStartTag = XMLIterator.GetTagPos();
                        _elements.Add(ele);
                        _elementStack.Push(ele);
                        if (_parseContext.codeBlock)
                        {
                            ele.Set("block", true);
                        }

                        // Appends the context ids, including those from an enclosing pre, heading
                        // or span, to the element's own data-mark-ids.
                        MergeMarkIds(ele);
                    }
                    else if (XMLIterator.tagType == XMLTagType.End)
                    {
                        _skipText--;

                        var ele = _elementStack.Pop();
                        if (ele.type == HtmlElementType.Code)
                        {
                            // The raw inner source becomes the element text. RemoveTag then strips
                            // every span open and close tag, e.g. '<span class="k">int</span> x'
                            // becomes "int x".
                            ele.text = XMLIterator.GetText(_parseContext.textStartTag, false, true);
                            ele.text = RemoveTag(ele.text, "span");
                        }
                    }
                    break;

                case "h1":
                case "h2":
                case "h3":
                case "h4":
                case "h5":
                case "h6":
                    if (XMLIterator.tagType == XMLTagType.Start)
                    {
                        PushTextFormat();
                        PushContext();
                        // Heading sizes: h1 32, h2 24, h3 19 (2.4*8 = 19.2 truncated), h4 16, h5
                        // 13, h6 11. Every heading is bold.
                        _format.size = XMLIterator.tagName.ToLower() switch
                        {
                            "h1" => 4 * 8,
                            "h2" => 3 * 8,
                            "h3" => (int)(2.4f * 8),
                            "h4" => 2 * 8,
                            "h5" => 13,
                            "h6" => 11,
                            _ => 2 * 8,
                        };

                        _format.bold = true;
                        
                        // Heading mark ids go into the pushed context, so text and spans inside
                        // the heading carry them until the end tag pops it.
                        AddOrCreateMarkIds(XMLIterator.GetAttribute(AttributeMarkIds));
                    }
                    else
                    {
                        PopContext();
                        PopTextFormat();
                    }
                    break;

                case "span":
                    if (XMLIterator.tagType == XMLTagType.Start)
                    {
                        // Format and context are pushed for every span start, so the end tag can
                        // pop both without checking. The element is pushed on _elementStack even
                        // when it is not emitted, which keeps pops balanced.
                        PushTextFormat();
                        PushContext();
                        var ele = HtmlElement.GetElement(HtmlElementType.Span);
                        ele.FetchAttributes();
                        _elementStack.Push(ele);

                        // The span's own ids enter the context before MergeMarkIds. For
                        // data-mark-ids="a" with an empty context, the merged value becomes "a,a".
                        AddOrCreateMarkIds(ele.GetString(AttributeMarkIds));

                        var type = ele.GetString("data-w-e-type");
                        // Spans with a data-w-e-type such as formula become output elements
                        // carrying the current format and the merged ids. Plain spans only apply
                        // their inline style to the current format.
                        if (!string.IsNullOrEmpty(type))
                        {
                            ele.format.CopyFrom(_format);
                            MergeMarkIds(ele);
                            _elements.Add(ele);
                        }
                        else
                        {
                            var style = new HtmlStyle();
                            style.OverrideStyle(ele.GetString("style"));
                            style.Apply(_format);
                        }
                    }
                    else if (XMLIterator.tagType == XMLTagType.End)
                    {
                        _elementStack.Pop();
                        PopContext();
                        PopTextFormat();
                    }
                    break;

                case "table":
                    if (XMLIterator.tagType == XMLTagType.Start)
                    {
                        // The whole table is consumed here by advancing the iterator itself.
                        // "bodies" collects body entries, each holding row arrays of cell objects.
                        // Inner tags never reach ProcessTag, so the cell contents emit no text or
                        // elements of their own.
                        HtmlElement ele = HtmlElement.GetElement(HtmlElementType.Table);
                        ele.FetchAttributes();
                        JsonData partsObj = new JsonData();
                        partsObj.SetJsonType(JsonType.Array);
                        JsonData bodyObj = null;
                        JsonData rowObj = null;
                        JsonData cellObj = null;
                        ele.Set("bodies", partsObj);

                        // Stops at the first tag named table, whether start or end.
                        while (XMLIterator.NextTag(false))
                        {
                            if (XMLIterator.tagName == "table")
                                break;

                            if (XMLIterator.tagType == XMLTagType.Start)
                            {
                                if (XMLIterator.tagName == "tbody")
                                {
                                    bodyObj = new JsonData();

                                    partsObj.Add(bodyObj);
                                }
                                else if (XMLIterator.tagName == "tr")
                                {
                                    rowObj = new JsonData();
                                    rowObj.SetJsonType(JsonType.Array);
                                    // A row outside any tbody gets an implicit body. After a tbody
                                    // closes, the next bare row starts a new body.
                                    if (bodyObj == null)
                                    {
                                        bodyObj = new JsonData();
                                        partsObj.Add(bodyObj);
                                    }
                                    bodyObj.Add(rowObj);
                                }
                                else if (XMLIterator.tagName == "th" || XMLIterator.tagName == "td")
                                {
                                    // Cells outside a row are ignored. Each cell stores its flags
                                    // and raw attribute values as GetAttribute returns them.
                                    if (rowObj != null)
                                    {
                                        cellObj = new JsonData();
                                        cellObj["isHead"] = XMLIterator.tagName == "th";
                                        cellObj["colspan"] = XMLIterator.GetAttribute("colspan");
                                        cellObj["rowspan"] = XMLIterator.GetAttribute("rowspan");
                                        cellObj["width"] = XMLIterator.GetAttribute("width");
                                        cellObj["style"] = XMLIterator.GetAttribute("style");
                                        rowObj.Add(cellObj);

                                        // Each cell pushes a context, so the end tag can slice the
                                        // cell's text from _parseContext.textStartTag within that
                                        // pushed context.
                                        PushContext();
                                        _parseContext.ParseStartTag();
                                    }
                                }
                            }
                            else if (XMLIterator.tagType == XMLTagType.End)
                            {
                                if (XMLIterator.tagName == "tbody")
                                {
                                    bodyObj = null;
                                }
                                else if (XMLIterator.tagName == "th" || XMLIterator.tagName == "td")
                                {
                                    if (cellObj != null)
                                    {
                                        // Cell text is taken straight from the source between the
                                        // cell's tags and stored on the JSON cell.
                                        string text = XMLIterator.GetText(_parseContext.textStartTag, false, false);
                                        cellObj["text"] = text;
                                    }
                                    cellObj = null;
                                    PopContext();
                                }
                                else if (XMLIterator.tagName == "tr")
                                {
                                    rowObj = null;
                                }
                            }
                        }

                        _elements.Add(ele);
                    }
                    break;
                case "br":
                    {
                        // A br that directly follows a p tag adds no newline, because paragraph
                        // tags already emit their own.
                        if (XMLIterator.lastTagName != "p")
                        {
                            AppendText("\n");
                        }
                        break;
                    }
                default:
                    success = false;
                    break;
            }

            return success;
        }

        /// <summary>
        /// Clears the div stack so flags left from an earlier, unbalanced parse cannot pair with
        /// this document's divs.
        /// </summary>
        public override void Parse(string aSource, TextFormat defaultFormat, List<HtmlElement> elements, HtmlParseOptions parseOptions)
        {
            _divSampleStack.Clear();
            base.Parse(aSource, defaultFormat, elements, parseOptions);

            // A final text element that is only "\n", e.g. from a closing p, is dropped so the
            // result has no trailing blank line.
            if (elements.Count > 0
                && elements[^1].type == HtmlElementType.Text
                && elements[^1].text == "\n")
                elements.RemoveAt(elements.Count - 1);
        }

        /// <summary>
        /// After the base append, the last element gets a mark info that covers exactly the
        /// appended range. Appending "cd" to "ab" gives start 2, count 2. The id list is a fresh
        /// copy, so later context changes do not alter runs already recorded.
        /// </summary>
        protected override void AppendText(string text)
        {
            base.AppendText(text);

            var element = _elements[^1];

            List<string> markIds = new List<string>();
            var infos = element.Get(AttributeMarkInfos) as List<HtmlMarkTextInfo>;
            if (infos == null)
            {
                infos = new List<HtmlMarkTextInfo>();
                element.Set(AttributeMarkInfos, infos);
            }
            
            markIds.AddRange(_parseContext.markIds);

            infos.Add(new HtmlMarkTextInfo()
            {
                start = element.text.Length - text.Length,
                count = text.Length,
                markIds = markIds
            });
        }

        /// <summary>
        /// Depth into _parseContextStack. Slots above it are kept for reuse, not removed.
        /// </summary>
        private int _parseContextStackTop;
        /// <summary>
        /// Open elements from video, code and span start tags, popped by their end tags.
        /// </summary>
        private Stack<HtmlElement> _elementStack = new Stack<HtmlElement>();
        private readonly Stack<bool> _divSampleStack = new Stack<bool>();
        /// <summary>
        /// The live context that tags read and modify. Push and pop copy contents in and out of
        /// this one object and never replace it.
        /// </summary>
        private HtmlParseContext _parseContext = new HtmlParseContext();
        private readonly List<HtmlParseContext> _parseContextStack = new List<HtmlParseContext>();

        /// <summary>
        /// Snapshots the live context into the slot at the top index, adding a slot only when the
        /// list is full. With 2 slots and top 2, a push adds a third slot; with top 1, it
        /// overwrites slot 1.
        /// </summary>
        protected void PushContext()
        {
            HtmlParseContext parseContext;
            if (_parseContextStack.Count <= _parseContextStackTop)
            {
                parseContext = new HtmlParseContext();
                _parseContextStack.Add(parseContext);
            }
            else
                parseContext = _parseContextStack[_parseContextStackTop];
            parseContext.CopyFrom(_parseContext);
            _parseContextStackTop++;
        }

        protected void PopContext()
        {
            // Pops at depth 0 are ignored and leave the live context as it is.
            if (_parseContextStackTop > 0)
            {
                var parseContext = _parseContextStack[_parseContextStackTop - 1];
                _parseContext.CopyFrom(parseContext);
                _parseContextStackTop--;
            }
        }

        /// <summary>
        /// Adds each non-empty id that is not already present to the live context, so "a,,b" with
        /// context [b] gives [b, a]. Because PopContext restores the context, the ids last only
        /// until the enclosing tag ends.
        /// </summary>
        private void AddOrCreateMarkIds(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            
            string[] ids = value.Split(",");
            foreach (var id in ids)
            {
                if(string.IsNullOrEmpty(id)) continue;
                if (!_parseContext.markIds.Contains(id))
                {
                    _parseContext.markIds.Add(id);
                }
            }
        }

        /// <summary>
        /// Appends every context id to the element's own ids and writes the result back, but only
        /// when the context has ids. For own "x" and context [a, b], the result is "x,a,b". No
        /// deduplication is done.
        /// </summary>
        private void MergeMarkIds(HtmlElement target)
        {
            string markIdsStr = target.GetString(AttributeMarkIds);
            if (string.IsNullOrEmpty(markIdsStr))
            {
                markIdsStr = "";
            }

            if (_parseContext.markIds.Count > 0)
            {
                
                for (int i = 0; i < _parseContext.markIds.Count; i++)
                {
                    markIdsStr += (markIdsStr.Length > 0 ? "," : "") + _parseContext.markIds[i];
                }
                target.Set(AttributeMarkIds, markIdsStr);
            }
        }

        /// <summary>
        /// Each pass removes the first opening tag (from "&lt;span" to the next "&gt;") and every
        /// closing tag, then recurses while anything was removed. Because the match is on the
        /// prefix, "&lt;spanx" also matches. A "&lt;span" with no later "&gt;" is left in place and
        /// ends the recursion.
        /// </summary>
        private string RemoveTag(string content, string tag)
        {
            var startTagStr = "<" + tag;
            var startTagIndex = content.IndexOf(startTagStr);
            bool matched = false;
            if (-1 != startTagIndex)
            {
                var endIndex = content.IndexOf('>', startTagIndex);
                if (-1 != endIndex)
                {
                    matched = true;
                    content = content.Remove(startTagIndex, endIndex - startTagIndex + 1);
                }
            }

            var endStr = "</" + tag + ">";
            if (content.Contains(endStr))
            {
                matched = true;
                content = content.Replace(endStr, string.Empty);
            }

            return matched ? RemoveTag(content, tag) : content;
        }
    }
}
