using Google.Protobuf.Collections;

namespace Scripts.Hotfix
{
    /// <summary>Asks for the learner's profile data of the given subjects; no answer content is read.</summary>
    public class NodesMaster
    {
        /// <summary>The command id of this request on the game server (see <see cref="Skynet"/>).</summary>
        public const int DbCmd = 10508;

        public long UserId { get; set; }
        public string SubjectIds { get; set; }
        public string ZyczSubjectIds { get; set; }

        /// <summary>Course category ids by subject.</summary>
        public MapField<int, string> SubjectCCIDMap { get; } = new MapField<int, string>();

        /// <summary>Course category ids of the mistake book by subject.</summary>
        public MapField<int, string> MistakeSubjectCCIDMap { get; } = new MapField<int, string>();

        /// <summary>Unit content types by subject.</summary>
        public MapField<int, string> SubjectUnitContentTypesMap { get; } = new MapField<int, string>();

        /// <summary>Unit content types of the mistake book by subject.</summary>
        public MapField<int, string> MistakeUnitContentTypesMap { get; } = new MapField<int, string>();
    }
}
