/*
 * Plain data holders for content elements. The base class carries a type tag, a sequence number,
 * an info string and an autoPlay flag. The subclasses add text styling fields, and no behavior is
 * defined beyond constructors.
 */
using UnityEngine;

namespace Scripts.Hotfix
{
public class MixElement
{
    public bool autoPlay = true;
    public EImgTxtElementType infoType;
    public int sequence;
    public string info;

    /// <summary>
    /// The parameterless constructor keeps the autoPlay initializer of true, while the other
    /// constructor defaults isAutoPlay to false, so the two paths start differently.
    /// </summary>
    public MixElement() { }

    public MixElement(EImgTxtElementType eleType, int seq, string info, bool isAutoPlay = false)
    {
        infoType = eleType;
        sequence = seq;
        this.info = info;
        autoPlay = isAutoPlay;
    }
}

public class MixElementTxt : MixElement
{
    public bool showBg = false;
    public int fontSize = 26;
    public int lineSpacing = 5;
    public string fontColor;
    public MixElementTxt(EImgTxtElementType eleType, int seq, string info, int fSize = 26, int lineSpacing = 5) : base(eleType, seq, info)
    {
        fontSize = fSize;
        this.lineSpacing = lineSpacing;
    }
}
public class MixElementMultiTypeText : MixElement
{
    public bool showBg = false;
    public bool setTxtBgColor = false;
    public Color txtBgColor;
    public int fontSize = 26;
    public string fontColor;
    public EMultiTxtElementType eMultiTxtElementType;

    public MixElementMultiTypeText(EImgTxtElementType eleType, int seq, string info, EMultiTxtElementType mType) : base(eleType, seq, info)
    {
        eMultiTxtElementType = mType;
    }
}

public class MixElementCode : MixElementTxt
{
    public bool showCopy = false;

    /// <summary>
    /// Passes through the MixElementTxt defaults, so code elements start at font size 26 and line
    /// spacing 5, with showCopy false.
    /// </summary>
    public MixElementCode(EImgTxtElementType eleType, int seq, string info) : base(eleType, seq, info)
    {
    }
}
}
