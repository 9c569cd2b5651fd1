// Stand-in for the Agora RTC SDK's Agora.Rtc.IVideoEffectObject (the SDK is not here).
namespace Agora.Rtc
{
    /// <summary>Video effects (stickers, beauty) applied to a camera.</summary>
    public interface IVideoEffectObject
    {
        int AddOrUpdateVideoEffect(uint nodeId, string templateName);

        int RemoveVideoEffect(uint nodeId);
    }
}
