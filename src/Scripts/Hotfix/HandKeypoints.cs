namespace Scripts.Hotfix
{
    /// <summary>
    /// 一只手的完整检测结果。
    /// 每只手 21 个关键点, X[i]/Y[i] 为服务端返回的坐标。
    /// </summary>
    public class HandKeypoints
    {
        /// <summary>单手关键点数。</summary>
        public const int COUNT = 21;

        public string Handedness;          // "Left" / "Right"
        public float HandednessScore;      // handedness 置信度
        public HandGesture Gesture;        // 手势分类
        public string GestureZh;           // 中文手势名
        public float GestureScore;         // 分类置信度
        public string GestureSource;       // 分类来源
        /// <summary>
        /// Fixed at 21 entries and readonly, so the parser fills them in place; the length matches
        /// COUNT and the driver's check.
        /// </summary>
        public readonly float[] X = new float[21];
        public readonly float[] Y = new float[21];
    }
}
