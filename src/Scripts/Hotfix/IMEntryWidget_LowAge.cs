/*
 * Gives the speaker-capable IM entry the "lowAge" skin; the constructor passes everything to
 * IMEntryWidgetWithSpeaker.
 */
using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>The IM entry of the low-age units.</summary>
    public class IMEntryWidget_LowAge : IMEntryWidgetWithSpeaker
    {
        public IMEntryWidget_LowAge(AppProxy appProxy, GButton view, bool isLiveReplay = false)
            : base(appProxy, view, isLiveReplay)
        {
        }

        public override string GetEntrySkin()
        {
            return "lowAge";
        }
    }
}
