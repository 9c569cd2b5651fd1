using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Where a user stands in a class: course, unit, level, sub-board, app and subject. The reply's
    /// "type" tells which kind: 1 an experience class (<see cref="ExpState"/>), 2 the user's own
    /// course (<see cref="CustomState"/>); any other value gives this plain state.
    /// </summary>
    public class ExpClassState
    {
        public int courseId;
        public int unitId;
        public int levelId;
        public int subBoardId;
        public int appId;
        public int subjectId;

        /// <summary>The state held by <paramref name="json"/>, of the kind its "type" names; null for no object.</summary>
        public static ExpClassState FromJson(JsonData json)
        {
            if (json == null || !json.IsObject)
            {
                return null;
            }
            ExpClassState state;
            switch (json.ReadInt("type", 0))
            {
                case 1:
                    state = new ExpState();
                    break;
                case 2:
                    state = new CustomState();
                    break;
                default:
                    state = new ExpClassState();
                    break;
            }
            state.Read(json);
            return state;
        }

        /// <summary>Reads the ids.</summary>
        protected virtual void Read(JsonData json)
        {
            courseId = json.ReadInt("courseId", 0);
            unitId = json.ReadInt("unitId", 0);
            levelId = json.ReadInt("levelId", 0);
            subBoardId = json.ReadInt("subBoardId", 0);
            appId = json.ReadInt("appId", 0);
            subjectId = json.ReadInt("subjectId", 0);
        }
    }
}
