// Stand-in for FairyGUI's UIObjectFactory (the UI library is not here): makes UI objects by kind
// and keeps the classes that callers register for package items.
using System;
using System.Collections.Generic;

namespace FairyGUI
{
    /// <summary>Makes UI objects.</summary>
    public class UIObjectFactory
    {
        public delegate GComponent GComponentCreator();

        public delegate GLoader GLoaderCreator();

        private static readonly Dictionary<string, GComponentCreator> _packageItemExtensions = new Dictionary<string, GComponentCreator>();
        private static GLoaderCreator _loaderCreator;

        /// <summary>Makes objects of this item (url) with the creator.</summary>
        public static void SetPackageItemExtension(string url, GComponentCreator creator)
        {
            if (url == null)
            {
                throw new ArgumentException("Invalid url: " + url);
            }

            PackageItem pi = UIPackage.GetItemByURL(url);
            if (pi != null)
            {
                pi.extensionCreator = creator;
            }

            _packageItemExtensions[UIPackage.NormalizeURL(url)] = creator;
        }

        public static void SetLoaderExtension(GLoaderCreator creator)
        {
            _loaderCreator = creator;
        }

        public static void SetLoaderExtension(Type type)
        {
            SetLoaderExtension(() => (GLoader)Activator.CreateInstance(type));
        }

        public static void Clear()
        {
            _packageItemExtensions.Clear();
            _loaderCreator = null;
        }

        internal static GComponentCreator GetExtension(string url)
        {
            GComponentCreator c;
            return url != null && _packageItemExtensions.TryGetValue(url, out c) ? c : null;
        }

        public static GObject NewObject(PackageItem pi, Type userClass)
        {
            if (userClass != null)
            {
                return (GObject)Activator.CreateInstance(userClass);
            }

            GComponentCreator creator = pi.extensionCreator ?? GetExtension(pi.ToString());
            if (creator != null)
            {
                return creator();
            }

            // Unlike FairyGUI, which sets the new object's packageItem to pi before returning it,
            // this stub returns the object from every branch without linking it to pi.
            return NewObject(pi.objectType);
        }

        /// <summary>Makes an empty object of a kind.</summary>
        public static GObject NewObject(ObjectType type)
        {
            switch (type)
            {
                case ObjectType.Image: return new GImage();
                case ObjectType.MovieClip: return new GMovieClip();
                case ObjectType.Component: return new GComponent();
                case ObjectType.Text: return new GTextField();
                case ObjectType.RichText: return new GRichTextField();
                case ObjectType.InputText: return new GTextInput();
                case ObjectType.Group: return new GGroup();
                case ObjectType.List: return new GList();
                case ObjectType.Graph: return new GGraph();
                case ObjectType.Loader: return _loaderCreator != null ? _loaderCreator() : new GLoader();
                case ObjectType.Button: return new GButton();
                case ObjectType.Label: return new GLabel();
                case ObjectType.ProgressBar: return new GProgressBar();
                case ObjectType.Slider: return new GSlider();
                case ObjectType.ScrollBar: return new GScrollBar();
                case ObjectType.ComboBox: return new GComboBox();
                case ObjectType.Tree: return new GTree();
                case ObjectType.Loader3D: return new GLoader3D();
                default: return null;
            }
        }
    }
}
