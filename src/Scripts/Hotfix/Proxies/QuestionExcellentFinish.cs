using System;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix.Proxies
{
    /// <summary>
    /// The "excellent case" finish of a question: a screen may set a finish that takes over the
    /// submit (e.g. showing an excellent work); the submit then stops there.
    /// </summary>
    public class QuestionExcellentFinish : VeryProxy
    {
        public const string NAME = "QuestionExcellentFinish";

        /// <summary>The pending finish; it answers whether it took over the submit. Null when none.</summary>
        public Func<bool> PendingFinish { get; set; }

        public QuestionExcellentFinish() : base(NAME)
        {
        }

        /// <summary>Runs the pending finish once; false when there is none or it did not take over.</summary>
        public bool DoExcellentFinish()
        {
            var finish = PendingFinish;
            PendingFinish = null;
            return finish != null && finish();
        }
    }
}
