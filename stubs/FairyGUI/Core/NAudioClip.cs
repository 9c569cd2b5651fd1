// Stand-in for FairyGUI's NAudioClip (the UI library is not here): a sound of a package.
using UnityEngine;

namespace FairyGUI
{
    /// <summary>A sound from a package.</summary>
    public class NAudioClip
    {
        public AudioClip nativeClip;

        public NAudioClip(AudioClip audioClip)
        {
            nativeClip = audioClip;
        }
    }
}
