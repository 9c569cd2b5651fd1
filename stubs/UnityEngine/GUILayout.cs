// Stand-in for Unity's UnityEngine.GUILayout (the engine is not here): immediate-mode layout calls;
// nothing is drawn.
namespace UnityEngine
{
    /// <summary>Immediate-mode GUI with automatic layout (nothing is drawn).</summary>
    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options)
        {
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
        }

        public static void BeginVertical(params GUILayoutOption[] options)
        {
        }

        public static void EndVertical()
        {
        }
    }
}
