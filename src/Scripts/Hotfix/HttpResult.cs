using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The "info" part of the class-centre server's answers: a status (0 success) and the data.
    /// The field names are the answer's keys.
    /// </summary>
    public class HttpResult
    {
        public int status;
        public JsonData data;
    }
}
