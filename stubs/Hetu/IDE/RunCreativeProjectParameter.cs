// Stand-in for the block IDE's Hetu.IDE.RunCreativeProjectParameter (the block IDE is not here):
// which project of a run context to open, and the loading progress range to report.
namespace Hetu.IDE
{
    /// <summary>Which project of a run context to open, and the progress range to report while loading.</summary>
    public class RunCreativeProjectParameter
    {
        public CreativeProjectRunContext context;
        public int projectIndex;
        public int startProgress;
        public int endProgress = 100;

        /// <summary>Whether the open changes the map (scene) of a running lesson.</summary>
        public bool isChangingMap;

        public static RunCreativeProjectParameter FromContext(CreativeProjectRunContext context, int projectIndex)
        {
            return new RunCreativeProjectParameter { context = context, projectIndex = projectIndex };
        }

        public RunCreativeProjectParameter SetStartProgress(int value)
        {
            startProgress = value;
            return this;
        }

        public RunCreativeProjectParameter SetEndProgress(int value)
        {
            endProgress = value;
            return this;
        }
    }
}
