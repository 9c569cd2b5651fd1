using System;
using System.Collections.Generic;

namespace VeryFS.BehaviorTree.Runtime
{
    /// <summary>
    /// A node with ordered children. Children may be added or removed while the node runs (a
    /// child may append the steps that follow it); composites read the list afresh each tick.
    /// </summary>
    public abstract class ParentNode : BTNode
    {
        protected readonly List<BTNode> children = new List<BTNode>();

        protected ParentNode(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                this.name = name;
            }
        }

        public int NumChild => children.Count;

        public override bool IsLeaf => children.Count == 0;

        public BTNode GetChild(int index)
        {
            return children[index];
        }

        public void AddChild(BTNode child)
        {
            if (child == null)
            {
                throw new ArgumentNullException(nameof(child));
            }

            children.Add(child);
            child.parent = this;
        }

        public void RemoveChild(BTNode child)
        {
            if (children.Remove(child) && child.parent == this)
            {
                child.parent = null;
            }
        }

        /// <summary>Resets this node and every child.</summary>
        public override void Reset()
        {
            base.Reset();
            for (int i = 0; i < children.Count; i++)
            {
                children[i].Reset();
            }
        }
    }
}
