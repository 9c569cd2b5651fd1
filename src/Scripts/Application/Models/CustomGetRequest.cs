namespace Scripts.Application.Models
{
    /// <summary>Makes GET requests from payloads.</summary>
    public static class CustomGetRequest
    {
        public static CustomWebRequest Get(NetworkPayload payload)
        {
            return new CustomWebRequest(payload, string.IsNullOrEmpty(payload.method) ? "GET" : payload.method);
        }
    }
}
