using System;
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Application
{
    /// <summary>
    /// Reads the special launch mode from the command line. A launcher (a teacher's preview link,
    /// the project editor, the homework correction tool) starts the app with
    /// <c>-launchArgument &lt;json&gt;</c> (or <c>-launchArgument=&lt;json&gt;</c>): a JSON object whose
    /// "type" names the mode, as a <see cref="LaunchType"/> name or number, and whose other keys
    /// are the fields of that mode's argument:
    /// <list type="bullet">
    /// <item>PrepareCourse (1): <see cref="PrepareCourseArgument"/></item>
    /// <item>PreviewSB3 (2): <see cref="PreviewSB3Argument"/></item>
    /// <item>PrewMorton (3): <see cref="PrewMortonArgument"/></item>
    /// <item>Scratch3DHomeworkCorrection (4): <see cref="Scratch3DHomeworkCorrectionArgument"/></item>
    /// </list>
    /// A name is matched without regard to case, with or without the "Argument" ending.
    /// </summary>
    public static class LaunchArgumentParser
    {
        /// <summary>The command-line option that carries the launch argument.</summary>
        public const string Option = "-launchArgument";

        /// <summary>
        /// The launch argument of this process; a <see cref="NormalCourseArgument"/> for an
        /// ordinary start (no option, or one that cannot be read, which is logged).
        /// </summary>
        public static LaunchArgument Parse()
        {
            return Parse(Environment.GetCommandLineArgs());
        }

        /// <summary>The launch argument in <paramref name="args"/> (an ordinary start's if there is none).</summary>
        public static LaunchArgument Parse(string[] args)
        {
            string json = FindOption(args);
            if (string.IsNullOrWhiteSpace(json))
            {
                return new NormalCourseArgument();
            }
            try
            {
                JsonData root = JsonMapper.ToObject(json);
                LaunchType type = root.IsObject && root.ContainsKey("type") ? TypeOf(root["type"]) : LaunchType.None;
                if (type == LaunchType.None)
                {
                    UnityEngine.Debug.LogWarning("[LaunchArgument] no known type in " + Option);
                    return new NormalCourseArgument();
                }
                root["type"] = (int)type;
                string data = root.ToJson();
                switch (type)
                {
                    case LaunchType.PrepareCourse:
                        return JsonMapper.ToObject<PrepareCourseArgument>(data);
                    case LaunchType.PreviewSB3:
                        return JsonMapper.ToObject<PreviewSB3Argument>(data);
                    case LaunchType.PrewMorton:
                        return JsonMapper.ToObject<PrewMortonArgument>(data);
                    default:
                        return JsonMapper.ToObject<Scratch3DHomeworkCorrectionArgument>(data);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("[LaunchArgument] cannot read " + Option + ": " + e.Message);
                return new NormalCourseArgument();
            }
        }

        private static string FindOption(string[] args)
        {
            if (args == null)
            {
                return null;
            }
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg == null)
                {
                    continue;
                }
                if (string.Equals(arg, Option, StringComparison.OrdinalIgnoreCase))
                {
                    return i + 1 < args.Length ? args[i + 1] : null;
                }
                if (arg.StartsWith(Option + "=", StringComparison.OrdinalIgnoreCase))
                {
                    return arg.Substring(Option.Length + 1);
                }
            }
            return null;
        }

        private static LaunchType TypeOf(JsonData value)
        {
            if (value == null)
            {
                return LaunchType.None;
            }
            if (value.IsInt || value.IsLong)
            {
                long number = value.IsInt ? (int)value : (long)value;
                return Enum.IsDefined(typeof(LaunchType), (int)number) ? (LaunchType)(int)number : LaunchType.None;
            }
            string name = value.ToString().Trim();
            const string suffix = "Argument";
            if (name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            {
                name = name.Substring(0, name.Length - suffix.Length);
            }
            LaunchType type;
            return Enum.TryParse(name, true, out type) && Enum.IsDefined(typeof(LaunchType), type) ? type : LaunchType.None;
        }
    }
}
