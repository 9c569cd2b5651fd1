using System;
using System.IO;
using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>Where course unit data fetched for a live course is kept on this device.</summary>
    public static class CourseVersionExtends
    {
        /// <summary>The name of the local course store that the live course fills.</summary>
        public const string ProxyLocalCourseName = "LiveCourseProxy";

        /// <summary>The folder of the local course store; each unit is under "unitId-version".</summary>
        public static string ProxyLocalCoursePath
        {
            get { return Path.Combine(UnityEngine.Application.persistentDataPath, ProxyLocalCourseName).Replace('\\', '/'); }
        }
    }
}
