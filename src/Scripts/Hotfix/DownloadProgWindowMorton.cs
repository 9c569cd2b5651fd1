using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The progress popup shown while a course unit downloads: it keeps the latest progress and
    /// is shown from its making until <see cref="HidePopup"/>.
    /// </summary>
    public class DownloadProgWindowMorton
    {
        public bool IsShowing { get; private set; } = true;

        public float Progress { get; private set; }

        public int FileCount { get; private set; }

        public int TotalFileCount { get; private set; }

        public float ExtractRate { get; private set; }

        public bool IsExtracting { get; private set; }

        public void SetProgress(float progress, int fileCount, int totalFileCount, float extractRate, bool isExtracting)
        {
            Progress = Mathf.Clamp01(progress);
            FileCount = fileCount;
            TotalFileCount = totalFileCount;
            ExtractRate = extractRate;
            IsExtracting = isExtracting;
        }

        public void HidePopup()
        {
            IsShowing = false;
        }
    }
}
