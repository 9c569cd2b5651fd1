/*
 * Fills a FairyGUI list with one progress bar per step. SetPercent stores the step index, the
 * percentages and the callback in fields and then sets numItems, which makes the list call
 * OnFillProgressItem for each item. Steps before the current one are full, later steps are empty,
 * and the current bar is either set or tweened from the old value. Each item's "open" page comes
 * from isBoxOpenFunc.
 */
using FairyGUI;

namespace Scripts.Hotfix
{
    public class ChallengeProgressItem
    {
        private GList _progressList;

        System.Action<GComponent> _onProgressTweenComplete;
        private int _current;
        private int _total;
        private double _percent;
        private double _oldPercent;
        private bool _tweenValue;
        private System.Func<int, bool> _isBoxOpenFunc;

        public ChallengeProgressItem(GComponent viewCom, System.Func<int, bool> isBoxOpenFunc)
        {
            _progressList = viewCom.GetChild("progressList").asList;
            _progressList.itemRenderer = OnFillProgressItem;
            _isBoxOpenFunc = isBoxOpenFunc;
        }

        public void SetPercent(int current, int total, double percent, double oldPercent, bool tweenValue = false,
            System.Action<GComponent> progressTweenComplete = null)
        {
            // These fields must be set before numItems, because the item renderer reads them while
            // filling.
            _current = current;
            _total = total;
            _percent = percent;
            _oldPercent = oldPercent;
            _onProgressTweenComplete = progressTweenComplete;
            _tweenValue = tweenValue;

            // Setting columnCount to total places every step in one row.
            _progressList.columnCount = total;
            _progressList.numItems = total;
        }

        private void OnFillProgressItem(int index, GObject obj)
        {
            var objCom = obj.asCom;
            var progressBar = objCom.GetChild("bar").asProgress;
            if (index < _current)
            {
                progressBar.value = 100;
            }
            else if (index == _current)
            {
                if (_tweenValue)
                {
                    progressBar.value = _oldPercent;
                    // Tweens over 1 second, then hands the current item's component to the
                    // callback.
                    progressBar.TweenValue(_percent, 1).OnComplete(() =>
                    {
                        _onProgressTweenComplete?.Invoke(objCom);
                    });
                }
                else
                {
                    progressBar.value = _percent;
                }
            }
            else
            {
                progressBar.value = 0;
            }
            // A null function treats every box as closed.
            bool isOpen = _isBoxOpenFunc?.Invoke(index) ?? false;
            objCom.GetController("open").SetSelectedPage(isOpen ? "true" : "false");
        }

        
    }
}
