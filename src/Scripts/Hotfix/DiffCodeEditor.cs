using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The hidden side-by-side code editor of the IDE screen ("compareCodeEditor"), where the
    /// student's code is compared with its server form. Holds the two texts it was given.
    /// </summary>
    public class DiffCodeEditor : GComponent
    {
        /// <summary>The left (student's) text.</summary>
        public string original = string.Empty;
        /// <summary>The right (compared) text.</summary>
        public string modified = string.Empty;

        /// <summary>True when both texts are the same.</summary>
        public bool IsSame => original == modified;
    }
}
