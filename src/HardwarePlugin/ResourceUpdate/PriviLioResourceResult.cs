namespace HardwarePlugin.ResourceUpdate
{
    /// <summary>
    /// PriviLio 资源更新结果
    /// </summary>
    public enum PriviLioResourceResult
    {
        /// <summary>
        /// 无需更新（资源已最新）
        /// </summary>
        UpToDate,

        /// <summary>
        /// 成功下载并更新资源
        /// </summary>
        Updated,

        /// <summary>
        /// 更新失败
        /// </summary>
        Failed,

        /// <summary>
        /// 被取消
        /// </summary>
        Canceled
    }
}
