using System;

namespace Scripts.Hotfix
{
    /// <summary>A unit other than the current one that the launch names, with its template.</summary>
    public class OtherUnitIdAndTemplateId
    {
        public int unitId;
        public int templateId;
    }
}
