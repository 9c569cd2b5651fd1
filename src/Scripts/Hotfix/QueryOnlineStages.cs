using Google.Protobuf.Collections;

namespace Scripts.Hotfix
{
    /// <summary>Asks for the red-dot state of the given subjects; no answer content is read.</summary>
    public class QueryOnlineStages
    {
        /// <summary>The command id of this request on the game server (see <see cref="Skynet"/>).</summary>
        public const int DbCmd = 10510;

        public long UserId { get; set; }
        public RepeatedField<SubjectRequest> SubjectRequests { get; } = new RepeatedField<SubjectRequest>();
    }
}
