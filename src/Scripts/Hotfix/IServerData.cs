using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// A piece of data that the class-center server sends: it reads itself from the reply's JSON.
    /// </summary>
    public interface IServerData
    {
        /// <summary>Reads this object's fields from <paramref name="data"/>.</summary>
        void HandleRequestContent(JsonData data);
    }
}
