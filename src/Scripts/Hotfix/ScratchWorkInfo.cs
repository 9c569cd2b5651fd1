using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>A learner's saved work.</summary>
    public class ScratchWorkInfo
    {
        /// <summary>The face of a work: its title, cover image and thumbnails.</summary>
        public class Brand
        {
            public string title = string.Empty;
            public string coverUrl = string.Empty;
            public List<string> thumbnails = new List<string>();

            public Brand SetCoverUrl(string url)
            {
                coverUrl = url ?? string.Empty;
                return this;
            }

            public Brand SetThumbnails(List<string> urls)
            {
                thumbnails = urls != null ? new List<string>(urls) : new List<string>();
                return this;
            }
        }
    }
}
