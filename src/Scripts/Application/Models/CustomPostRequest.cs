namespace Scripts.Application.Models
{
    /// <summary>Makes POST requests from payloads.</summary>
    public static class CustomPostRequest
    {
        public static CustomWebRequest Post(NetworkPayload payload)
        {
            return new CustomWebRequest(payload, string.IsNullOrEmpty(payload.method) ? "POST" : payload.method);
        }
    }
}
