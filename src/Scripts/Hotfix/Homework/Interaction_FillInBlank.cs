using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// A fill-in-the-blank interaction: the texts typed into its blanks.
    /// </summary>
    public class Interaction_FillInBlank : Interaction
    {
        /// <summary>The text of each blank, in order.</summary>
        public List<string> blanks = new List<string>();
    }
}
