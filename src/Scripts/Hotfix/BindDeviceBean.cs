namespace Scripts.Hotfix
{
    /// <summary>The body of the bind-device request.</summary>
    public class BindDeviceBean
    {
        /// <summary>The MAC address of the board to bind.</summary>
        public string MacAddress { get; set; }
    }
}
