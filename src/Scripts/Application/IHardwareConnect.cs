namespace Scripts.Application
{
    /// <summary>A link to a board (serial port, Bluetooth or the desktop helper).</summary>
    public interface IHardwareConnect
    {
        /// <summary>True while the link is open.</summary>
        bool Opened { get; }

        /// <summary>
        /// Set while the link is closed on purpose for a short while (the board restarts after a
        /// download), so the board still counts as connected.
        /// </summary>
        bool FakeDisconnect { get; set; }

        /// <summary>Version of the real-time protocol the board speaks.</summary>
        int ProtocolVersion { get; set; }

        void Close();
    }
}
