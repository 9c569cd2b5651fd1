using LitJson;

namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// The object being learned whose events and snapshots are reported.
    /// </summary>
    public partial interface IActionObject
    {
        int SourceId { get; }
        int SourceIdRaw { get; }
        int ParentId { get; }
        EventBuilder.MortonObjectType SourceType { get; }
        EventBuilder.MortonObjectType ParentType { get; }
        string BusinessKey { get; }

        JsonData GetEventData();
        /// <summary>
        /// A state of 0 is the default snapshot.
        /// </summary>
        JsonData GetSnapshot(int state = 0);

        /// <summary>
        /// The state to snapshot the object in now; objects that keep no state of their own give
        /// 0, the default snapshot.
        /// </summary>
        int currentState => 0;

        float StartTimeActivity { get; set; }
        long StartTimestamp { get; set; }
    }
}
