/*
 * Gives the speaker-capable IM entry the "question" skin; the constructor passes everything to
 * IMEntryWidgetWithSpeaker unchanged.
 */
using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>The IM entry of the question screens.</summary>
    public class IMEntryWidget_Question : IMEntryWidgetWithSpeaker
    {
        public IMEntryWidget_Question(AppProxy appProxy, GButton view, bool isLiveReplay = false)
            : base(appProxy, view, isLiveReplay)
        {
        }

        public override string GetEntrySkin()
        {
            return "question";
        }
    }
}
