// Stand-in for the block IDE's IDEGUI.IDEPlayer (the block IDE is not here): a player of one
// block project, shown in its own component. Load reads the project file it is given (a local
// path, or a URL fetched like any cloud file: this machine or the server stand-in) and reports
// through OnResult whether it loaded; running the project's blocks is the block IDE's part, so a
// loaded project only counts as playing.
using System;
using System.Threading.Tasks;
using FairyGUI;
using Hetu.IDE;
using VeryFS.Creation.Common;

namespace IDEGUI
{
    /// <summary>Plays one block project inside <see cref="component"/>.</summary>
    public class IDEPlayer : IDisposable
    {
        /// <summary>Result passed to <see cref="OnResult"/> when a project is opened.</summary>
        public const int ResultOk = 0;

        /// <summary>Result passed to <see cref="OnResult"/> when the project cannot be opened.</summary>
        public const int ResultFailed = 1;

        /// <summary>Whether the stage was built at twice the resolution.</summary>
        public readonly bool use2X;

        /// <summary>The player's view, which the caller adds to its own display tree.</summary>
        public GComponent component { get; private set; }

        /// <summary>The context of the open project (stage gesture, text inputs).</summary>
        public Context ideContext { get; private set; }

        /// <summary>The answer input of the open project, or null when it has none.</summary>
        public TextInputView answerView { get; private set; }

        /// <summary>Called with the result of each Load (0: opened, otherwise failed).</summary>
        public Action<int> OnResult;

        /// <summary>Whether variable monitors are shown on the stage.</summary>
        public bool enableMonitor;

        /// <summary>Whether monitors keep their size when the stage is scaled.</summary>
        public bool monitorNoScale;

        /// <summary>Whether the project is a Scratch project (not a native block project).</summary>
        public bool isScratchPlayer;

        /// <summary>Whether the stage's touch keys are held.</summary>
        public bool isFocus;

        /// <summary>Whether the quick-input bar is offered for text inputs.</summary>
        public bool UseQuickInput;

        /// <summary>Whether the custom emoji keyboard is offered for text inputs.</summary>
        public bool UseDiyKeyboard;

        /// <summary>The URL last given to Load.</summary>
        public string url { get; private set; }

        /// <summary>Whether a project is open and playing.</summary>
        public bool isRunning { get; private set; }

        private bool loaded;
        private byte[] project;
        private bool constraintInputInRect;
        private bool cancelModalWaitOnlyOnMsgBox;

        public IDEPlayer(bool use2X)
        {
            this.use2X = use2X;
            component = new GComponent();
            ideContext = new Context();
        }

        /// <summary>Keeps text inputs inside the player's rectangle.</summary>
        public void SetConstraintInputInRect(bool value)
        {
            constraintInputInRect = value;
        }

        /// <summary>Lets the modal wait be cancelled only from a message box.</summary>
        public void SetCancelModalWaitOnlyOnMsgBox(bool value)
        {
            cancelModalWaitOnlyOnMsgBox = value;
        }

        /// <summary>
        /// Opens the project file at <paramref name="url"/> and plays it when
        /// <paramref name="autoPlay"/>; OnResult gets ResultOk once it is read, ResultFailed when
        /// it cannot be.
        /// </summary>
        public async Task Load(string url, bool autoPlay, bool showLoading = false)
        {
            this.url = url;
            loaded = false;
            isRunning = false;
            answerView = null;
            project = null;
            CloudFile file = CloudStorage.Instance.Create<CloudFile>(url);
            await file.LoadFromCloud();
            if (this.url != url || component == null)
            {
                return;
            }
            if (file.state != StorageState.Completed)
            {
                UnityEngine.Debug.LogWarning("[IDEPlayer] cannot load " + url + ": " + file.Error);
                OnResult?.Invoke(ResultFailed);
                return;
            }
            project = file.file.GetBytes();
            loaded = true;
            isRunning = autoPlay;
            OnResult?.Invoke(ResultOk);
        }

        /// <summary>Plays the open project (nothing happens when none is open).</summary>
        public void Play()
        {
            isRunning = loaded;
        }

        /// <summary>Pauses the project.</summary>
        public void Pause()
        {
            isRunning = false;
        }

        /// <summary>Closes the emoji keyboard and the quick-input bar.</summary>
        public void CloseDiyAndQuickInput()
        {
        }

        /// <summary>Stops the project and removes the player's view.</summary>
        public void Dispose()
        {
            isRunning = false;
            loaded = false;
            project = null;
            if (component != null)
            {
                component.Dispose();
                component = null;
            }
        }
    }
}
