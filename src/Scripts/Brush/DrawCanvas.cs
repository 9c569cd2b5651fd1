using System;
using System.Collections.Generic;
using UnityEngine;

namespace Scripts.Brush
{
    /// <summary>
    /// The drawing board's canvas: the items drawn on it (own and other users', known by user and
    /// creation time), the item being drawn, and the pointer events that the board raises while
    /// the local user draws. Nothing is rendered here; the items are kept as data.
    /// </summary>
    public class DrawCanvas
    {
        private static DrawCanvas s_instance;

        private readonly List<OperateBase> _operates = new List<OperateBase>();

        /// <summary>The canvas of the drawing board.</summary>
        public static DrawCanvas Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new DrawCanvas();
                }
                return s_instance;
            }
        }

        /// <summary>Raised when the pointer goes down on the board.</summary>
        public Action MouseDownAction;

        /// <summary>Raised when the local user starts an item (<see cref="CurOperate"/> is set).</summary>
        public Action StartOperateAction;

        /// <summary>Raised while the local user draws the item.</summary>
        public Action DrawOperateAction;

        /// <summary>Raised when the local user ends the item.</summary>
        public Action StopOperateAction;

        /// <summary>Whether the cursor must stay as it is (e.g. while a popup is open).</summary>
        public bool BanChangeCursor;

        /// <summary>The cursor shown over the board: -2 the system cursor, otherwise the tool's.</summary>
        public int CursorId { get; private set; } = -2;

        /// <summary>The item being drawn (or last drawn) by the local user.</summary>
        public OperateBase CurOperate { get; private set; }

        /// <summary>The selected item, if any.</summary>
        public OperateBase SelectedOperate { get; private set; }

        /// <summary>Shows cursor <paramref name="cursorId"/> (-2: the system cursor) unless cursor changes are banned.</summary>
        public void SetCursor(int cursorId)
        {
            if (!BanChangeCursor)
            {
                CursorId = cursorId;
            }
        }

        /// <summary>Removes every item.</summary>
        public void ClearAll()
        {
            _operates.Clear();
            CurOperate = null;
            SelectedOperate = null;
        }

        /// <summary>Removes one item (e.g. a brush stroke whose time is up).</summary>
        public void Clear(BrushData brushData)
        {
            if (brushData == null)
            {
                return;
            }
            _operates.Remove(brushData);
            if (SelectedOperate == brushData)
            {
                SelectedOperate = null;
            }
        }

        /// <summary>Takes back the local user's last item.</summary>
        public void Undo()
        {
            string self = OperateManager.Instance.SelfUserId;
            for (int i = _operates.Count - 1; i >= 0; i--)
            {
                if (_operates[i].UserId == self)
                {
                    if (SelectedOperate == _operates[i])
                    {
                        SelectedOperate = null;
                    }
                    _operates.RemoveAt(i);
                    OperateManager.Instance.NotifyOperateExecuted();
                    return;
                }
            }
        }

        /// <summary>Drops the selection; <paramref name="clearSelected"/> also forgets the selected item.</summary>
        public void CancelSelect(bool clearSelected)
        {
            if (clearSelected)
            {
                SelectedOperate = null;
            }
        }

        /// <summary>Another user pressed: starts their item (or clears the board for <see cref="OperateType.Clear"/>).</summary>
        public void UpdateMouseDown(Vector2 pos, OperateType operateType, BrushType brushType, ShapeType shapeType,
            Color brushColor, int brushSize, long createTime, string userId, List<Vector2> tracks)
        {
            if (operateType == OperateType.Clear)
            {
                ClearAll();
                return;
            }
            if (!OperateBase.NeedCreateOperate(operateType))
            {
                return;
            }
            var data = new BrushData(operateType)
            {
                UserId = userId,
                CreateTime = createTime,
                BrushType = brushType,
                ShapeType = shapeType,
                BrushColor = brushColor,
                BrushSize = brushSize,
            };
            data.AddTrack(tracks != null && tracks.Count > 0 ? (IList<Vector2>)tracks : new[] { pos });
            _operates.Add(data);
        }

        /// <summary>Another user moved: extends their item.</summary>
        public void UpdateMouseMove(Vector2 pos, OperateType operateType, long createTime, string userId, List<Vector2> tracks)
        {
            BrushData data = Find(userId, createTime);
            if (data != null)
            {
                data.AddTrack(tracks != null && tracks.Count > 0 ? (IList<Vector2>)tracks : new[] { pos });
            }
        }

        /// <summary>Another user released: their item gets its whole track.</summary>
        public void UpdateMouseUp(Vector2 pos, OperateType operateType, long createTime, string userId, List<Vector2> tracks)
        {
            BrushData data = Find(userId, createTime);
            if (data == null)
            {
                return;
            }
            if (tracks != null && tracks.Count > 0)
            {
                // The release message carries the full track, which replaces the pieces sent before.
                data.TrackData.Clear();
                data.AddTrack(tracks);
            }
        }

        private BrushData Find(string userId, long createTime)
        {
            for (int i = _operates.Count - 1; i >= 0; i--)
            {
                if (_operates[i].UserId == userId && _operates[i].CreateTime == createTime)
                {
                    return _operates[i] as BrushData;
                }
            }
            return null;
        }
    }
}
