// Stand-in for FairyGUI's GProgressBar (the UI library is not here): a value between min and max;
// its child "title" shows the percent and its child "bar" is sized by the value.
using System;

namespace FairyGUI
{
    /// <summary>A progress bar.</summary>
    public class GProgressBar : GComponent
    {
        private double _min;
        private double _max = 100;
        private double _value = 50;
        private float _barMaxWidth = -1;

        public ProgressTitleType titleType;

        public double min
        {
            get { return _min; }
            set
            {
                _min = value;
                Update(_value);
            }
        }

        public double max
        {
            get { return _max; }
            set
            {
                _max = value;
                Update(_value);
            }
        }

        public double value
        {
            get { return _value; }
            set
            {
                GTween.Kill(this, TweenPropType.Progress, false);
                _value = value;
                Update(_value);
            }
        }

        /// <summary>Moves the value to this one over duration seconds.</summary>
        public GTweener TweenValue(double value, float duration)
        {
            double old = _value;
            GTween.Kill(this, TweenPropType.Progress, false);
            _value = value;
            return GTween.ToDouble(old, value, duration).SetTarget(this, TweenPropType.Progress);
        }

        /// <summary>Shows a value (without changing value): the title text and the bar's width.</summary>
        public void Update(double newValue)
        {
            double percent = _max == _min ? 0 : Math.Min(1, Math.Max(0, (newValue - _min) / (_max - _min)));
            GObject title = GetChild("title");
            if (title != null)
            {
                switch (titleType)
                {
                    case ProgressTitleType.Percent:
                        title.text = Math.Floor(percent * 100) + "%";
                        break;
                    case ProgressTitleType.ValueAndMax:
                        title.text = Math.Floor(newValue) + "/" + Math.Floor(_max);
                        break;
                    case ProgressTitleType.Value:
                        title.text = "" + Math.Floor(newValue);
                        break;
                    case ProgressTitleType.Max:
                        title.text = "" + Math.Floor(_max);
                        break;
                }
            }

            GObject bar = GetChild("bar");
            if (bar != null)
            {
                if (_barMaxWidth < 0)
                {
                    _barMaxWidth = bar.width;
                }

                bar.width = (float)Math.Round(_barMaxWidth * percent);
            }
        }
    }
}
