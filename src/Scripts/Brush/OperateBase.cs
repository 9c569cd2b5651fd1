namespace Scripts.Brush
{
    /// <summary>One item drawn on the board by one user, known by its user and creation time.</summary>
    public abstract class OperateBase
    {
        /// <summary>What the item is.</summary>
        public abstract OperateType OperateType { get; }

        /// <summary>The user who drew it.</summary>
        public string UserId;

        /// <summary>When it was started, in milliseconds; with the user id it names the item across clients.</summary>
        public long CreateTime;

        /// <summary>Whether an operation of <paramref name="operateType"/> makes a new item on the board.</summary>
        public static bool NeedCreateOperate(OperateType operateType)
        {
            return operateType == OperateType.Brush || operateType == OperateType.Shape || operateType == OperateType.Eraser;
        }
    }
}
