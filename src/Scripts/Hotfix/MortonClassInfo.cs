using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>A class of the 3D course: the units it teaches.</summary>
    public class MortonClassInfo
    {
        public List<UnitItemMoton> unitInfos;
    }
}
