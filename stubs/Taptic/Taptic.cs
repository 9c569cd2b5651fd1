// Stand-in for the Taptic haptics plugin (there is no vibration motor here): each call asks
// for one kind of haptic pulse, which this device cannot play.

/// <summary>Plays the device's haptic patterns.</summary>
public static class Taptic
{
    public static void Selection()
    {
        // No motor to drive.
    }

    public static void Success()
    {
        // No motor to drive.
    }

    public static void Warning()
    {
        // No motor to drive.
    }

    public static void Failure()
    {
        // No motor to drive.
    }

    public static void Light()
    {
        // No motor to drive.
    }

    public static void Medium()
    {
        // No motor to drive.
    }

    public static void Heavy()
    {
        // No motor to drive.
    }

    public static void Default()
    {
        // No motor to drive.
    }
}
