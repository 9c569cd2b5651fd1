using System;
using UnityEngine;

namespace Scripts.Brush
{
    /// <summary>The drawing board's current tool and pen settings, and who the local user is.</summary>
    public class OperateManager
    {
        private static OperateManager s_instance;

        /// <summary>The single instance.</summary>
        public static OperateManager Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new OperateManager();
                }
                return s_instance;
            }
        }

        /// <summary>Raised after an operation has changed the board (e.g. an undo), so menus can refresh.</summary>
        public event Action OnExecuteOperateAction;

        /// <summary>The local user's id; items of other users are not undone locally.</summary>
        public string SelfUserId = string.Empty;

        public OperateType OperateType = OperateType.Point;
        public BrushType BrushType = BrushType.Pencil;
        public ShapeType ShapeType = ShapeType.Curve;
        public Color BrushColor = Color.black;
        public int BrushSize = 4;
        public int EraseSize = 16;

        /// <summary>Tells the listeners that an operation has changed the board.</summary>
        public void NotifyOperateExecuted()
        {
            OnExecuteOperateAction?.Invoke();
        }
    }
}
