/*
 * Immutable title and message pair for a run error. Null arguments become empty strings.
 */
namespace HardwarePlugin.PriviLio
{
    public sealed class PriviLioRunErrorData
    {
        public string Title { get; }

        public string Message { get; }

        public PriviLioRunErrorData(string title, string message)
        {
            Title = title ?? string.Empty;
            Message = message ?? string.Empty;
        }
    }
}
