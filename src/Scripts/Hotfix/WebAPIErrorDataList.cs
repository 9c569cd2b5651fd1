using Google.Protobuf.Collections;

namespace Scripts.Hotfix
{
    /// <summary>The answers to a list of learning-event reports, one for each in order.</summary>
    public class WebAPIErrorDataList
    {
        public RepeatedField<WebAPI.WebAPIErrorData> webAPIErrorData = new RepeatedField<WebAPI.WebAPIErrorData>();
    }
}
