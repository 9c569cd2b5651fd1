using System;
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Moves a marker of a list's container from one list item to another with the container's
    /// transition (see <see cref="AnimationFromTo"/>): the marker goes from the point of the
    /// first item's marker child to that of the second; a callback follows when it has arrived.
    /// </summary>
    public class ListWithAnimationFromTo
    {
        private readonly GComponent _container;
        private readonly GList _list;
        private readonly string _transitionName;
        private readonly string _markerName;
        private readonly List<string> _hideOnComplete = new List<string>();

        /// <param name="container">The component holding the list, the marker and the transition.</param>
        /// <param name="list">The list whose items the marker moves between.</param>
        /// <param name="transitionName">The container's transition that moves the marker.</param>
        /// <param name="markerName">The child of each item where the marker sits.</param>
        public ListWithAnimationFromTo(GComponent container, GList list, string transitionName, string markerName)
        {
            _container = container;
            _list = list;
            _transitionName = transitionName;
            _markerName = markerName;
        }

        /// <summary>Names the container's children hidden when a move is done.</summary>
        public void SetHideOnComplete(params string[] childNames)
        {
            _hideOnComplete.Clear();
            if (childNames != null)
            {
                _hideOnComplete.AddRange(childNames);
            }
        }

        /// <summary>
        /// Moves the marker from item <paramref name="from"/> to item <paramref name="to"/>, then
        /// calls <paramref name="onComplete"/>. With no previous item (e.g. -1) it is placed on
        /// <paramref name="to"/>; with no such item shown it calls back at once.
        /// </summary>
        public void FromTo(int from, int to, Action onComplete)
        {
            GObject toItem = ItemAt(to);
            if (_container == null || toItem == null)
            {
                Complete(onComplete);
                return;
            }
            GObject fromItem = ItemAt(from);
            GObject marker = toItem.asCom?.GetChild(_markerName);
            Vector2 point = marker != null ? new Vector2(marker.x, marker.y) : Vector2.zero;
            var animation = new AnimationFromTo(_container, point, _transitionName);
            animation.Play(fromItem, toItem, () => Complete(onComplete));
        }

        private GObject ItemAt(int index)
        {
            if (_list == null || index < 0 || index >= _list.numItems)
            {
                return null;
            }
            int childIndex = _list.ItemIndexToChildIndex(index);
            if (childIndex < 0 || childIndex >= _list.numChildren)
            {
                return null;
            }
            return _list.GetChildAt(childIndex);
        }

        private void Complete(Action onComplete)
        {
            foreach (string name in _hideOnComplete)
            {
                GObject child = _container?.GetChild(name);
                if (child != null)
                {
                    child.visible = false;
                }
            }
            onComplete?.Invoke();
        }
    }
}
