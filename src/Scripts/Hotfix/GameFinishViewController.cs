using System;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The finish panel an IDE screen shows after a question was submitted: it keeps the project
    /// bytes of the submit (so "previous" can bring them back) and knows which IDE screen it
    /// belongs to.
    /// </summary>
    public partial class GameFinishViewController
    {
        /// <summary>Project bytes of the last submit, null when none were kept.</summary>
        public byte[] prevProjectDataBytes;

        /// <summary>The screen the panel was last shown for.</summary>
        public MediatorViewController Owner { get; private set; }

        public bool IsShown { get; private set; }

        public bool IsPrevBtnShown { get; private set; }

        /// <summary>Whether the lower part (and, unless told otherwise, the search bar) is hidden.</summary>
        public bool IsLowerHidden { get; private set; }

        public bool IsSearchHidden { get; private set; }

        public void ShowGameFinishView(MediatorViewController owner)
        {
            Owner = owner ?? throw new ArgumentNullException(nameof(owner));
            IsShown = true;
        }

        /// <summary>The "previous" button is offered only when there are bytes to go back to.</summary>
        public void ShowPrevBtn(MediatorViewController owner)
        {
            Owner = owner ?? throw new ArgumentNullException(nameof(owner));
            IsPrevBtnShown = prevProjectDataBytes != null && prevProjectDataBytes.Length > 0;
        }

        public void HideLower(bool hideSearch = true)
        {
            IsLowerHidden = true;
            IsSearchHidden = hideSearch;
        }
    }
}
