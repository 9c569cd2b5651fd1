using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>The progress view of a code question: the page blocks the learner has looked at.</summary>
    public class CodeProgressView
    {
        private readonly List<OJBrowseBlockJSInfo> _browsedBlocks = new List<OJBrowseBlockJSInfo>();

        public BrowseBlocksData GetBrowseBlocksData()
        {
            return new BrowseBlocksData { list = new List<OJBrowseBlockJSInfo>(_browsedBlocks) };
        }
    }

    /// <summary>The blocks of <see cref="CodeProgressView.GetBrowseBlocksData"/>.</summary>
    public class BrowseBlocksData
    {
        public List<OJBrowseBlockJSInfo> list;
    }
}
