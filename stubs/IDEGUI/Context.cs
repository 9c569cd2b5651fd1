// Stand-in for the block IDE's IDEGUI.Context (the block IDE is not here): where the IDE opens its
// project from, and the context of one open project.
using System;

namespace IDEGUI
{
    /// <summary>
    /// Where the IDE takes the project to open (a local file or the chapter's URL), and, per
    /// open project, its stage gesture and stage text input.
    /// </summary>
    public class Context
    {
        /// <summary>The stage's touch gestures.</summary>
        public readonly StageGesture stageGesture = new StageGesture();

        /// <summary>Gives the stage's text input now open, or null.</summary>
        public Func<TextInputView> StageTextInputGetter;

        /// <summary>The stage's input (touch keys).</summary>
        public readonly IDEInputManager inputManager = new IDEInputManager();

        /// <summary>The app's service for the IDE, or null when the app gives none.</summary>
        public IDEPlatformService platformService;

        /// <summary>The usage tracker, or null when nothing is tracked.</summary>
        public IDETracker tracker;

        /// <summary>Runs the project's block scripts.</summary>
        public readonly IDEBlockRunner blockRunner = new IDEBlockRunner();

        /// <summary>The IDE's asset storage.</summary>
        public readonly IDEStorage storage = new IDEStorage();

        /// <summary>The project's targets and the one being edited.</summary>
        public readonly TargetManager targetManager = new TargetManager();

        /// <summary>The IDE's UI manager.</summary>
        public UIManager uiManager = UIManager.GlobalContext.uiManager;

        /// <summary>Whether the project is opened from <see cref="projectLocalPath"/> rather than the chapter's URL.</summary>
        public static bool isOpenLocal;

        /// <summary>The local project file opened when <see cref="isOpenLocal"/> is set.</summary>
        public static string projectLocalPath;
    }
}
