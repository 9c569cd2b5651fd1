using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>The user's role-material configuration as the server last sent it.</summary>
    public class MaterialsInfo : IServerData
    {
        /// <summary>The reply's data, or null before a reply.</summary>
        public JsonData Data { get; private set; }

        public void HandleRequestContent(JsonData data)
        {
            Data = data;
        }
    }
}
