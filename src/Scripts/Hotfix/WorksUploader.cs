using LitJson;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Uploads a work (its brand) of a question to the works service. A look-back run uploads
    /// nothing.
    /// </summary>
    public class WorksUploader
    {
        /// <summary>The answer of an upload: reason TaskStatus.CNT_STATUS_SUCC on success, with the work's id.</summary>
        public class Result
        {
            public int reason = -1;
            public string workId = string.Empty;
        }

        private readonly WorksType _type;
        private readonly int _chapterId;
        private readonly int _questionId;
        private readonly ScratchWorkInfo.Brand _brand;
        private readonly bool _isLookBack;

        public WorksUploader(WorksType type, int chapterId, int questionId, ScratchWorkInfo.Brand brand, bool isLookBack = false)
        {
            _type = type;
            _chapterId = chapterId;
            _questionId = questionId;
            _brand = brand;
            _isLookBack = isLookBack;
        }

        /// <summary>
        /// Sends the work; the answer's "workId" is the new work's id. (The request path is a
        /// guess: the route is nowhere in the code.)
        /// </summary>
        public async FSTask<Result> StartUploadClick()
        {
            var result = new Result();
            if (_isLookBack) return result;
            JsonData body = new JsonData();
            body["worksType"] = (int)_type;
            body["chapterId"] = _chapterId;
            body["questionId"] = _questionId;
            body["title"] = _brand != null ? _brand.title : string.Empty;
            body["coverUrl"] = _brand != null ? _brand.coverUrl : string.Empty;
            string url = WebAPI.Instance.strHost + "/works/v1/upload";
            string response = await HttpRequest.Instance.SendRequest(url, body, "POST", true);
            if (string.IsNullOrEmpty(response)) return result;
            try
            {
                JsonData json = JsonMapper.ToObject(response);
                JsonData data = json.ContainsKey("data") ? json["data"] : json;
                if (data.IsObject && data.ContainsKey("workId"))
                {
                    result.workId = data["workId"].ToString();
                    result.reason = TaskStatus.CNT_STATUS_SUCC;
                }
            }
            catch (JsonException)
            {
                // An answer that is not JSON leaves the upload failed.
            }
            return result;
        }
    }
}
