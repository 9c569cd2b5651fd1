/*
 * Base pieces for learning-tracking behavior-tree actions: a minimal action object with fixed ids
 * and types and empty JSON payloads, and an ActionNode base that holds the player for subclasses.
 */
using LitJson;
using VeryFS.BehaviorTree.Runtime;

namespace Dravilix.Morton3D.Player
{
    public class LearningActionObject : IActionObject
    {
        public LearningActionObject(int sourceId, EventBuilder.MortonObjectType sourceType, int parentId,
            EventBuilder.MortonObjectType parentType)
        {
            SourceId = sourceId;
            ParentId = parentId;
            SourceType = sourceType;
            ParentType = parentType;
        }

        public int SourceId { get; private set; }
        /// <summary>
        /// No separate raw id is kept, so the raw and reported ids are always the same value.
        /// </summary>
        public int SourceIdRaw => SourceId;

        public int ParentId { get; private set; }

        public EventBuilder.MortonObjectType SourceType { get; private set; }
        public EventBuilder.MortonObjectType ParentType { get; private set; }
        public string BusinessKey => "";

        public JsonData GetEventData()
        {
            JsonData result = new JsonData();
            result.SetJsonType(JsonType.Object);
            return result;
        }

        /// <summary>
        /// state is ignored; each call returns a new empty JSON object, the same as GetEventData.
        /// </summary>
        public JsonData GetSnapshot(int state = 0)
        {
            JsonData result = new JsonData();
            result.SetJsonType(JsonType.Object);
            return result;
        }

        public float StartTimeActivity { get; set; }
        public long StartTimestamp { get; set; }
    }
    
    
    
    public class LearningAction : ActionNode
    {
        protected readonly IPlayer player;
        protected LearningAction(IPlayer player) {
            this.player = player;
        }

        /// <summary>
        /// The default result is Failure. BeginAction, EndAction and EyeProtectionAction return
        /// this after their own work, so it is their final status unless they return earlier.
        /// </summary>
        protected override BTNodeStatus OnExecute()
        {
            return BTNodeStatus.Failure;
        }
    }
}
