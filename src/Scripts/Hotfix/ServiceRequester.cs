using System;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>What went wrong with a request.</summary>
    public enum RequestExceptionType
    {
        None,
        NetworkError,
        HttpError,
    }

    /// <summary>Gets bytes from a URL, telling the caller when the request failed.</summary>
    public static class ServiceRequester
    {
        public static async FSTask<byte[]> GetBytes(string url, Action<RequestExceptionType, int> onError = null)
        {
            byte[] bytes = await AppWebAPI.RequestAsync(url, HttpMethodType.GET, null, null, false, false);
            if (bytes == null)
            {
                onError?.Invoke(RequestExceptionType.HttpError, -1);
            }
            return bytes;
        }
    }
}
