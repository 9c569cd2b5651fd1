// Stand-in for the "Fast Mobile Bloom" camera image effect (an engine add-on that is not here):
// a behaviour on a camera that the app turns off on low-end devices; nothing is drawn.
using UnityEngine;

/// <summary>A bloom image effect on a camera; switched with <see cref="Behaviour.enabled"/>.</summary>
public class FastMobileBloom : MonoBehaviour
{
}
