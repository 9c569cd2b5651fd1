namespace Scripts.Hotfix
{
    /// <summary>Asks the net layer for a page of a subject's ranking list (answer: <see cref="WoolSpotRankingListResponse"/>).</summary>
    public class WoolSpotRankingListRequest
    {
        /// <summary>The command id of this request (see <see cref="VeryNetEventDispatcher"/>).</summary>
        public int CmdCid => 20501;

        public string AppToken { get; set; }
        public long Uid { get; set; }
        public int SubjectId { get; set; }
        public int TenantId { get; set; }
        public string Type { get; set; }
        public int Offset { get; set; }
        public int Size { get; set; }
    }
}
