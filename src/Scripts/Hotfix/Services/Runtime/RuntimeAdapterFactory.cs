/*
 * Maps an IDE type name to a runtime adapter and a web server folder, and bundles both into a spec
 * that uses offscreen hiding. Names are trimmed and lower-cased first, so " Python " and "PYTHON"
 * both match. Scratch gets no adapter and no path. Every other name, including an empty or null
 * one, falls back to the Python adapter and PythonWeb.
 */
using Scripts.Hotfix.Services.Runtime.Python;

namespace Scripts.Hotfix.Services.Runtime
{
    public sealed class RuntimeAdapterSpec
    {
        public IRuntimeAdapter Adapter { get; set; }
        public RuntimeContext Context { get; set; }
    }

    public static class RuntimeAdapterFactory
    {
        public static IRuntimeAdapter Create(string ideType)
        {
            var key = (ideType ?? "").Trim().ToLowerInvariant();
            switch (key)
            {
                case "python":
                case "cpp":
                case "c++":
                    return new PythonRuntimeAdapter();
                case "scratch":
                    return null;
                default:
                    return new PythonRuntimeAdapter();
            }
        }

        public static string GetDefaultServerPath(string ideType)
        {
            var key = (ideType ?? "").Trim().ToLowerInvariant();
            switch (key)
            {
                case "python":
                case "cpp":
                case "c++":
                    return "PythonWeb";
                case "scratch":
                    return null;
                default:
                    return "PythonWeb";
            }
        }

        public static RuntimeAdapterSpec CreateSpec(string ideType)
        {
            var adapter = Create(ideType);
            // Scratch has no adapter here, so callers receive a null spec and must handle it.
            if (adapter == null) return null;
            var serverPath = GetDefaultServerPath(ideType);
            var ctx = new RuntimeContext
            {
                ServerPath = serverPath,
                HideStrategy = HideStrategy.Offscreen
            };
            return new RuntimeAdapterSpec { Adapter = adapter, Context = ctx };
        }
    }
}
