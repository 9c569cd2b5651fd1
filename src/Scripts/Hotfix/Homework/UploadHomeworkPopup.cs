namespace Scripts.Hotfix
{
    /// <summary>
    /// The popup that shows a homework being packed and uploaded: its progress and its end state
    /// ("noUpload", "fail", "upLoadDone").
    /// </summary>
    public class UploadHomeworkPopup : UIEntityPopup
    {
        /// <summary>How long each step stays on screen, in milliseconds.</summary>
        public int WaitingTime { get; set; } = 700;

        /// <summary>The progress shown, 0 to 100.</summary>
        public int Process { get; private set; }

        /// <summary>The end state shown; null while uploading.</summary>
        public string State { get; private set; }

        /// <summary>Shows the progress <paramref name="process"/> (0 to 100).</summary>
        public void SetProcess(int process)
        {
            Process = process;
        }

        /// <summary>Shows the end state <paramref name="state"/>.</summary>
        public void ShowState(string state)
        {
            State = state;
            HotLog.Info("UploadHomeworkPopup state " + state);
        }
    }
}
