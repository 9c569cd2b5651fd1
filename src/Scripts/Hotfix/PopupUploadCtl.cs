namespace Scripts.Hotfix
{
    /// <summary>The upload popup of the IDEs ("PopupUpload.Morton"): how a submit uploads.</summary>
    public class PopupUploadCtl
    {

        /// <summary>
        /// How a submit uploads: waiting with the popup shown, or in the background while the
        /// IDE closes (order guessed; the values are only compared).
        /// </summary>
        public enum UploadType
        {
            Sync,
            Async,
        }
    }
}
