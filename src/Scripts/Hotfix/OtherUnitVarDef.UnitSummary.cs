using System;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    public partial struct OtherUnitVarDef
    {
        /// <summary>The kind of a variable def that stands for a whole unit.</summary>
        public const string UNIT = "unit";

        private static readonly Dictionary<int, CourseSummary> _courseSummaries = new Dictionary<int, CourseSummary>();
        private static readonly List<OtherUnitVarDef> _otherUnitSummaries = new List<OtherUnitVarDef>();

        /// <summary>The kind of variable def (e.g. <see cref="UNIT"/>).</summary>
        public string kind;

        /// <summary>The unit's course summary.</summary>
        public CourseSummary summary;

        /// <summary>The unit's learning record (null when the server gave none).</summary>
        public UnitLearningInformation learningInfo;

        /// <summary>A def of kind <paramref name="kind"/> for <paramref name="unitId"/>, named "kind_unitId".</summary>
        public OtherUnitVarDef(string kind, int unitId, CourseSummary summary, UnitLearningInformation learningInfo)
        {
            this.unitId = unitId;
            this.varName = kind + "_" + unitId;
            this.live = false;
            this.kind = kind;
            this.summary = summary;
            this.learningInfo = learningInfo;
        }

        /// <summary>Keeps <paramref name="summary"/> as <paramref name="unitId"/>'s course summary.</summary>
        public static void CreateOrUpdateCourseSummary(int unitId, CourseSummary summary)
        {
            _courseSummaries[unitId] = summary;
        }

        /// <summary>Keeps <paramref name="units"/> as the units gathered at this course start.</summary>
        public static void CreateOrUpdateOtherUnitSummaries(List<OtherUnitVarDef> units)
        {
            _otherUnitSummaries.Clear();
            if (units != null)
            {
                _otherUnitSummaries.AddRange(units);
            }
        }
    }
}
