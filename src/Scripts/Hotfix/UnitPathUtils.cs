using System.IO;
using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Where a course unit's resources sit on this device.
    /// </summary>
    public static class UnitPathUtils
    {
        /// <summary>The folder holding every downloaded unit.</summary>
        public static string UnitsRoot => Path.Combine(UnityEngine.Application.persistentDataPath, "MortonUnits");

        /// <summary>The root folder of one unit: &lt;units&gt;/&lt;subjectId&gt;/&lt;unitId&gt;.</summary>
        public static string GetRootPath(int subjectId, int unitId)
        {
            return Path.Combine(UnitsRoot, subjectId.ToString(), unitId.ToString());
        }
    }
}
