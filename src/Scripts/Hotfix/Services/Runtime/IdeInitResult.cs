/*
 * Plain result holder for IDE initialization: a success flag, an IdeInitError value and a message.
 */
namespace Scripts.Hotfix.Services.Runtime
{
    public sealed class IdeInitResult
    {
        public bool Success;
        public IdeInitError Error;
        public string Message;
    }
}
