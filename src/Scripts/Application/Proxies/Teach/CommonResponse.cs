namespace Scripts.Application.Proxies.Teach
{
    /// <summary>The common answer of the server: a code (0: success) and a message.</summary>
    public class CommonResponse
    {
        public int code;
    }
}
