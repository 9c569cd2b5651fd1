using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 摄像头预览/输出变换参数
    /// </summary>
    public struct CameraOrientation
    {
        /// <summary>
        /// UV 坐标系下的旋转角（仅 0 / 90 / 180 / 270）
        /// </summary>
        public int Rotation;

        /// <summary>
        /// X 轴缩放（水平镜像时为 -1）
        /// </summary>
        public float ScaleX;

        /// <summary>
        /// Y 轴缩放（垂直镜像时为 -1）
        /// </summary>
        public float ScaleY;
    }
}
