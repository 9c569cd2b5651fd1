// Stand-in for Unity's UnityEngine.ResourceRequest (the engine is not here): the result of Resources.LoadAsync.
namespace UnityEngine
{
    /// <summary>An asynchronous asset load.</summary>
    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; private set; }

        internal void Complete(Object loaded)
        {
            asset = loaded;
            Finish();
        }
    }
}
