// Stand-in for the Native Camera plugin's NativeCamera (the phone's camera app is not here): the
// camera is the engine stand-in's (WebCamTexture), whose picture HOTFIX_CAMERA_PICTURE names, so
// taking a picture answers with that file (as cancelled without it); permissions count as granted
// (no permission system) and images load from files like NativeGallery's.
using System;
using System.IO;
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

    /// <summary>Whether the device has a camera (the engine's camera devices).</summary>
    public static bool DeviceHasCamera()
    {
        return WebCamTexture.devices.Length > 0;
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

    /// <summary>Takes a picture: the callback gets HOTFIX_CAMERA_PICTURE's file, or null (cancelled).</summary>
    public static Permission TakePicture(CameraCallback callback, int maxSize = -1)
    {
        string picture = Environment.GetEnvironmentVariable("HOTFIX_CAMERA_PICTURE");
        if (callback != null)
        {
            callback(!string.IsNullOrEmpty(picture) && File.Exists(picture) ? picture : null);
        }
        return Permission.Granted;
    }

    /// <summary>Loads an image file as a texture (see NativeGallery.LoadImageAtPath).</summary>
    public static Texture2D LoadImageAtPath(string imagePath, int maxSize = -1, bool markTextureNonReadable = true)
    {
        return NativeGallery.LoadImageAtPath(imagePath, maxSize, markTextureNonReadable);
    }
}
