// Stand-in for FairyGUI's UIPackage (the UI library is not here): the bookkeeping of added
// packages and the making of objects from their items. A package is the folder
// res/ui/<Package>/ (res found through HOTFIX_RES or upwards from the working directory); each
// component's layout is <Component>.json there (see LayoutReader). A component without a layout
// file is made empty, of the class its name suggests.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>A UI package: a named set of items (components, images, ...).</summary>
    public class UIPackage
    {
        public delegate object LoadResource(string name, string extension, Type type, out DestroyMethod destroyMethod);

        public const string URL_PREFIX = "ui://";

        private static readonly Dictionary<string, UIPackage> _packageInstById = new Dictionary<string, UIPackage>();
        private static readonly Dictionary<string, UIPackage> _packageInstByName = new Dictionary<string, UIPackage>();
        private static readonly List<UIPackage> _packageList = new List<UIPackage>();
        private static readonly Dictionary<string, UIPackage> _unlisted = new Dictionary<string, UIPackage>();

        private readonly List<PackageItem> _items = new List<PackageItem>();
        private readonly Dictionary<string, PackageItem> _itemsByName = new Dictionary<string, PackageItem>();

        /// <summary>Whether removing a package also unloads its bundle.</summary>
        public static bool unloadBundleByFGUI = true;

        private UIPackage(string name, string assetPath)
        {
            this.name = name;
            this.assetPath = assetPath;
            ReadItems();
            id = LayoutReader.PackageId(this) ?? name;
        }

        public string id { get; private set; }

        public string name { get; private set; }

        public string assetPath { get; private set; }

        /// <summary>Adds the package at a path (its last part is its name); a package is added once.</summary>
        public static UIPackage AddPackage(string assetPath)
        {
            return AddPackage(assetPath, (LoadResource)null);
        }

        public static UIPackage AddPackage(string assetPath, LoadResource loadFunc)
        {
            string pkgName = PackageNameOf(assetPath);
            UIPackage pkg;
            if (_packageInstByName.TryGetValue(pkgName, out pkg))
            {
                return pkg;
            }

            if (!_unlisted.TryGetValue(pkgName, out pkg))
            {
                pkg = new UIPackage(pkgName, assetPath);
            }
            else
            {
                _unlisted.Remove(pkgName);
            }

            _packageInstById[pkg.id] = pkg;
            _packageInstByName[pkg.name] = pkg;
            _packageList.Add(pkg);
            return pkg;
        }

        /// <summary>Removes a package by id or name (an error if it was not added).</summary>
        public static void RemovePackage(string packageIdOrName)
        {
            UIPackage pkg;
            if (!_packageInstById.TryGetValue(packageIdOrName, out pkg) && !_packageInstByName.TryGetValue(packageIdOrName, out pkg))
            {
                throw new Exception("FairyGUI: '" + packageIdOrName + "' is not a valid package id or name.");
            }

            _packageInstById.Remove(pkg.id);
            _packageInstByName.Remove(pkg.name);
            _packageList.Remove(pkg);
        }

        /// <summary>The added package of this name, or null.</summary>
        public static UIPackage GetByName(string name)
        {
            UIPackage pkg;
            return name != null && _packageInstByName.TryGetValue(name, out pkg) ? pkg : null;
        }

        /// <summary>The added package, or one read from its folder without being added.</summary>
        private static UIPackage Find(string pkgName)
        {
            UIPackage pkg = GetByName(pkgName);
            if (pkg == null && !_unlisted.TryGetValue(pkgName, out pkg))
            {
                pkg = new UIPackage(pkgName, pkgName);
                _unlisted[pkgName] = pkg;
            }

            return pkg;
        }

        private static string PackageNameOf(string assetPath)
        {
            string p = assetPath.Replace('\\', '/').TrimEnd('/');
            int i = p.LastIndexOf('/');
            string n = i == -1 ? p : p.Substring(i + 1);
            if (n.EndsWith("_fui.bytes"))
            {
                n = n.Substring(0, n.Length - 10);
            }
            else if (n.EndsWith("_fui"))
            {
                n = n.Substring(0, n.Length - 4);
            }

            return n;
        }

        /// <summary>Makes a component (or any item) of a package by name.</summary>
        public static GObject CreateObject(string pkgName, string resName)
        {
            return Find(pkgName).CreateObject(resName);
        }

        /// <summary>Makes an object from a "ui://Package/Name" url; null for an invalid url.</summary>
        public static GObject CreateObjectFromURL(string url)
        {
            return CreateObjectFromURL(url, (Type)null);
        }

        public static GObject CreateObjectFromURL(string url, Type userClass)
        {
            PackageItem pi = GetItemByURL(url);
            if (pi == null)
            {
                Debug.LogError("FairyGUI: resource not found - " + url);
                return null;
            }

            return pi.owner.CreateObject(pi, userClass);
        }

        public GObject CreateObject(string resName)
        {
            return CreateObject(resName, (Type)null);
        }

        public GObject CreateObject(string resName, Type userClass)
        {
            return CreateObject(GetItemOrComponent(resName), userClass);
        }

        private GObject CreateObject(PackageItem pi, Type userClass)
        {
            if (pi.type == PackageItemType.Image)
            {
                GImage img = new GImage();
                img.packageItem = pi;
                img.name = pi.name;
                img.texture = pi.texture;
                img.SetSize(pi.width, pi.height);
                return img;
            }

            return LayoutReader.Build(pi, userClass);
        }

        public static string GetItemURL(string pkgName, string resName)
        {
            if (pkgName == null || resName == null)
            {
                return null;
            }

            return URL_PREFIX + pkgName + "/" + resName;
        }

        /// <summary>
        /// The item of a "ui://Package/Name" url (made for a name without a file), or of a
        /// "ui://&lt;package id&gt;&lt;item id&gt;" url (an added package's id, 8 characters), or null.
        /// </summary>
        public static PackageItem GetItemByURL(string url)
        {
            string[] parts = SplitURL(url);
            if (parts == null)
            {
                return ItemOfIds(url);
            }

            return Find(parts[0]).GetItemOrComponent(parts[1]);
        }

        public static string NormalizeURL(string url)
        {
            return SplitURL(url) != null || ItemOfIds(url) != null ? url : null;
        }

        private static PackageItem ItemOfIds(string url)
        {
            UIPackage pkg;
            if (url == null || !url.StartsWith(URL_PREFIX) || url.Length <= URL_PREFIX.Length + 8
                || !_packageInstById.TryGetValue(url.Substring(URL_PREFIX.Length, 8), out pkg))
            {
                return null;
            }

            string itemId = url.Substring(URL_PREFIX.Length + 8);
            return pkg._items.Find(pi => pi.id == itemId);
        }

        private static string[] SplitURL(string url)
        {
            if (url == null || !url.StartsWith(URL_PREFIX))
            {
                return null;
            }

            string rest = url.Substring(URL_PREFIX.Length);
            int i = rest.IndexOf('/');
            if (i <= 0 || i == rest.Length - 1)
            {
                return null;
            }

            return new[] { rest.Substring(0, i), rest.Substring(i + 1) };
        }

        public static object GetItemAsset(string pkgName, string resName)
        {
            UIPackage pkg = GetByName(pkgName);
            PackageItem pi = pkg != null ? pkg.GetItemByName(resName) : null;
            return pi != null ? pi.Load() : null;
        }

        public List<PackageItem> GetItems()
        {
            return new List<PackageItem>(_items);
        }

        /// <summary>The item of this name that the package folder has, or null.</summary>
        public PackageItem GetItemByName(string itemName)
        {
            PackageItem pi;
            return itemName != null && _itemsByName.TryGetValue(itemName, out pi) ? pi : null;
        }

        /// <summary>The item, or a component item without layout made for the name.</summary>
        private PackageItem GetItemOrComponent(string resName)
        {
            PackageItem pi = GetItemByName(resName);
            if (pi != null)
            {
                return pi;
            }

            pi = new PackageItem();
            pi.owner = this;
            pi.id = resName;
            pi.name = resName;
            pi.type = PackageItemType.Component;
            pi.objectType = LayoutReader.GuessType(resName);
            return pi;
        }

        /// <summary>Reads the items: one component per layout file, plus those package.json lists.</summary>
        private void ReadItems()
        {
            foreach (PackageItem pi in LayoutReader.ReadItems(this))
            {
                _items.Add(pi);
                _itemsByName[pi.name] = pi;
            }
        }
    }
}
