// Stand-in for Best HTTP's Best.HTTP.Response.IDownloadContentBufferAvailable (the library is not
// here): told when a download stream has room for more data.
namespace Best.HTTP.Response
{
    /// <summary>Receives word that a download stream can take more data.</summary>
    public interface IDownloadContentBufferAvailable
    {
    }
}
