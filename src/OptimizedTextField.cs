/*
 * Limits the rendering of a long FairyGUI text field inside a scrolling component to a window of
 * lines near the scroll position. It estimates how many lines fit on one screen. On scroll, scroll
 * end or a size change, it picks a start line snapped to whole screens, sets startRenderLine and
 * renderLines on the text field, forces a redraw and notifies the optional callback. Char position
 * support is enabled on each target. When disabled, listeners are still registered, but every
 * recalculation and redraw returns early.
 */
using FairyGUI;
using UnityEngine;

public class OptimizedTextField
{
    readonly GComponent _owner;
    int _maxScreenLines;
    private System.Action<int, int> _onRedraw = null;
    private bool _enabled;
    private GTextField _textField;
    
    public OptimizedTextField(GComponent scrollOwner, GTextField textField, System.Action<int, int> OnRedraw = null, bool enabled = true)
    {
        _onRedraw = OnRedraw;
        _owner = scrollOwner;
        _enabled = enabled;
        _textField = textField;
        _textField.textField.EnableCharPositionSupport();
        RegisterListeners();
        RecalculateScreenLines();
        RedrawText();
    }

    public void RegisterListeners()
    {
        // Removing first keeps repeated calls from adding the same handlers twice.
        UnregisterListeners();
        _owner.onSizeChanged.Add(OnSizeChanged);
        _owner.scrollPane?.onScroll.Add(RedrawText);
        _owner.scrollPane?.onScrollEnd.Add(RedrawText);
    }
    public void UnregisterListeners()
    {
        _owner.onSizeChanged.Remove(OnSizeChanged);
        _owner.scrollPane?.onScroll.Remove(RedrawText);
        _owner.scrollPane?.onScrollEnd.Remove(RedrawText);
    }

    public void SetText(string text)
    {
        _textField.text = text;
        RedrawText();
    }

    /// <summary>
    /// Does not recalculate or redraw; the next SetText or scroll event applies the window to the
    /// new target.
    /// </summary>
    public void ChangeTarget(GTextField textField)
    {
        _textField = textField;
        _textField.textField.EnableCharPositionSupport();
    }
    private void OnSizeChanged()
    {
        if (!_enabled)
        {
            return;
        }
        RecalculateScreenLines();
        RedrawText();
    }

    private void RecalculateScreenLines()
    {
        if (!_enabled)
        {
            return;
        }
        // Falls back to 50 when nothing can be measured. For example, an owner height of 600 with
        // a line height of 24 plus spacing of 6 gives 20 lines; with no lines laid out, the font
        // size is the divisor.
        _maxScreenLines = 50;
        if (_textField.textField.lines.Count > 0)
        {
            var lineHeight = _textField.textField.lines[0].height + _textField.textFormat.lineSpacing;
            _maxScreenLines = Mathf.CeilToInt(_owner.height / lineHeight);
        }
        else if (_owner != null)
        {
            _maxScreenLines = Mathf.CeilToInt(_owner.height / _textField.textField.textFormat.size);
        }
    }

    void RedrawText()
    {
        if (!_enabled)
        {
            return;
        }
        _maxScreenLines = Mathf.Max(_maxScreenLines, 1);
        // The window spans three screens of lines, counted from the start line.
        int renderLines = _maxScreenLines * 3;  //最多显示3个屏幕的内容

        //获取滚动面板中间一行开始的line数量，作为渲染起始行
        Vector2 focus = new Vector2(_owner.size.x * 0.5f, _owner.scrollPane != null ? _owner.scrollPane.posY : 0);
        TextField.CharPosition pos = GetCharPosition(focus, false);


        int startRenderLine = Mathf.Max(0, (pos.lineIndex - _maxScreenLines)/ _maxScreenLines * _maxScreenLines);
        // The mesh is rebuilt only when the window actually moves, not on every scroll event.
        if (startRenderLine != _textField.textField.startRenderLine || renderLines != _textField.textField.renderLines)
        {
            //清掉原来textfield上的动画
            GRichTextField richText = _textField as GRichTextField;
            if (richText != null)
            {
                // For rich text, the marker is cleared, when one exists, before the lines are
                // re-rendered.
                richText.richTextField.GetMarker(false)?.Clear();
            }
            
            //渲染特定行
            _textField.textField.startRenderLine = startRenderLine;
            _textField.textField.renderLines = renderLines;
            _textField.textField.graphics.SetMeshDirty();
            _textField.textField.Redraw();
            _onRedraw?.Invoke(startRenderLine, renderLines);
        }
    }

    /// <summary>
    /// Finds the first line whose bottom lies below y, clamped to the last line. On that line it
    /// returns the first character whose horizontal midpoint lies right of x, or else the line's
    /// last character. With at most one char position, entry 0 is returned, so the list must not be
    /// empty.
    /// </summary>
    public TextField.CharPosition GetCharPosition(Vector2 location, bool isGlobal = true)
    {
        if (_textField.textField.charPositions.Count <= 1)
            return _textField.textField.charPositions[0];

        if (isGlobal)
            location = _textField.GlobalToLocal(location);

        location.x -= _textField.textField.x;
        location.y -= _textField.textField.y;

        var lines = _textField.textField.lines;
        int cnt = lines.Count;
        int lineIndex;
        TextField.LineInfo line;
        for (lineIndex = 0; lineIndex < cnt; lineIndex++)
        {
            line = lines[lineIndex];
            if (line.y + line.height > location.y)
                break;
        }
        if (lineIndex == cnt)
            lineIndex = cnt - 1;
        int startLine = lineIndex;

        cnt = _textField.textField.charPositions.Count;
        TextField.CharPosition prevChar, charPos;
        prevChar = new TextField.CharPosition();
        int prevCharIndex = -1;
        int i;
        for (i = 0; i < cnt; i++)
        {
            charPos = _textField.textField.charPositions[i];
            if (charPos.lineIndex == startLine)
            {
                prevChar = charPos;
                if (prevCharIndex == -1)
                {
                    prevCharIndex = i;
                }
                if (charPos.offsetX + charPos.width * 0.5f > location.x)
                {
                    return charPos;
                }
            }
            else if (prevCharIndex != -1)
            {
                return prevChar;
            }
        }
        // Reached when the target line runs to the end of the list; returns the final char
        // position.
        return _textField.textField.charPositions[i - 1];
    }
}
