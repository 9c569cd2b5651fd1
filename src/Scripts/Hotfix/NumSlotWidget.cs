/*
 * Draws an integer as one text field per digit, right-aligned against a hidden placeholder label,
 * and can roll from an old value to a new one like a slot machine. SetNum disposes the current
 * digits and rebuilds the front row from _displayNum through Init. When animating, PlayNumGrow
 * builds a back row for the new number below the component and tweens each changed column upward.
 * _displayNum is what the front row was built from, and _num is the target value.
 */
namespace Scripts.Hotfix
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Cysharp.Threading.Tasks;
    using FairyGUI;
    using Spine.Unity;
    using VeryFS.Framework.Runtime;
    using VeryFS.Framework.Utility;
    using VeryFS.Utilities.Async;
    using Vector2 = UnityEngine.Vector2;
    using Vector3 = UnityEngine.Vector3;

    public class NumSlotWidget
    {
        public GComponent ViewComponent;
        private int _num;

        public int Num
        {
            get => _num;
        }

        /// <summary>
        /// During an animated SetNum, this still holds the old value while Init builds the front
        /// row.
        /// </summary>
        private int _displayNum;
        private List<GTextField> _frontNumDigitList = new ();
        private List<GTextField> _backNumDigitList = new ();
        private GTextField _placeHolderLabel;

        public NumSlotWidget(GComponent view)
        {
            ViewComponent = view;
            _placeHolderLabel = ViewComponent.GetChild("title").asTextField;
            // Hidden; used only for its text format and its width, which fixes the right edge of
            // the digits.
            _placeHolderLabel.alpha = 0;
        }

        void Init()
        {
            // Sets the placeholder to _num, so the label width, and therefore the right edge,
            // follows the target value in both rows.
            _placeHolderLabel.text = _num.ToString();
            var digitStr = _displayNum.ToString();

            float interval = -3.5f;
            var baseX = _placeHolderLabel.width - 5;
            // Builds from the last digit, so index 0 is the units digit. For "123", digit "3" goes
            // to baseX - 1*(w - 3.5) and "1" to baseX - 3*(w - 3.5); the negative interval
            // overlaps the digits by 3.5.
            for (int i = digitStr.Length - 1; i >= 0; i--)
            {
                var numDigit = (GTextField)UIObjectFactory.NewObject(ObjectType.Text);
                ViewComponent.AddChild(numDigit);
                numDigit.textFormat = _placeHolderLabel.textFormat;
                numDigit.text = digitStr.Substring(i, 1);
                numDigit.x = baseX - ((digitStr.Length - i) * (numDigit.width + interval));
                _frontNumDigitList.Add(numDigit);
            }
        }

        public void Dispose()
        {
            DisposeDigitField();
        }

        void DisposeDigitField()
        {
            foreach (var digit in _frontNumDigitList)
            {
                digit.Dispose();
            }

            _frontNumDigitList.Clear();
            foreach (var digit in _backNumDigitList)
            {
                digit.Dispose();
            }

            _backNumDigitList.Clear();
        }

        public void SetNum(int num, bool anim = false, Action animEndCallback = null)
        {
            // Clears both rows, so repeated calls do not stack digit fields.
            DisposeDigitField();

            if (anim)
            {
                _num = num;
            }
            else
            {
                _num = _displayNum = num;
            }

            // Init runs before _displayNum is updated, so with anim the front row shows the old
            // value.
            Init();
            _displayNum = num;

            if (anim)
            {
                PlayNumGrow(animEndCallback);
            }
        }

        void PlayNumGrow(Action animEndCallback = null)
        {
            var digitStr = _num.ToString();

            float interval = -3.5f;
            var baseX = _placeHolderLabel.width - 5;
            for (int i = digitStr.Length - 1; i >= 0; i--)
            {
                var numDigit = (GTextField)UIObjectFactory.NewObject(ObjectType.Text);
                ViewComponent.AddChild(numDigit);
                numDigit.textFormat = _placeHolderLabel.textFormat;
                numDigit.text = digitStr.Substring(i, 1);
                numDigit.x = baseX - ((digitStr.Length - i) * (numDigit.width + interval));
                // The back row starts one component height below the front row.
                numDigit.y = ViewComponent.height;
                _backNumDigitList.Add(numDigit);
            }

            var slotDigit = _frontNumDigitList[0];
            var growingDigit = _backNumDigitList[0];
            // Shifts the back row so that its units digit lines up with the front units digit, in
            // case the field widths differ.
            var oneXOffset = slotDigit.x - growingDigit.x;
            foreach (var digit in _backNumDigitList)
            {
                digit.x += oneXOffset;
            }

            var frontList = _frontNumDigitList;
            var backList = _backNumDigitList;

            var frontIndex = 0;
            var backIndex = 0;
            // Pairs columns from the units digit upward. Equal digits are left alone, and a column
            // that exists in only one row (the digit count changed) moves alone. For 129 to 130,
            // the units and tens columns differ, so four fields move.
            var count = Math.Max(frontList.Count, backList.Count);
            var now = new List<GTextField>();
            for (var j = 0; j < count; j++)
            {
                GTextField frontDigit = null;
                GTextField backDigit = null;
                if (frontIndex < frontList.Count)
                {
                    frontDigit = frontList[frontIndex];
                    frontIndex++;
                }
                if (backIndex < backList.Count)
                {
                    backDigit = backList[backIndex];
                    backIndex++;
                }
                if (frontDigit != null && backDigit != null && frontDigit.text != backDigit.text)
                {
                    now.Add(frontDigit);
                    now.Add(backDigit);
                }
                else
                {
                    if(frontDigit != null && backDigit == null)
                        now.Add(frontDigit);
                    else if(frontDigit == null && backDigit != null)
                        now.Add(backDigit);
                }
            }

            // With no changed columns, the callback fires at once and the loop below does nothing.
            if (now.Count == 0)
            {
                animEndCallback?.Invoke();
            }

            for (int i = 0; i < now.Count; i++)
            {
                var go = now[i];
                // Back-row fields (at the component height) rise to 0, and front-row fields rise
                // to -height. Each tween lasts 0.15 s and starts 0.1 s after the previous one, so
                // four fields finish at 0.45 s.
                var toPosY = go.y > go.height / 2 ? 0 : -go.height;
                var tw = go.TweenMoveY(toPosY, 0.15f).SetDelay(0.1f * i);
                // Only the last tween reports completion.
                if (i == now.Count - 1)
                {
                    tw.OnComplete(() =>
                    {
                        animEndCallback?.Invoke();
                    });
                }
            }
        }
    }
}
