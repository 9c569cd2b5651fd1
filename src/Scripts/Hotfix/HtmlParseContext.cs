/*
 * Holds parser state that is carried between tags. CopyFrom copies the mark id list element by
 * element, so the two contexts do not share one list. ParseStartTag stores the offset just past
 * the current tag: a tag at position 10 with source "<p>" gives 13.
 */
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    public class HtmlParseContext
    {
        public bool codeBlock;
        public List<string> markIds = new List<string>();
        public int textStartTag;
        public bool underPTag;
        public string videoUrl;

        public void CopyFrom(HtmlParseContext context)
        {
            codeBlock = context.codeBlock;
            markIds.Clear();
            markIds.AddRange(context.markIds);
            textStartTag = context.textStartTag;
            underPTag = context.underPTag;
            videoUrl = context.videoUrl;
        }

        public void ParseStartTag()
        {
            textStartTag = FairyGUI.Utils.XMLIterator.GetTagPos() + FairyGUI.Utils.XMLIterator.GetTagSource().Length;
        }
    }
}
