using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>The requests of a batch, in the order their answers come back.</summary>
    public class BatchActionRequestDef
    {
        public readonly List<BatchAction> Actions = new List<BatchAction>();

        public void Add(BatchAction action)
        {
            if (action != null)
            {
                Actions.Add(action);
            }
        }
    }
}
