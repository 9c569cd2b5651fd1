using Google.Protobuf.Collections;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>Sends the quest (task) learning events through <see cref="WebAPI"/>.</summary>
    public static class WebAPIWrapper
    {
        /// <summary>How long one report may take, in seconds (-1: the request's default).</summary>
        public static int Timeout = -1;

        /// <summary>
        /// Sends each event (the items' errorData) as its own report, in order; completes with one
        /// answer for each (code 200 when the server took it).
        /// </summary>
        public static async FSTask<WebAPIErrorDataList> MortonSendQuestLearningEventListAsync(RepeatedField<WebAPI.WebAPIErrorData> dataList)
        {
            WebAPIErrorDataList result = new WebAPIErrorDataList();
            foreach (WebAPI.WebAPIErrorData item in dataList)
            {
                WebAPI.WebAPIErrorData answer = await WebAPI.Instance.MortonSendLearningEventAsyncWebAPIErrorData(item.errorData, Timeout);
                answer.errorData = item.errorData;
                result.webAPIErrorData.Add(answer);
            }
            return result;
        }

        /// <summary>Sends one quest learning event (JSON text); the answer is logged by the request.</summary>
        public static async FSTask MortonSendQuestLearningEventAsync(string data)
        {
            await WebAPI.Instance.MortonSendQuestLearningEventListAsync(data, Timeout);
        }
    }
}
