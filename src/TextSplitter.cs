/*
 * Splits marked-up text into segments that fit a fixed line width, measuring each piece with a
 * FairyGUI text field. SplitText scans the input once. Plain characters collect in a buffer that
 * FillNormalTextToCurrentLine cuts into line-sized pieces found by binary search. Text between
 * [bg] and [/bg] becomes one background segment with extra padding width, and '&' ends the line
 * after padding the preceding text with spaces. The remaining width of the current line is state
 * shared by these helpers and reset at the start of each SplitText call.
 */
using FairyGUI;
using System;
using System.Collections.Generic;

/// <summary>
/// 文本分割段类
/// </summary>
public class TextSegment
{
    /// <summary>
    /// 获取或设置分割后的文本内容
    /// </summary>
    public string content;       // 分割后的文本内容
    
    /// <summary>
    /// 获取或设置文本段的类型
    /// </summary>
    public SegmentType type;     // 文本段的类型
    
    /// <summary>
    /// 获取或设置文本的宽度
    /// </summary>
    public float width;          // 文本宽度
}

/// <summary>
/// 文本分割器，用于将长文本按照指定宽度分割成多行
/// 支持特殊标记来添加背景和换行效果
/// </summary>
public class TextSplitter
{
    /// <summary>
    /// Measuring field; its text is swapped for each measurement and then restored.
    /// </summary>
    private GTextField _textTemplate;
    /// <summary>
    /// Width left on the current line. Zero or less makes the next normal text start a new line.
    /// </summary>
    private float _currentLineRemainingWidth;
    private const string BgStartTag = "[bg]";
    private const string BgEndTag = "[/bg]";
    private const int MaxSpaceRetry = 1000;
    /// <summary>
    /// Measured once in the constructor and used to estimate how many spaces padding needs.
    /// </summary>
    private float _spaceWidth;   // 空格宽度

    /// <summary>
    /// 获取或设置最大文本宽度
    /// </summary>
    public float maxWidth = 800;  // 最大文本宽度参数
    
    /// <summary>
    /// 获取或设置背景内边距宽度
    /// </summary>
    public float bgPaddingWidth = 20f;  // 背景内边距宽度参数

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="textTemplate">用于测量文本宽度的文本模板</param>
    /// <param name="maxWidth">分割后的最大文本宽度</param>
    /// <exception cref="ArgumentNullException">当textTemplate为null时抛出</exception>
    public TextSplitter(GTextField textTemplate, int maxWidth = 800)
    {
        this.maxWidth = maxWidth;
        // The template must be stored before the space width below is measured, since
        // CalculateTextWidth reads it. A null template throws ArgumentNullException.
        _textTemplate = textTemplate ?? throw new ArgumentNullException(nameof(textTemplate));
        _currentLineRemainingWidth = maxWidth;
        _spaceWidth = CalculateTextWidth(" ", SegmentType.Normal);
    }

    /// <summary>
    /// 计算文本宽度
    /// </summary>
    /// <param name="text">要测量的文本</param>
    /// <param name="type">文本段类型</param>
    /// <returns>文本宽度</returns>
    private float CalculateTextWidth(string text, SegmentType type)
    {
        // Null or empty text measures 0 without touching the template.
        if (string.IsNullOrEmpty(text)) return 0;
        
        // Restoring the previous text leaves the field's displayed text unchanged by measuring.
        var oldText = _textTemplate.text;
        _textTemplate.text = text;
        float width = _textTemplate.textWidth;
        _textTemplate.text = oldText;
        return width;
    }

    /// <summary>
    /// 分割文本
    /// </summary>
    /// <param name="input">输入文本</param>
    /// <returns>分割后的文本段列表</returns>
    public List<TextSegment> SplitText(string input)
    {
        // Resetting makes each call start on an empty line; null or empty input yields an empty
        // list.
        _currentLineRemainingWidth = maxWidth;
        var result = new List<TextSegment>();
        if (string.IsNullOrEmpty(input)) return result;
        
        int currentPos = 0;
        string buffer = "";
        
        while (currentPos < input.Length)
        {
            // The start tag is checked before '&', so a tag at this position is never buffered as
            // ordinary text.
            if (IsBgStartTag(input, currentPos))
            {
                if (!string.IsNullOrEmpty(buffer))
                {
                    FillNormalTextToCurrentLine(buffer, result);
                    buffer = "";
                }
                
                currentPos += BgStartTag.Length;
                int bgEndPos = FindBgEndTag(input, currentPos);
                
                // A missing [/bg] makes the rest of the input background content; for "a[bg]xy"
                // the content is "xy". An empty pair adds no segment.
                string bgContent = bgEndPos == -1 ?
                    input.Substring(currentPos) :
                    input.Substring(currentPos, bgEndPos - currentPos);
                
                ProcessBgContentAsWhole(bgContent, result);
                
                currentPos = bgEndPos == -1 ? input.Length : bgEndPos + BgEndTag.Length;
            }
            else if (input[currentPos] == '&')
            {
                if (!string.IsNullOrEmpty(buffer))
                {
                    // Text before '&' is padded to the end of its line, and remaining width 0 then
                    // makes the next text or background start a fresh line. For "ab&cd", "ab" is
                    // padded and "cd" opens the next line. Consecutive '&' characters produce a
                    // single break.
                    FillNormalTextToCurrentLine(buffer, result, true);
                    buffer = "";
                }
                // 强制换行
                _currentLineRemainingWidth = 0;
                currentPos++;
            }
            else
            {
                buffer += input[currentPos].ToString();
                currentPos++;
            }
        }
        
        if (!string.IsNullOrEmpty(buffer))
        {
            FillNormalTextToCurrentLine(buffer, result);
        }

        return result;
    }

    /// <summary>
    /// 将普通文本填充到当前行
    /// </summary>
    /// <param name="text">要填充的文本</param>
    /// <param name="result">分割结果列表</param>
    /// <param name="addSpaceToFill">是否添加空格以填满行</param>
    private void FillNormalTextToCurrentLine(string text, List<TextSegment> result,bool addSpaceToFill=false)
    {
        int startIndex = 0;
        
        while (startIndex < text.Length)
        {
            // A spent or overrun line is replaced by a fresh one before measuring.
            if (_currentLineRemainingWidth <= 0)
            {
                _currentLineRemainingWidth = maxWidth;
            }
            
            int charsInLine = FindMaxCharsForWidth(text, startIndex, _currentLineRemainingWidth, SegmentType.Normal);
            if (charsInLine == 0)
            {
                // When even one character does not fit, a new line is started. A character wider
                // than maxWidth is placed alone on a fresh line.
                if (_currentLineRemainingWidth < maxWidth)
                {
                    _currentLineRemainingWidth = maxWidth;
                    continue;
                }
                charsInLine = 1;
            }
            
            string segment = text.Substring(startIndex, charsInLine);
            float segmentWidth = CalculateTextWidth(segment, SegmentType.Normal);
            
            // add spaces to fill the rest of the line
            if (addSpaceToFill && startIndex + charsInLine >= text.Length && _currentLineRemainingWidth > segmentWidth)
            {
                segment = AddSpacesToFillWidth(segment, segmentWidth, _currentLineRemainingWidth);
                segmentWidth = CalculateTextWidth(segment, SegmentType.Normal);
            }
            
            result.Add(new TextSegment { content = segment, type = SegmentType.Normal, width = segmentWidth });
            // A forced single character wider than maxWidth leaves a negative remainder, which the
            // next iteration turns into a new line.
            _currentLineRemainingWidth -= segmentWidth;
            startIndex += charsInLine;
        }
    }

    /// <summary>
    /// 添加空格以填充剩余宽度，直到达到目标宽度
    /// </summary>
    /// <param name="text">原始文本</param>
    /// <param name="currentWidth">当前文本宽度</param>
    /// <param name="targetWidth">目标宽度</param>
    /// <returns>带空格填充的文本</returns>
    private string AddSpacesToFillWidth(string text, float currentWidth, float targetWidth)
    {
        if (currentWidth >= targetWidth) return text;
        
        string filledText = text;
        float lastWidth = currentWidth;
        
        // 计算最大可能需要的空格数
        int spaceCount = (int)Math.Ceiling((targetWidth - currentWidth) / _spaceWidth);
        
        // 逐步添加空格
        for (int i = 0; i < spaceCount; i++)
        {
            // Each added space is remeasured rather than assumed to add _spaceWidth. The first
            // string reaching the target is returned, so it may overshoot slightly, leaving the
            // caller's remaining width at or below zero. For a 25-wide gap and 6-wide spaces at
            // most 5 spaces are tried.
            filledText += " ";
            var width = CalculateTextWidth(filledText, SegmentType.Normal);
            
            // 达到目标宽度后返回
            if (width >= targetWidth)
            {
                return filledText;
            }
            
            lastWidth = width;
        }
        
        return filledText;
    }

    /// <summary>
    /// 处理背景内容，根据长度关系决定是否换行
    /// </summary>
    /// <param name="bgContent">背景区域内容</param>
    /// <param name="result">分割结果列表</param>
    private void ProcessBgContentAsWhole(string bgContent, List<TextSegment> result)
    {
        if (string.IsNullOrEmpty(bgContent)) return;
        
        // The fitted width is text width plus bgPaddingWidth, and that total becomes the segment
        // width.
        float bgWidth = CalculateTextWidth(bgContent, SegmentType.BgWrapped);
        bgWidth += bgPaddingWidth;
        
        // 检查背景宽度是否超过当前行剩余空间
        if (bgWidth > _currentLineRemainingWidth && _currentLineRemainingWidth < maxWidth)
        {
            // 当前行已有内容且剩余空间不够，换行
            result.Add(new TextSegment { content = Environment.NewLine, type = SegmentType.Normal, width = 0 });
            _currentLineRemainingWidth = maxWidth;
        }
        
        // 同一行放置背景内容
        if (bgWidth <= _currentLineRemainingWidth)
        {
            // 当前行剩余空间足够，直接放置
            result.Add(new TextSegment { content = bgContent, type = SegmentType.BgWrapped, width = bgWidth });
            _currentLineRemainingWidth -= bgWidth;
        }
        else
        {
            // 背景宽度超过行宽，单独占一行
            result.Add(new TextSegment { content = bgContent, type = SegmentType.BgWrapped, width = bgWidth });
            // Content wider than a whole line is still one segment. The negative remainder makes
            // following text, or a following background via a newline segment, start on a new
            // line.
            _currentLineRemainingWidth = maxWidth - bgWidth;
        }
    }

    /// <summary>
    /// 查找在指定宽度内最大可以放置的字符数
    /// 使用二分查找优化性能
    /// </summary>
    /// <param name="text">文本</param>
    /// <param name="startIndex">开始位置</param>
    /// <param name="targetWidth">目标宽度</param>
    /// <param name="type">文本段类型</param>
    /// <returns>最大字符数</returns>
    private int FindMaxCharsForWidth(string text, int startIndex, float targetWidth, SegmentType type)
    {
        if (startIndex >= text.Length) return 0;
        
        int remainingChars = text.Length - startIndex;
        
        // 如果第一个字符就超宽，返回0
        string firstChar = text.Substring(startIndex, 1);
        float firstCharWidth = CalculateTextWidth(firstChar, type);
        // A return of 0 tells FillNormalTextToCurrentLine to start a new line or force a single
        // character.
        if (firstCharWidth > targetWidth)
        {
            return 0;
        }
        
        // 二分查找优化
        int left = 1, right = remainingChars;
        int result = 1;
        
        while (left <= right)
        {
            int mid = (left + right) / 2;
            string testStr = text.Substring(startIndex, mid);
            float currentWidth = CalculateTextWidth(testStr, type);
            
            if (currentWidth <= targetWidth)
            {
                result = mid;
                left = mid + 1;
            }
            else
            {
                right = mid - 1;
            }
        }
        
        return result;
    }

    /// <summary>
    /// 判断当前位置是否为背景开始标记
    /// </summary>
    /// <param name="text">文本</param>
    /// <param name="pos">当前位置</param>
    /// <returns>是否为背景开始标记</returns>
    private bool IsBgStartTag(string text, int pos)
    {
        // The length check keeps Substring in range near the end of the text.
        return pos + BgStartTag.Length <= text.Length
            && text.Substring(pos, BgStartTag.Length) == BgStartTag;
    }

    /// <summary>
    /// 查找背景结束标记的位置
    /// </summary>
    /// <param name="text">文本</param>
    /// <param name="startPos">开始查找位置</param>
    /// <returns>背景结束标记的位置，如未找到则返回-1</returns>
    private int FindBgEndTag(string text, int startPos)
    {
        // Linear scan returning the index of the '[' of the first [/bg] at or after startPos, or
        // -1.
        for (int i = startPos; i <= text.Length - BgEndTag.Length; i++)
        {
            if (text.Substring(i, BgEndTag.Length) == BgEndTag)
                return i;
        }
        return -1;
    }
}
