namespace Scripts.Hotfix
{
    public partial class WSClient
    {
        /// <summary>How many messages wait in the send cache (not yet sent to the server).</summary>
        public int bufferedAmount => sendMsgCache.Count;
    }
}
