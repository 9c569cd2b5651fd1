/*
 * Keeps the state of one timed hint and mirrors it to an optional IView. Show starts a countdown,
 * Update runs it down and calls Hide once it passes zero. The internal state changes even when no
 * view is set or EnableTips is off; only the view calls are skipped then.
 */
using UnityEngine;

namespace Scripts.Hotfix
{
    public class Tooltip
    {
        public interface IView
        {
            void SetVisible(bool visible);

            void SetTips(string tip);

            void SetInteractionMessage(string interaction);
        }

        private bool _isShowing;
        private float _remainingSeconds;
        private IView _view;
        private bool _showCountdown;
        private string _interaction;

        public bool isShowing
        {
            get { return _isShowing; }
        }

        public void SetView(IView view)
        {
            _view = view;
        }

        public void Show(string tip, string interaction, float seconds, bool countdown)
        {
            _isShowing = true;
            _remainingSeconds = seconds;
            _showCountdown = countdown;
            _interaction = interaction;
            if (null != _view && VideoTroubleReporter.EnableTips)
            {
                _view.SetVisible(true);
                _view.SetTips(tip);
                if (_showCountdown)
                {
                    // The remaining time is rounded up, so 2.1 seconds shows as 3s.
                    _view.SetInteractionMessage($"{_interaction} ({Mathf.CeilToInt(_remainingSeconds)}s)");
                }
                else
                {
                    _view.SetInteractionMessage(interaction);
                }
            }
        }

        public void Update(float deltaTime)
        {
            if (_isShowing)
            {
                _remainingSeconds -= deltaTime;
                // The hint hides only once the time drops below zero, so a duration of
                // float.MaxValue in effect never expires.
                if (_remainingSeconds < 0)
                {
                    Hide();
                }
                else
                {
                    if (null != _view && VideoTroubleReporter.EnableTips)
                    {
                        if (_showCountdown)
                        {
                            _view.SetInteractionMessage($"{_interaction} ({Mathf.CeilToInt(_remainingSeconds)}s)");
                        }
                    }
                }
            }
        }

        public void Hide()
        {
            _isShowing = false;
            if (null != _view && VideoTroubleReporter.EnableTips)
            {
                _view.SetVisible(false);
            }
        }
    }
}
