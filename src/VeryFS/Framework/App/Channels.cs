namespace VeryFS.Framework.App
{
    /// <summary>The distribution channels of the app (<see cref="AppDefines.Channel"/> holds one as text).</summary>
    public enum Channels
    {
        standalone,
        custom,
        channel_1,
        huaweiAppGallery,
        iflytek,
        miadvance,
        oppo,
        tal,
        taobao,
        xiaomi,
        xuehuang,
    }
}
