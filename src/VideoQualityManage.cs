/*
 * Tracks the URLs of one video in several qualities and which of them is current. SetVideoUrl
 * builds a VideoData per quality by inserting -HD, -SD or -LD before the file extension; local
 * sources, or those with qualities switched off, get only OD. ChangeVideoQuality moves the current
 * entry by index. RandomUrl rewrites the current URL's t= query parameter with a fresh timestamp.
 * The static helpers work without an instance.
 */
using System;
using System.Collections.Generic;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;

/// <summary>
/// 视频清晰度管理
/// </summary>
public class VideoQualityManage
{
    // 清晰度对应的地址
    private Dictionary<VideoQuality, VideoData> hashMap;

    // 当前播放URl
    private VideoData videoSource;

    // 是否关闭清晰度功能
    private bool noQuality;

    public VideoQualityManage()
    {
        hashMap = new Dictionary<VideoQuality, VideoData>();
    }

    //设置是否关闭清晰度功能
    public void SetNoQuality(bool noQuality)
    {
        this.noQuality = noQuality;
    }

    /// <summary>
    /// 切换清晰度的URL
    /// </summary>
    /// <param name="url"></param>
    /// <param name="index"></param>
    /// <returns></returns>
    public static string SwitchQualityUrl(string url, int index)
    {
        VideoQuality targetQuality = GetVideoQualityByIndex(index);
        return getQualityUrl(url, targetQuality);
    }

    /// <summary>
    /// 初始化清晰度
    /// </summary>
    /// <param name="url"></param>
    public void SetVideoUrl(string url, int defaultIndex)
    {
        // Entries from the previous video are dropped before the map is rebuilt.
        hashMap.Clear();
        bool isLocal = isLocalVideo(url);
        if (isLocal || noQuality)
        {
            videoSource = new VideoData(url, isLocal, VideoQuality.OD);
            hashMap.Add(VideoQuality.OD, videoSource);
        }
        else
        {
            hashMap.Add(VideoQuality.OD, new VideoData(getQualityUrl(url, VideoQuality.OD), false, VideoQuality.OD));
            hashMap.Add(VideoQuality.HD, new VideoData(getQualityUrl(url, VideoQuality.HD), false, VideoQuality.HD));
            hashMap.Add(VideoQuality.SD, new VideoData(getQualityUrl(url, VideoQuality.SD), false, VideoQuality.SD));
            hashMap.Add(VideoQuality.LD, new VideoData(getQualityUrl(url, VideoQuality.LD), false, VideoQuality.LD));

            VideoQuality videoQuality = GetVideoQualityByIndex(defaultIndex);
            // The index maps only to OD, SD or HD, so LD is never picked through an index.
            hashMap.TryGetValue(videoQuality, out videoSource);
        }
    }

    /// <summary>
    /// 更改清晰度
    /// </summary>
    /// <param name="index"></param>
    public bool ChangeVideoQuality(int index)
    {
        VideoQuality targetQuality = GetVideoQualityByIndex(index);
        // Returns false without change for local sources, disabled qualities or a source not yet
        // set.
        if (videoSource == null || videoSource.IsLocal() || noQuality)
        {
            return false;
        }

        if (targetQuality == videoSource.GetQuality())
        {
            return false;
        }

        hashMap.TryGetValue(targetQuality, out videoSource);
        return true;
    }

    /// <summary>
    /// 刷新URL中的时间戳参数
    /// </summary>
    public void RandomUrl()
    {
        if (videoSource == null)
        {
            return;
        }

        var newparam = "";
        string url = videoSource.GetUrl();

        try
        {
            // A "?" at position 0 is not treated as a query start. For example, "a.mp4?x=1&t=5"
            // splits into "a.mp4" and "x=1&t=5", and "t=5" is then replaced by "t=" plus the
            // current timestamp.
            int argspos = url.IndexOf("?");
            if (argspos > 0)
            {
                newparam = url.Substring(argspos + 1);
                url = url.Substring(0, argspos);
            }

            if (!string.IsNullOrEmpty(newparam))
            {
                bool hasReplace = false;
                string[] paramAry = newparam.Split('&');
                foreach (var item in paramAry)
                {
                    if (item.StartsWith("t="))
                    {
                        newparam = newparam.Replace(item, "t=" + (GetTimeStamp()));
                        hasReplace = true;
                        break;
                    }
                }

                // When no t= parameter exists, one is appended after the existing parameters.
                if (!hasReplace)
                {
                    newparam = newparam + "&t=" + (GetTimeStamp());
                }
            }
            else
            {
                newparam = "t=" + (GetTimeStamp());
            }
        }
        catch (Exception)
        {
        }

        // Runs even after a caught exception, with whatever newparam held at that point.
        videoSource.SetUrl(url + "?" + newparam);
    }

    public VideoData GetVideoSource()
    {
        return videoSource;
    }

    public string getVideoUrl()
    {
        return videoSource == null ? "" : videoSource.GetUrl();
    }

    private static VideoQuality GetVideoQualityByIndex(int index)
    {
        // 0 maps to OD, 1 to SD, and every other value, negatives included, to HD.
        return index == 0 ? VideoQuality.OD : index == 1 ? VideoQuality.SD : VideoQuality.HD;
    }

    public static long GetTimeStamp()
    {
        // Whole seconds between the local DateTime.Now and the epoch built here. Because local
        // time is used, the value shifts by the device's UTC offset.
        return Convert.ToInt64((DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
    }

    private static bool isLocalVideo(string url)
    {
        // A null URL counts as local, so getQualityUrl returns it unchanged.
        if (url == null)
        {
            return true;
        }

        if (url.StartsWith("file://"))
        {
            return true;
        }

        return false;
    }

    public static string getQualityUrl(string url, VideoQuality quality)
    {
        if (isLocalVideo(url))
        {
            return url;
        }

        // Splits at the last dot, so a URL with no dot makes Substring throw.
        int index = url.LastIndexOf(".");
        string suffix = url.Substring(index);
        string prefix = url.Substring(0, index);
        string extraInfo = "";
        switch (quality)
        {
            case VideoQuality.HD:
                extraInfo = "-HD";
                break;
            case VideoQuality.SD:
                extraInfo = "-SD";
                break;
            case VideoQuality.LD:
                extraInfo = "-LD";
                break;
            default:
                extraInfo = "";
                break;
        }

        // Scheme-relative URLs such as "//host/x" get "https:" in front; URLs already starting
        // with http: or https: are left as they are.
        if (!prefix.StartsWith("http:") && !prefix.StartsWith("https:"))
        {
            prefix = "https:" + prefix;
        }

        return prefix + extraInfo + suffix;
    }
}
