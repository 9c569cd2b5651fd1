/*
 * Holds parsed mark settings for a timeline: a time range reads an id, start and end times in
 * milliseconds, and its modules, and each module reads its id, type, flags, optional action and
 * label, and its marks. For the "code" type a mark is an object with row and column bounds; every
 * other type reads its marks as plain strings. A separate class maps a colour string to a
 * two-value enum. Missing keys fall back to empty strings, -1 or empty arrays, while action and
 * label stay null when absent.
 */
using System;
using System.Linq;

namespace Dravilix.Morton3D.Player.Config
{
    public class MarkConfig
    {
        public enum Color
        {
            Green,
            Blue
        }

        public Color color;
        public string value;

        public MarkConfig()
        {
            value = "green";
            color = Color.Green;
        }

        /// <summary>
        /// Every value other than "blue" maps to Green, while "value" keeps the raw string, so
        /// "red" gives value "red" and color Green.
        /// </summary>
        public void Read(IConfig config)
        {
            value = config.ReadString("color", "green");
            color = Color.Green;
            if (value == "blue")
            {
                color = Color.Blue;
            }
        }
    }

    public class MarkItem
    {
        public readonly string content;

        public MarkItem(string content)
        {
            this.content = content;
        }
    }

    public class MarkCodeItem : MarkItem
    {
        public readonly string id;
        public readonly int startRow, endRow, startCol, endCol;

        /// <summary>
        /// Code marks carry no text, so content is empty; each bound that is missing defaults to
        /// -1.
        /// </summary>
        public MarkCodeItem(IConfig config) : base("")
        {
            this.id = config.ReadString("id", string.Empty);
            this.startRow = config.ReadInt("startRow", -1);
            this.endRow = config.ReadInt("endRow", -1);
            this.startCol = config.ReadInt("startCol", -1);
            this.endCol = config.ReadInt("endCol", -1);
        }
    }

    public class MarkModule
    {
        public const string TypeDescription = "description";
        public const string TypeMultiCompletion = "multiCompletion";
        public const string TypeSingleCompletion = "singleCompletion";
        public const string TypeCode = "code";
        public const string TypeButton = "button";

        public string id;
        public string type;
        public string action;
        public string label;
        public bool markModule;
        public MarkItem[] marks;

        public MarkModule(IConfig config)
        {
            this.id = config.ReadString("id", string.Empty);
            this.type = config.ReadString("type", string.Empty);
            this.markModule = config.ReadBool("markModule", false);
            // The action and label are read only when their keys are present; otherwise they stay
            // null.
            if (config.Has("action"))
            {
                this.action = config.ReadString("action");
            }

            if (config.Has("label"))
            {
                this.label = config.ReadString("label");
            }

            if (config.Has("marks"))
            {
                // The type string decides the shape of each mark, and an empty or unknown type
                // takes the string path.
                switch (this.type)
                {
                    case MarkModule.TypeCode:
                        this.marks = config.ReadArray("marks").Select(x => new MarkCodeItem(x)).ToArray();
                        break;
                    default:
                        this.marks = config.ReadStringArray("marks").Select(x => new MarkItem(x)).ToArray();
                        break;
                }
            }
            else
            {
                // An empty array rather than null lets callers iterate the marks without a null
                // check.
                this.marks = Array.Empty<MarkItem>();
            }
        }
    }

    public class TimeRangeMark
    {
        public string id;
        public int startTime;
        public int endTime;
        public MarkModule[] modules;

        public TimeRangeMark(IConfig config)
        {
            this.id = config.ReadString("id", string.Empty);
            // Seconds are converted to milliseconds and truncated, so 1.2345 gives 1234; a missing
            // key gives -1 × 1000 = -1000.
            this.startTime = (int) (this.GetFloat(config, "startTime", -1f) * 1000);
            this.endTime = (int) (this.GetFloat(config, "endTime", -1f) * 1000);
            if (config.Has("modules"))
            {
                this.modules = config.ReadArray("modules").Select(x => new MarkModule(x)).ToArray();
            }
            else
            {
                this.modules = Array.Empty<MarkModule>();
            }
        }

        /// <summary>
        /// Returns the default when the key is absent; if ReadSingle throws, the same key is read
        /// again as an int.
        /// </summary>
        private float GetFloat(IConfig config, string key, float defaultValue)
        {
            if (config.Has(key))
            {
                try
                {
                    return config.ReadSingle(key, defaultValue);
                }
                catch (Exception)
                {
                    return config.ReadInt(key);
                }
            }

            return defaultValue;
        }
    }
}
