using System;
using FairyGUI;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The save-progress strip of an IDE: shown while a save runs, it calls back once its
    /// progress has run through; hiding it drops the callback.
    /// </summary>
    public class SaveProgressCtl
    {
        /// <summary>How long the progress runs before the save counts as shown done (ms).</summary>
        public const int ProgressDuration = 500;

        private readonly GObject _view;
        private int _showCount;

        /// <param name="view">The strip to show (may be null: then only the timing runs).</param>
        public SaveProgressCtl(GObject view)
        {
            _view = view;
        }

        /// <summary>Shows the progress and calls <paramref name="onFinished"/> when it has run through.</summary>
        public async void ShowSaveProgress(Action onFinished)
        {
            var showId = ++_showCount;
            if (_view != null)
            {
                _view.visible = true;
            }
            await FSTask.Delay(ProgressDuration);
            if (showId != _showCount)
            {
                return;
            }
            if (_view != null)
            {
                _view.visible = false;
            }
            onFinished?.Invoke();
        }

        /// <summary>Hides the progress; a running progress then calls nothing back.</summary>
        public void HideSaveProgress()
        {
            _showCount++;
            if (_view != null)
            {
                _view.visible = false;
            }
        }
    }
}
