using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The experience-class entry of the live-class reply: the current state and the next two
    /// ("curState", "state1", "state2"; each may be absent).
    /// </summary>
    public class ExpClassInfo : LiveClassInfo
    {
        public ExpClassState curState;
        public ExpClassState state1;
        public ExpClassState state2;

        /// <summary>Reads the three states.</summary>
        public override void HandleRequestContent(JsonData data)
        {
            curState = ReadState(data, "curState");
            state1 = ReadState(data, "state1");
            state2 = ReadState(data, "state2");
        }

        private static ExpClassState ReadState(JsonData data, string key)
        {
            if (data == null || !data.IsObject || !data.ContainsKey(key))
            {
                return null;
            }
            return ExpClassState.FromJson(data[key]);
        }
    }
}
