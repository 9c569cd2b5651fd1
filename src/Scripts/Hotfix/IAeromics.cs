using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The learning-behaviour events the IDEs emit ("aero" events): a channel, a few tags and the
    /// event's properties.
    /// </summary>
    public interface IAeromics
    {
        void Emit(string channel, object[] tags, Dictionary<string, object> properties);
    }
}
