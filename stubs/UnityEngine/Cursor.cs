// Stand-in for Unity's UnityEngine.Cursor (the engine is not here): the mouse cursor's image and state are kept.
namespace UnityEngine
{
    /// <summary>The mouse cursor.</summary>
    public static class Cursor
    {

        internal static Texture2D Image { get; private set; }

        internal static Vector2 HotSpot { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Image = texture;
            HotSpot = hotspot;
        }
    }

    /// <summary>How the cursor image is drawn.</summary>
    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1
    }
}
