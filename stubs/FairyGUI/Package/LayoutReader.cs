// Stand-in for FairyGUI's package loading (the UI library is not here): reads the plain layout
// files res/ui/<Package>/<Component>.json and builds components from them. The res folder is
// $HOTFIX_RES, else the first "res" folder holding "ui" found upwards from the working directory,
// else upwards from the program's folder.
//
// A layout file (every key optional):
// {
//   "type": "Component" | "Button" | "Label" | "ComboBox" | "ProgressBar" | "Slider" | "ScrollBar" | "List" | "Tree",
//   "width": 400, "height": 300,
//   "controllers": [ { "name": "c1", "pages": ["up", "down"], "selected": 0 } ],
//     (a controller's "actions": [ { "child": "panel", "controller": "c1" } ]: that child's controller
//     takes this one's page index on every change, FairyGUI's change-page action to page "~1")
//   "transitions": [ "t0", { "name": "t1", "duration": 0.5, "autoPlay": true, "times": 1, "labels": { "end": 0.5 } } ],
//   "children": [ CHILD, ... ],
//   ...and the properties of its type, as for a child (title, icon, mode, items, values, min, max, value, ...)
// }
// CHILD: { "name": "title", "type": "text", "x": 0, "y": 0, "width": 100, "height": 20, "text": "Hi", ... }
//   "type": image | movieclip | graph | loader | loader3d | group | text | richtext | input | component |
//           button | label | combobox | progressbar | slider | scrollbar | list | tree
//   "src": "Other" (a component of this package, built from Other.json; "pkg": "Pkg" for another package)
//   common: visible, touchable, grayed, alpha, data, group (a group child's name),
//           gear { "controller": "c1", "pages": ["0", "down"] } (visible only on those pages, whatever
//           its own visible flag says)
//   text: text, fontSize, color ("#rrggbb"), autoSize, singleLine, ubb; input: prompt, maxLength, password
//   button: title, icon, mode (Common|Check|Radio), selected, changeStateOnClick, controller + page (the page it selects)
//   label: title, icon; loader/loader3d: url, fill, autoSize; graph: shape (rect|ellipse), color
//   list: defaultItem ("ui://Pkg/Item"), layout, lineGap, columnGap, selectionMode, items (a count, or CHILDs),
//         vtScrollBar (the vertical scroll bar's controllers and children, as a layout),
//         footer ("ui://Pkg/Footer": the scroll pane's footer)
//   component (a list, a label...): vtScrollBar (its scroll pane's vertical scroll bar, as a layout)
//   combobox: items, values, dropdown ("ui://Pkg/Popup", or a CHILD: the component its list drops down in);
//   progressbar/slider: min, max, value
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>Reads layout files and builds components from them.</summary>
    internal static class LayoutReader
    {
        private static string _root;
        private static bool _rootResolved;

        /// <summary>The res/ui folder, or null when none is found.</summary>
        internal static string Root
        {
            get
            {
                if (!_rootResolved)
                {
                    _rootResolved = true;
                    _root = FindRoot();
                }

                return _root;
            }
        }

        private static string FindRoot()
        {
            string env = Environment.GetEnvironmentVariable("HOTFIX_RES");
            if (!string.IsNullOrEmpty(env))
            {
                string ui = Path.Combine(env, "ui");
                return Directory.Exists(ui) ? ui : null;
            }

            return FindUpwards(Directory.GetCurrentDirectory()) ?? FindUpwards(AppContext.BaseDirectory);
        }

        private static string FindUpwards(string start)
        {
            DirectoryInfo dir = string.IsNullOrEmpty(start) ? null : new DirectoryInfo(start);
            while (dir != null)
            {
                string ui = Path.Combine(dir.FullName, "res", "ui");
                if (Directory.Exists(ui))
                {
                    return ui;
                }

                dir = dir.Parent;
            }

            return null;
        }

        internal static string PackageFolder(string pkgName)
        {
            if (Root == null || string.IsNullOrEmpty(pkgName) || pkgName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
            {
                return null;
            }

            string dir = Path.Combine(Root, pkgName);
            return Directory.Exists(dir) ? dir : null;
        }

        /// <summary>The items of a package: its layout files, and the items its package.json lists.</summary>
        internal static List<PackageItem> ReadItems(UIPackage pkg)
        {
            List<PackageItem> items = new List<PackageItem>();
            string dir = PackageFolder(pkg.name);
            if (dir == null)
            {
                return items;
            }

            string[] files = Directory.GetFiles(dir, "*.json");
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                string itemName = Path.GetFileNameWithoutExtension(file);
                if (itemName == "package")
                {
                    continue;
                }

                JObject layout = JObject.Parse(File.ReadAllText(file));
                PackageItem pi = NewItem(pkg, itemName, PackageItemType.Component);
                pi.id = Str(layout, "id") ?? itemName;
                pi.file = file;
                pi.layout = layout;
                pi.objectType = ParseObjectType(Str(layout, "type"), ObjectType.Component);
                pi.width = (int)Num(layout, "width", 0);
                pi.height = (int)Num(layout, "height", 0);
                items.Add(pi);
            }

            string desc = Path.Combine(dir, "package.json");
            if (File.Exists(desc))
            {
                JObject d = JObject.Parse(File.ReadAllText(desc));
                if (d["items"] is JArray list)
                {
                    foreach (JObject j in list)
                    {
                        PackageItemType t;
                        if (!Enum.TryParse(Str(j, "type") ?? "Image", true, out t))
                        {
                            t = PackageItemType.Image;
                        }

                        PackageItem pi = NewItem(pkg, Str(j, "name"), t);
                        pi.width = (int)Num(j, "width", 0);
                        pi.height = (int)Num(j, "height", 0);
                        pi.objectType = t == PackageItemType.MovieClip ? ObjectType.MovieClip : ObjectType.Image;
                        items.Add(pi);
                    }
                }
            }

            return items;
        }

        /// <summary>The package's id that its package.json names ("id"), or null.</summary>
        internal static string PackageId(UIPackage pkg)
        {
            string dir = PackageFolder(pkg.name);
            string desc = dir != null ? Path.Combine(dir, "package.json") : null;
            return desc != null && File.Exists(desc) ? Str(JObject.Parse(File.ReadAllText(desc)), "id") : null;
        }

        private static PackageItem NewItem(UIPackage pkg, string itemName, PackageItemType type)
        {
            PackageItem pi = new PackageItem();
            pi.owner = pkg;
            pi.id = itemName;
            pi.name = itemName;
            pi.type = type;
            return pi;
        }

        /// <summary>The class that a component without layout gets, from its name.</summary>
        internal static ObjectType GuessType(string resName)
        {
            string n = resName.ToLowerInvariant();
            if (n.StartsWith("btn") || n.Contains("button"))
            {
                return ObjectType.Button;
            }

            if (n.Contains("label") || n.Contains("input"))
            {
                return ObjectType.Label;
            }

            if (n.Contains("combo"))
            {
                return ObjectType.ComboBox;
            }

            if (n.Contains("progress"))
            {
                return ObjectType.ProgressBar;
            }

            if (n.Contains("slider"))
            {
                return ObjectType.Slider;
            }

            return ObjectType.Component;
        }

        /// <summary>Makes the object of a component item and builds its content from the layout.</summary>
        internal static GObject Build(PackageItem pi, Type userClass)
        {
            GObject obj = UIObjectFactory.NewObject(pi, userClass) ?? new GComponent();
            obj.packageItem = pi;
            obj.name = pi.name;
            if (pi.width > 0 || pi.height > 0)
            {
                obj.SetSize(pi.width, pi.height);
            }

            if (obj is GComponent com)
            {
                if (pi.layout != null)
                {
                    Construct(com, pi.layout, pi.owner);
                }

                com.ConstructFromResource();
            }

            return obj;
        }

        private static void Construct(GComponent com, JObject layout, UIPackage pkg)
        {
            if (layout["controllers"] is JArray ctrls)
            {
                foreach (JObject cj in ctrls)
                {
                    Controller c = new Controller();
                    c.name = Str(cj, "name") ?? "c" + com.Controllers.Count;
                    if (cj["pages"] is JArray pages)
                    {
                        foreach (JToken p in pages)
                        {
                            c.AddPage((string)p);
                        }
                    }

                    if (cj["actions"] is JArray actions)
                    {
                        foreach (JObject aj in actions)
                        {
                            c.pageActions.Add(new KeyValuePair<string, string>(Str(aj, "child"), Str(aj, "controller")));
                        }
                    }

                    com.AddController(c);
                }
            }

            Dictionary<GObject, string> groups = new Dictionary<GObject, string>();
            if (layout["children"] is JArray children)
            {
                foreach (JObject cj in children)
                {
                    GObject child = CreateChild(cj, pkg);
                    com.AddChild(child);
                    ApplyCommon(child, cj, com, pkg);
                    string g = Str(cj, "group");
                    if (g != null)
                    {
                        groups[child] = g;
                    }
                }
            }

            foreach (KeyValuePair<GObject, string> kv in groups)
            {
                kv.Key.group = com.GetChild(kv.Value) as GGroup;
            }

            if (layout["transitions"] is JArray trans)
            {
                foreach (JToken tj in trans)
                {
                    Transition t = new Transition(com);
                    if (tj.Type == JTokenType.String)
                    {
                        t.name = (string)tj;
                    }
                    else if (tj is JObject to)
                    {
                        t.name = Str(to, "name");
                        Dictionary<string, float> labels = new Dictionary<string, float>();
                        if (to["labels"] is JObject lj)
                        {
                            foreach (JProperty p in lj.Properties())
                            {
                                labels[p.Name] = (float)p.Value;
                            }
                        }

                        t.Setup(Num(to, "duration", 0), labels);
                        if (Bool(to, "autoPlay", false))
                        {
                            t.SetAutoPlay(true, (int)Num(to, "times", 1), Num(to, "delay", 0));
                        }
                    }

                    com.AddTransition(t);
                }
            }

            ApplyTypeProps(com, layout, com.parent, pkg);
            if (layout["controllers"] is JArray ctrls2)
            {
                for (int i = 0; i < ctrls2.Count && i < com.Controllers.Count; i++)
                {
                    Controller c = com.Controllers[i];
                    int sel = (int)Num((JObject)ctrls2[i], "selected", 0);
                    if (sel >= 0 && sel < c.pageCount)
                    {
                        c.SetSelectedIndex(sel);
                    }

                    com.ApplyController(c);
                }
            }
        }

        private static GObject CreateChild(JObject cj, UIPackage pkg)
        {
            string src = Str(cj, "src");
            ObjectType type = ParseObjectType(Str(cj, "type"), ObjectType.Component);
            if (src != null)
            {
                string pkgName = Str(cj, "pkg") ?? pkg.name;
                string url = UIPackage.GetItemURL(pkgName, src);
                PackageItem pi = UIPackage.GetItemByURL(url);
                if (pi.type != PackageItemType.Component)
                {
                    return UIPackage.CreateObjectFromURL(url);
                }

                if (pi.layout == null && cj["type"] != null)
                {
                    pi.objectType = type;
                }

                return Build(pi, null);
            }

            GObject obj = UIObjectFactory.NewObject(type) ?? new GComponent();
            if (obj is GComponent inline && (cj["children"] != null || cj["controllers"] != null || cj["transitions"] != null))
            {
                Construct(inline, cj, pkg);
            }

            return obj;
        }

        private static void ApplyCommon(GObject obj, JObject j, GComponent parent, UIPackage pkg)
        {
            obj.name = Str(j, "name") ?? obj.name;
            obj.SetXY(Num(j, "x", obj.x), Num(j, "y", obj.y));
            if (j["width"] != null || j["height"] != null)
            {
                obj.SetSize(Num(j, "width", obj.width), Num(j, "height", obj.height));
            }

            obj.visible = Bool(j, "visible", true);
            obj.touchable = Bool(j, "touchable", true);
            obj.grayed = Bool(j, "grayed", false);
            obj.alpha = Num(j, "alpha", 1);
            if (j["data"] != null)
            {
                obj.data = (string)j["data"];
            }

            if (j["gear"] is JObject gj)
            {
                Controller c = parent.GetController(Str(gj, "controller"));
                if (c != null)
                {
                    DisplayGear gear = new DisplayGear();
                    gear.controller = c;
                    if (gj["pages"] is JArray pages)
                    {
                        foreach (JToken p in pages)
                        {
                            gear.pages.Add((string)p);
                        }
                    }

                    obj.gearDisplay = gear;
                }
            }

            ApplyTypeProps(obj, j, parent, pkg);
        }

        /// <summary>Sets the properties of the object's class that the layout gives.</summary>
        private static void ApplyTypeProps(GObject obj, JObject j, GComponent parent, UIPackage pkg)
        {
            if (obj is GComponent scrolled && j["vtScrollBar"] is JObject paneBar)
            {
                Construct(scrolled.scrollPane.vtScrollBar, paneBar, pkg);
            }

            if (obj is GTextField tf)
            {
                if (j["fontSize"] != null)
                {
                    tf.textFormat.size = (int)Num(j, "fontSize", 12);
                }

                if (j["color"] != null)
                {
                    tf.color = Utils.ToolSet.ConvertFromHtmlColor(Str(j, "color"));
                }

                if (j["autoSize"] != null)
                {
                    tf.autoSize = ParseEnum(Str(j, "autoSize"), AutoSizeType.Both);
                }

                tf.singleLine = Bool(j, "singleLine", tf.singleLine);
                tf.UBBEnabled = Bool(j, "ubb", tf.UBBEnabled);
                if (obj is GTextInput input)
                {
                    input.promptText = Str(j, "prompt");
                    input.maxLength = (int)Num(j, "maxLength", 0);
                    input.displayAsPassword = Bool(j, "password", false);
                }

                if (j["text"] != null)
                {
                    tf.text = Str(j, "text");
                }
            }
            else if (obj is GLoader loader)
            {
                loader.fill = ParseEnum(Str(j, "fill"), loader.fill);
                loader.autoSize = Bool(j, "autoSize", loader.autoSize);
                if (j["url"] != null)
                {
                    loader.url = Str(j, "url");
                }
            }
            else if (obj is GLoader3D loader3D)
            {
                if (j["url"] != null)
                {
                    loader3D.url = Str(j, "url");
                }
            }
            else if (obj is GGraph graph)
            {
                Color c = j["color"] != null ? Utils.ToolSet.ConvertFromHtmlColor(Str(j, "color")) : Color.white;
                string shape = Str(j, "shape");
                if (shape == "rect")
                {
                    graph.DrawRect(graph.width, graph.height, 0, Color.white, c);
                }
                else if (shape == "ellipse")
                {
                    graph.DrawEllipse(graph.width, graph.height, c);
                }
            }
            else if (obj is GButton button)
            {
                button.mode = ParseEnum(Str(j, "mode"), button.mode);
                if (j["title"] != null || j["text"] != null)
                {
                    button.title = Str(j, "title") ?? Str(j, "text");
                }

                if (j["icon"] != null)
                {
                    button.icon = Str(j, "icon");
                }

                button.selected = Bool(j, "selected", button.selected);
                button.changeStateOnClick = Bool(j, "changeStateOnClick", button.changeStateOnClick);
                string ctrl = Str(j, "controller");
                if (ctrl != null && parent != null)
                {
                    Controller c = parent.GetController(ctrl);
                    if (c != null)
                    {
                        button.SetRelatedPage(c, Str(j, "page"));
                    }
                }
            }
            else if (obj is GLabel label)
            {
                if (j["title"] != null || j["text"] != null)
                {
                    label.title = Str(j, "title") ?? Str(j, "text");
                }

                if (j["icon"] != null)
                {
                    label.icon = Str(j, "icon");
                }
            }
            else if (obj is GComboBox combo)
            {
                if (j["items"] is JArray items)
                {
                    combo.items = items.ToObject<string[]>();
                }

                if (j["values"] is JArray values)
                {
                    combo.values = values.ToObject<string[]>();
                }

                // The dropdown: a component URL, or the popup written inline (a CHILD holding its "list").
                GObject dropdown = j["dropdown"] is JObject dj ? CreateChild(dj, pkg)
                    : j["dropdown"] != null ? UIPackage.CreateObjectFromURL(Str(j, "dropdown")) : null;
                if (dropdown is GComponent popup)
                {
                    combo.dropdown = popup;
                }
            }
            else if (obj is GProgressBar bar)
            {
                bar.max = Num(j, "max", (float)bar.max);
                bar.min = Num(j, "min", (float)bar.min);
                bar.value = Num(j, "value", (float)bar.value);
            }
            else if (obj is GSlider slider)
            {
                slider.max = Num(j, "max", (float)slider.max);
                slider.min = Num(j, "min", (float)slider.min);
                slider.value = Num(j, "value", (float)slider.value);
            }
            else if (obj is GList list)
            {
                list.defaultItem = Str(j, "defaultItem") ?? list.defaultItem;
                list.layout = ParseEnum(Str(j, "layout"), list.layout);
                list.lineGap = (int)Num(j, "lineGap", list.lineGap);
                list.columnGap = (int)Num(j, "columnGap", list.columnGap);
                list.selectionMode = ParseEnum(Str(j, "selectionMode"), list.selectionMode);
                if (Str(j, "footer") != null)
                {
                    list.scrollPane.footer = UIPackage.CreateObjectFromURL(Str(j, "footer")).asCom;
                }
                if (j["items"] is JArray items)
                {
                    foreach (JObject ij in items)
                    {
                        GObject item = Str(ij, "src") != null || ij["children"] != null || ij["controllers"] != null ? CreateChild(ij, pkg) : list.GetFromPool(null);
                        list.AddChild(item);
                        ApplyCommon(item, ij, list, pkg);
                    }
                }
                else if (j["items"] != null)
                {
                    list.numItems = (int)Num(j, "items", 0);
                }
            }
        }

        private static ObjectType ParseObjectType(string s, ObjectType def)
        {
            if (string.IsNullOrEmpty(s))
            {
                return def;
            }

            switch (s.ToLowerInvariant())
            {
                case "text": return ObjectType.Text;
                case "richtext": return ObjectType.RichText;
                case "input":
                case "inputtext": return ObjectType.InputText;
                default:
                    ObjectType t;
                    return Enum.TryParse(s, true, out t) ? t : def;
            }
        }

        private static T ParseEnum<T>(string s, T def) where T : struct
        {
            T v;
            return !string.IsNullOrEmpty(s) && Enum.TryParse(s, true, out v) ? v : def;
        }

        private static string Str(JObject j, string key)
        {
            JToken t = j[key];
            return t == null || t.Type == JTokenType.Null ? null : (string)t;
        }

        private static float Num(JObject j, string key, float def)
        {
            JToken t = j[key];
            return t == null || t.Type == JTokenType.Null ? def : (float)t;
        }

        private static bool Bool(JObject j, string key, bool def)
        {
            JToken t = j[key];
            return t == null || t.Type == JTokenType.Null ? def : (bool)t;
        }
    }
}
