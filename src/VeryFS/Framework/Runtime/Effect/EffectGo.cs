using UnityEngine;

namespace VeryFS.Framework.Runtime
{
    /// <summary>The component on a pooled effect's game object (what <see cref="EffectPool"/> keeps).</summary>
    public class EffectGo : MonoBehaviour
    {
    }
}
