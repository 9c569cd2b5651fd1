// Stand-in for the Bluetooth LE plugin's BluetoothLEHardwareInterface (the native plugin and the
// phone's settings pages are not here): opening a settings page is logged, and no Bluetooth
// keyboard is ever connected.
using System;

/// <summary>The app's bridge to the device's Bluetooth and settings pages.</summary>
public static class BluetoothLEHardwareInterface
{
    /// <summary>Opens the app's page in the system settings (for permissions).</summary>
    public static void OpenSetting()
    {
        Console.WriteLine("[BluetoothLE] open the app's settings page (no device settings here)");
    }

    /// <summary>Opens the system's Bluetooth settings.</summary>
    public static void OpenBluetoothSetting()
    {
        Console.WriteLine("[BluetoothLE] open the Bluetooth settings (no device settings here)");
    }

    /// <summary>Whether a Bluetooth keyboard is connected (never, here).</summary>
    public static bool IsBluetoothKeyboardConnect()
    {
        return false;
    }
}
