// Stand-in for the Native Camera plugin's NativeCamera (the phone camera is not here): this machine
// has no camera, so taking a picture answers as cancelled; permissions count as granted (no
// permission system) and images load from files like NativeGallery's.
using UnityEngine;

/// <summary>The device's camera app.</summary>
public static class NativeCamera
{
    /// <summary>The state of the camera permission.</summary>
    public enum Permission
    {
        Denied = 0,
        Granted = 1,
        ShouldAsk = 2
    }

    public delegate void CameraCallback(string path);

    /// <summary>No camera here.</summary>
    public static bool DeviceHasCamera()
    {
        return false;
    }

    /// <summary>No permission system here: granted.</summary>
    public static Permission CheckPermission()
    {
        return Permission.Granted;
    }

    /// <summary>There is no settings app to open.</summary>
    public static void OpenSettings()
    {
    }

    /// <summary>No camera: the callback gets null (cancelled).</summary>
    public static Permission TakePicture(CameraCallback callback, int maxSize = -1)
    {
        if (callback != null)
        {
            callback(null);
        }
        return Permission.Granted;
    }

    /// <summary>Loads an image file as a texture (see NativeGallery.LoadImageAtPath).</summary>
    public static Texture2D LoadImageAtPath(string imagePath, int maxSize = -1, bool markTextureNonReadable = true)
    {
        return NativeGallery.LoadImageAtPath(imagePath, maxSize, markTextureNonReadable);
    }
}
