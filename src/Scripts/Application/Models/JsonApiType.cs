namespace Scripts.Application.Models
{
    /// <summary>How the answer of a <see cref="NetworkPayload"/> request is wrapped.</summary>
    public enum JsonApiType
    {
        /// <summary>The answer is used as it comes.</summary>
        None = 0,
    }
}
