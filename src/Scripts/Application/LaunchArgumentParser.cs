using System;
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Application
{
    /// <summary>
    /// Reads the special launch mode from the command line. A launcher (a teacher's preview link,
    /// the project editor, the homework correction tool) starts the app with
    /// <c>-launchArgument &lt;json&gt;</c> (or <c>-launchArgument=&lt;json&gt;</c>): a JSON object whose
    /// "type" names the mode and whose other keys are the fields of that mode's argument:
    /// <list type="bullet">
    /// <item>"PrepareCourse": <see cref="PrepareCourseArgument"/></item>
    /// <item>"PreviewSB3": <see cref="PreviewSB3Argument"/></item>
    /// <item>"PrewMorton": <see cref="PrewMortonArgument"/></item>
    /// <item>"Scratch3DHomeworkCorrection": <see cref="Scratch3DHomeworkCorrectionArgument"/></item>
    /// </list>
    /// The type is matched without regard to case, with or without the "Argument" ending.
    /// </summary>
    public static class LaunchArgumentParser
    {
        /// <summary>The command-line option that carries the launch argument.</summary>
        public const string Option = "-launchArgument";

        /// <summary>
        /// The launch argument of this process; null for an ordinary start (no option, or one that
        /// cannot be read, which is logged).
        /// </summary>
        public static LaunchArgument Parse()
        {
            return Parse(Environment.GetCommandLineArgs());
        }

        /// <summary>The launch argument in <paramref name="args"/> (null if there is none).</summary>
        public static LaunchArgument Parse(string[] args)
        {
            string json = FindOption(args);
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }
            try
            {
                JsonData root = JsonMapper.ToObject(json);
                string type = root.IsObject && root.ContainsKey("type") && root["type"] != null ? root["type"].ToString() : string.Empty;
                switch (Normalize(type))
                {
                    case "preparecourse":
                        return JsonMapper.ToObject<PrepareCourseArgument>(json);
                    case "previewsb3":
                        return JsonMapper.ToObject<PreviewSB3Argument>(json);
                    case "prewmorton":
                        return JsonMapper.ToObject<PrewMortonArgument>(json);
                    case "scratch3dhomeworkcorrection":
                        return JsonMapper.ToObject<Scratch3DHomeworkCorrectionArgument>(json);
                    default:
                        UnityEngine.Debug.LogWarning("[LaunchArgument] unknown type: " + type);
                        return null;
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("[LaunchArgument] cannot read " + Option + ": " + e.Message);
                return null;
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

        private static string Normalize(string type)
        {
            string name = (type ?? string.Empty).Trim().ToLowerInvariant();
            const string suffix = "argument";
            return name.EndsWith(suffix, StringComparison.Ordinal) ? name.Substring(0, name.Length - suffix.Length) : name;
        }
    }
}
