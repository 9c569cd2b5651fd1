using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// A choice interaction of an ETS question: the options the learner selected.
    /// </summary>
    public class Interaction_SelectSelectable_ETS : Interaction
    {
        /// <summary>The indices of the selected options.</summary>
        public List<int> selected = new List<int>();
    }
}
