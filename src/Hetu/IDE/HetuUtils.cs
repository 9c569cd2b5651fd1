// Stand-in for the block IDE's Hetu.IDE.HetuUtils (the block IDE is not here). It lives in src/, not
// stubs/, because it uses the app's UIModule, MsgBoxType and FSTask. Settings keep what is set; the
// message box and window calls hand on to the app's UI module.
using System;
using System.IO;
using FairyGUI;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Hetu.IDE
{
    /// <summary>IDE-wide settings and the UI calls the IDE makes.</summary>
    public static class HetuUtils
    {
        /// <summary>Whether the IDE loads its low-resolution resources (low-memory devices).</summary>
        public static bool UseLowResource;

        /// <summary>Whether downloaded resource files are checked against their hashes.</summary>
        public static bool CheckIntegrity = true;

        /// <summary>The folder downloaded UI package files are kept in.</summary>
        public static string PersistentPath = UnityEngine.Application.persistentDataPath;

        /// <summary>
        /// Loads a UI package's file from <see cref="PersistentPath"/>: the bytes of
        /// name+extension, or null when the file is not there.
        /// </summary>
        public static object loadFromPersistentPath(string name, string extension, Type type, out DestroyMethod destroyMethod)
        {
            destroyMethod = DestroyMethod.None;
            var path = Path.Combine(PersistentPath ?? string.Empty, name + extension);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        /// <summary>
        /// Shows a message box with two buttons; the result is the button index (1 for
        /// <paramref name="ok"/>, 0 for <paramref name="cancel"/>).
        /// </summary>
        public static FSTask<int> MsgBox(string title, string content, string ok, string cancel, MsgBoxType type)
        {
            return UIModule.MsgBox(title, content, type, ok, cancel);
        }

        /// <summary>Closes the window named <paramref name="viewName"/> when it is shown.</summary>
        public static FSTask CloseWindow(string viewName)
        {
            var view = VeryFacade.Instance.RetrieveView(viewName);
            if (view != null)
            {
                VeryFacade.Instance.RemoveView(view);
            }
            return FSTask.CompletedTask;
        }
    }
}
