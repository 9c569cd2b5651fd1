using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The answer to one action of a batch: its code (0: success, -1: no answer), message, the
    /// answer's "data" as JSON and as bytes (a text "data" is read as base64 where it is base64,
    /// else as UTF-8), and the action it answers.
    /// </summary>
    public class BatchActionResult
    {
        public int Code = -1;
        public string Message = string.Empty;
        public JsonData Json;
        public byte[] Data = new byte[0];
        public BatchAction Action;
    }
}
