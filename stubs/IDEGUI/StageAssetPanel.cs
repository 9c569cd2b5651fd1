// Stand-in for the block IDE's stage asset panel (the block IDE is not here): the materials given
// to the learner that the stage has not taken in yet.
using System;
using System.Collections.Generic;

namespace IDEGUI
{
    /// <summary>The stage's asset panel: materials given to the learner and not yet taken in.</summary>
    public class StageAssetPanel
    {
        /// <summary>How many given materials wait to be taken in.</summary>
        public int PendingMaterialCount { get; set; }

        /// <summary>Raised when the material guide opens (there are materials waiting).</summary>
        public event Action MaterialGuideEntered;

        /// <summary>The roles added to the stage for free creation, by md5, in the order added.</summary>
        public List<string> FreeCreationRoleMD5s { get; } = new List<string>();

        /// <summary>Adds the role <paramref name="md5"/> to the stage for free creation (once; empty: nothing).</summary>
        public void AddFreeCreationRole(string md5)
        {
            if (!string.IsNullOrEmpty(md5) && !FreeCreationRoleMD5s.Contains(md5))
            {
                FreeCreationRoleMD5s.Add(md5);
            }
        }

        /// <summary>Opens the material guide when materials wait; otherwise does nothing.</summary>
        public void TryEnterMaterialGuide()
        {
            if (PendingMaterialCount > 0)
            {
                MaterialGuideEntered?.Invoke();
            }
        }
    }
}
