using System;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The version of a course unit's data. The server gives it as a number; -1 means no version
    /// was received.
    /// </summary>
    public class CourseVersion
    {
        /// <summary>The version number (-1: none).</summary>
        public readonly int number;

        public CourseVersion(int number)
        {
            this.number = number;
        }

        /// <summary>The version as it goes into file names and requests, e.g. "3" (0 for none).</summary>
        public string CompatibleString
        {
            get { return Math.Max(number, 0).ToString(); }
        }

        public override string ToString()
        {
            return CompatibleString;
        }
    }
}
