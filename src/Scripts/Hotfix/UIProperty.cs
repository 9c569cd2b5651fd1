/*
 * UIProperty pairs a property name with a string value. GObjectState reads and writes such a
 * property on a FairyGUI object by name. The names are "title" for text, "icon" for the icon URL
 * and "progress" for a bar's value.
 */
using FairyGUI;

namespace Scripts.Hotfix
{
    class UIProperty
    {
        public string name;
        public string value;
    }

    struct GObjectState
    {
        public GObject target;
        public string name;
        public string value;

        public static void Set(GObject target, string name, string value)
        {
            // Unknown names are ignored without error.
            switch (name)
            {
                case "title":
                    target.text = value;
                    break;
                case "icon":
                    // The value goes through UIView.GetItemUrl, so Get returns the resulting URL,
                    // not the string passed in.
                    target.icon = UIView.GetItemUrl(value);
                    break;
                case "progress":
                    if(target is GProgressBar progress)
                    {
                        // Text that does not parse as a double leaves the bar unchanged; "50" sets
                        // the value to 50.
                        if (double.TryParse(value, out var v))
                        {
                            progress.value = v;
                        }
                    }
                    break;
            }
        }

        public static string Get(GObject target, string name)
        {
            switch (name)
            {
                case "title":
                    return target.text;
                case "icon":
                    return target.icon;
                case "progress":
                    if (target is GProgressBar progress)
                    {
                        // Formatted by default double-to-string conversion, so a value of 50 reads
                        // back as "50".
                        return $"{progress.value}";
                    }
                    break;
            }
            // Reached for unknown names and for "progress" on a non-bar object, giving an empty
            // string.
            return string.Empty;
        }
    }
}
