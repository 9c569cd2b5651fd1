using System.Collections.Generic;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// The pool of effect objects that are not showing, kept per effect name for reuse (the one
    /// instance is VeryFS.Utilities.Singleton&lt;EffectPool&gt;.Instance).
    /// </summary>
    public class EffectPool
    {
    }
}
