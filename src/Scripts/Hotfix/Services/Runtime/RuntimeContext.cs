/*
 * Runtime settings with defaults: the server folder is PythonWeb, hiding is offscreen and there is
 * no theme. Run options default to normal mode.
 */
namespace Scripts.Hotfix.Services.Runtime
{
    public sealed class RuntimeContext
    {
        public string ServerPath { get; set; } = "PythonWeb";
        public HideStrategy HideStrategy { get; set; } = HideStrategy.Offscreen;
        public string Theme { get; set; } = null;
    }

    public sealed class RunOptions
    {
        public string Mode { get; set; } = "normal";
    }
}
