namespace Scripts.Application
{
    /// <summary>
    /// Handler of an extension hub: a board that only relays other boards over its own link.
    /// Each hub class gives its description in its own BoardInfo.
    /// </summary>
    public class HardwareHub
    {
        public IHardwareConnect Connect { get; protected set; }

        public HardwareHub(IHardwareConnect connect)
        {
            Connect = connect;
        }

        public void Close()
        {
            Connect?.Close();
        }
    }
}
