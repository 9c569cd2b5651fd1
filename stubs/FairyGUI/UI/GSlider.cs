// Stand-in for FairyGUI's GSlider (the UI library is not here): a value between min and max that
// the user drags; setting value does not fire onChanged, a drag (the host) does.
using System;

namespace FairyGUI
{
    /// <summary>A slider.</summary>
    public class GSlider : GComponent
    {
        private double _min;
        private double _max = 100;
        private double _value = 50;
        public bool wholeNumbers;

        public EventListener onChanged { get { return GetListener("onChanged"); } }

        public double min
        {
            get { return _min; }
            set { _min = value; }
        }

        public double max
        {
            get { return _max; }
            set { _max = value; }
        }

        public double value
        {
            get { return _value; }
            set { _value = Math.Min(_max, Math.Max(_min, wholeNumbers ? Math.Round(value) : value)); }
        }
    }
}
