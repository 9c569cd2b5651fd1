namespace Scripts.Hotfix
{
    /// <summary>One remark of a teacher on a work: a text, a voice message or a picture.</summary>
    public class MyWorkRemarkData
    {
        public MyWorkRemarkInfoType type;
        /// <summary>The text, or the URL of the voice message or picture.</summary>
        public string content;
        /// <summary>Position of the remark among the remarks of its kind, from 1.</summary>
        public int resIndex;
        /// <summary>Number of remarks of its kind.</summary>
        public int resCount;
        /// <summary>Seconds of a voice message.</summary>
        public double length;
        /// <summary>Key that remembers that a voice message was played.</summary>
        public string onlyVoiceId;
        /// <summary>Whether a long text remark is folded.</summary>
        public bool isFold;
        /// <summary>True for the placeholder remark of a work with none.</summary>
        public bool isDefaultRemark;
    }
}
