// Stand-in for the Native Gallery plugin's NativeGallery (the phone gallery is not here): this
// machine has no gallery app and no permission system, so permissions count as granted, saving
// writes the image into a "Gallery/<album>" folder under Application.persistentDataPath, picking
// from the gallery answers with the picture HOTFIX_GALLERY_PICTURE names (as cancelled without
// it), and images load from files.
using System;
using System.IO;
using UnityEngine;

/// <summary>Access to the device's photo gallery.</summary>
public static class NativeGallery
{
    /// <summary>The state of a permission.</summary>
    public enum Permission
    {
        Denied = 0,
        Granted = 1,
        ShouldAsk = 2
    }

    /// <summary>Reading or writing the gallery.</summary>
    public enum PermissionType
    {
        Read = 0,
        Write = 1
    }

    /// <summary>Kinds of media.</summary>
    [Flags]
    public enum MediaType
    {
        Image = 1,
        Video = 2,
        Audio = 4
    }

    public delegate void MediaSaveCallback(bool success, string path);

    public delegate void MediaPickCallback(string path);

    public delegate void PermissionCallback(Permission permission);

    /// <summary>No permission system here: granted.</summary>
    public static Permission CheckPermission(PermissionType permissionType, MediaType mediaTypes)
    {
        return Permission.Granted;
    }

    /// <summary>No permission system here: the callback gets Granted at once.</summary>
    public static void RequestPermissionAsync(PermissionCallback callback, PermissionType permissionType, MediaType mediaTypes)
    {
        if (callback != null)
        {
            callback(Permission.Granted);
        }
    }

    /// <summary>There is no settings app to open.</summary>
    public static void OpenSettings()
    {
    }

    /// <summary>Saves an image into the album folder; the callback gets the saved file's path.</summary>
    public static Permission SaveImageToGallery(byte[] mediaBytes, string album, string filename, MediaSaveCallback callback = null)
    {
        bool ok = false;
        string path = null;
        try
        {
            string dir = Path.Combine(Application.persistentDataPath, "Gallery", album ?? "");
            Directory.CreateDirectory(dir);
            path = Path.Combine(dir, Path.GetFileName(filename ?? "image.png"));
            File.WriteAllBytes(path, mediaBytes ?? new byte[0]);
            ok = true;
        }
        catch (Exception e)
        {
            Debug.LogWarning("[NativeGallery] save failed: " + e.Message);
            path = null;
        }
        if (callback != null)
        {
            callback(ok, path);
        }
        return Permission.Granted;
    }

    /// <summary>Picks a picture: the callback gets HOTFIX_GALLERY_PICTURE's file, or null (cancelled).</summary>
    public static Permission GetImageFromGallery(MediaPickCallback callback, string title = "", string mime = "image/*")
    {
        string picture = Environment.GetEnvironmentVariable("HOTFIX_GALLERY_PICTURE");
        if (callback != null)
        {
            callback(!string.IsNullOrEmpty(picture) && File.Exists(picture) ? picture : null);
        }
        return Permission.Granted;
    }

    /// <summary>Loads an image file as a texture, scaled down to fit <paramref name="maxSize"/> (null on failure).</summary>
    public static Texture2D LoadImageAtPath(string imagePath, int maxSize = -1, bool markTextureNonReadable = true)
    {
        if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath))
        {
            return null;
        }
        Texture2D tex = new Texture2D(2, 2);
        if (!tex.LoadImage(File.ReadAllBytes(imagePath)))
        {
            return null;
        }
        if (maxSize <= 0 || (tex.width <= maxSize && tex.height <= maxSize))
        {
            return tex;
        }
        float scale = Math.Min((float)maxSize / tex.width, (float)maxSize / tex.height);
        int w = Math.Max(1, (int)(tex.width * scale));
        int h = Math.Max(1, (int)(tex.height * scale));
        Color32[] src = tex.GetPixels32();
        Color32[] dst = new Color32[w * h];
        for (int y = 0; y < h; y++)
        {
            int sy = Math.Min(tex.height - 1, (int)(y / scale));
            for (int x = 0; x < w; x++)
            {
                int sx = Math.Min(tex.width - 1, (int)(x / scale));
                dst[y * w + x] = src[sy * tex.width + sx];
            }
        }
        Texture2D small = new Texture2D(w, h);
        small.SetPixels32(dst);
        small.Apply();
        return small;
    }
}
