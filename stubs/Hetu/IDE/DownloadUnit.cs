// Stand-in for the block IDE's Hetu.IDE.DownloadUnit (the block IDE is not here): one file to fetch
// into the resource store.
namespace Hetu.IDE
{
    /// <summary>A file to fetch: where from, its size, and the hash it is kept under.</summary>
    public class DownloadUnit
    {
        public string url;
        public long size;
        public string hash;
    }
}
