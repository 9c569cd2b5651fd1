// Stand-in for the block IDE's ScratchIDE.Proxy.IHardwareOnlineInfo (the block IDE is not here): a network-connected board as the server reports it.
namespace ScratchIDE.Proxy
{
    /// <summary>A network-connected board as the server reports it.</summary>
    public interface IHardwareOnlineInfo
    {
        /// <summary>The board's MAC address.</summary>
        string MacAddress { get; }

        /// <summary>The board's name.</summary>
        string DeviceName { get; }

        /// <summary>Whether the board is online.</summary>
        bool IsOnline { get; }

        /// <summary>Battery level: 1 full, 2 middle, 3 low.</summary>
        int ElectricityLevel { get; }

        /// <summary>The board's device type; null when the board did not say.</summary>
        string HardwareDevice => null;

        /// <summary>The character (role) the board is tied to; null when none is.</summary>
        string AssciatedCharater => null;
    }
}
