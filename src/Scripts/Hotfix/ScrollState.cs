/*
 * Keeps a rolling window of at most 50 absolute values and reports whether the newest values are
 * larger on average than a slightly longer recent span. Add drops the oldest entry once the window
 * is full. Reset refills the window with 50 zeros so that both averages start from a full window.
 * IsAccelerate compares the mean of the last 10 values with the mean of the last 12.
 */
using System;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    public class ScrollState
    {
        const int MAX_CACHE = 50;
        const int END_COUNT = 10; 
        const int AVG_COUNT = 12;
        List<float> values = new List<float>();
        public void Add(float value)
        {
            if(values.Count >= MAX_CACHE)
            {
                values.RemoveAt(0);
            }
            values.Add(Math.Abs(value));
        }

        public void Reset()
        {
            values.Clear();
            for (int i = 0; i < MAX_CACHE; i++) values.Add(0);
        }

        public bool IsAccelerate()
        {
            var avgValue = GetAvergeValue(AVG_COUNT,out int avgIndex);
            var endValue = GetAvergeValue(END_COUNT, out int endIndex);
            if(endValue < avgValue)
            {
                var avgArray = "";
                for (int i = avgIndex; i < values.Count; i++) avgArray += "," + values[i];
                UnityEngine.Debug.Log("avg array=" + avgArray);
                var endArray = "";
                for (int i = endIndex; i < values.Count; i++) endArray += "," + values[i];
                UnityEngine.Debug.Log("end array=" + endArray);
            }
            // A nonzero recent mean is required, so an all-zero window after Reset never counts as
            // accelerating. For example, if the last 12 values are 1, 1 and then ten 3s, the
            // 12-mean is 32/12 ≈ 2.67 and the 10-mean is 3, so the result is true.
            return endValue > 0 && endValue > avgValue;
        }

        private float GetAvergeValue(int count,out int index)
        {
            var avgValue = 0f;
            index = Math.Max(0, values.Count - count);
            for (int i = index; i < values.Count; i++)
            {
                avgValue += values[i];
            }
            // Divides by count rather than by the number of values summed, so a window shorter
            // than count gives a smaller mean.
            return avgValue / count;
        }
    }
}
