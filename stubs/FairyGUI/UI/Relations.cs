// Stand-in for FairyGUI's Relations (the UI library is not here): an object's rules to follow
// other objects; when a target is resized the owner moves or resizes by the rules.
using System.Collections.Generic;

namespace FairyGUI
{
    /// <summary>The relation rules of one object to its targets.</summary>
    public class Relations
    {
        private class Item
        {
            public GObject target;
            public RelationType type;
            public bool usePercent;
        }

        private readonly GObject _owner;
        private readonly List<Item> _items = new List<Item>();

        public Relations(GObject owner)
        {
            _owner = owner;
        }

        public void Add(GObject target, RelationType relationType)
        {
            Add(target, relationType, false);
        }

        public void Add(GObject target, RelationType relationType, bool usePercent)
        {
            if (target == null)
            {
                return;
            }

            foreach (Item it in _items)
            {
                if (it.target == target && it.type == relationType)
                {
                    return;
                }
            }

            Item item = new Item();
            item.target = target;
            item.type = relationType;
            // usePercent is stored only so that CopyFrom can pass it on, and OnTargetSizeChanged
            // never reads it. In FairyGUI a percent relation moves or sizes the owner in
            // proportion to the target's change.
            item.usePercent = usePercent;
            _items.Add(item);
            target.AddRelationDependent(_owner);
        }

        public void Remove(GObject target, RelationType relationType)
        {
            _items.RemoveAll(it => it.target == target && it.type == relationType);
            if (!Contains(target))
            {
                target.RemoveRelationDependent(_owner);
            }
        }

        public bool Contains(GObject target)
        {
            foreach (Item it in _items)
            {
                if (it.target == target)
                {
                    return true;
                }
            }

            return false;
        }

        public void ClearAll()
        {
            foreach (Item it in _items)
            {
                it.target.RemoveRelationDependent(_owner);
            }

            _items.Clear();
        }

        public void CopyFrom(Relations source)
        {
            foreach (Item it in source._items)
            {
                Add(it.target, it.type, it.usePercent);
            }
        }

        public void Dispose()
        {
            ClearAll();
        }

        /// <summary>Moves or resizes the owner after the target's size changed by dw, dh.</summary>
        internal void OnTargetSizeChanged(GObject target, float dw, float dh)
        {
            // This stub follows only a target's size change. FairyGUI's Relations also moves the
            // owner when a target moves.
            float x = _owner.x;
            float y = _owner.y;
            float w = _owner.width;
            float h = _owner.height;
            bool targetIsParent = target == _owner.parent;
            float tx = targetIsParent ? 0 : target.x;
            float ty = targetIsParent ? 0 : target.y;
            foreach (Item it in _items.ToArray())
            {
                if (it.target != target)
                {
                    continue;
                }

                switch (it.type)
                {
                    case RelationType.Width: w += dw; break;
                    case RelationType.Height: h += dh; break;
                    case RelationType.Size: w += dw; h += dh; break;
                    case RelationType.Left_Center:
                    case RelationType.Center_Center:
                    case RelationType.Right_Center: x += dw / 2; break;
                    case RelationType.Left_Right:
                    case RelationType.Right_Right: x += dw; break;
                    case RelationType.Top_Middle:
                    case RelationType.Middle_Middle:
                    case RelationType.Bottom_Middle: y += dh / 2; break;
                    case RelationType.Top_Bottom:
                    case RelationType.Bottom_Bottom: y += dh; break;
                    case RelationType.RightExt_Right: w += dw; break;
                    case RelationType.LeftExt_Right: x += dw; w -= dw; break;
                    case RelationType.BottomExt_Bottom: h += dh; break;
                    case RelationType.TopExt_Bottom: y += dh; h -= dh; break;
                }
            }

            _owner.SetXY(x, y);
            _owner.SetSize(w, h);
        }
    }
}
