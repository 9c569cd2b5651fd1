/// <summary>
/// Holds a video's URL, a local flag and a quality; after construction only the URL can be changed.
/// </summary>
public class VideoData
{
    private string videoUrl;
    private bool isLocal;
    private VideoQuality quality;

    public VideoData(string url, bool isLocal, VideoQuality quality)
    {
        videoUrl = url;
        this.isLocal = isLocal;
        this.quality = quality;
    }

    public VideoQuality GetQuality()
    {
        return quality;
    }

    public bool IsLocal()
    {
        return isLocal;
    }

    public void SetUrl(string url)
    {
        videoUrl = url;
    }

    public string GetUrl()
    {
        return videoUrl;
    }
}
