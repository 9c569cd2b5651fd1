using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>The C++ IDE's debug session book: the chapter it runs for and the courses it debugs.</summary>
    public class CppNewCodeDebugger
    {
        public string chapterName;
        public readonly List<CppCodeCommonCourseInfo> courses = new List<CppCodeCommonCourseInfo>();
        public string version;

        /// <summary>Names the chapter the debug session belongs to.</summary>
        public void UnityDebug(string chapter)
        {
            chapterName = chapter;
        }

        /// <summary>Adds a course to debug once; returns whether it was added.</summary>
        public bool TryAddPythonDebug(CppCodeCommonCourseInfo course, string ideVersion)
        {
            version = ideVersion;
            if (course == null || courses.Contains(course))
            {
                return false;
            }
            courses.Add(course);
            return true;
        }
    }
}
