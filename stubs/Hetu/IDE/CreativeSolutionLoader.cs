// Stand-in for the block IDE's Hetu.IDE.CreativeSolutionLoader (the block IDE is not here): reads a
// solution's bytes (UTF-8 JSON, see CreativeSolution) into a run context.
using System;
using System.Text;
using System.Threading.Tasks;
using LitJson;

namespace Hetu.IDE
{
    /// <summary>Reads a solution into a run context.</summary>
    public static class CreativeSolutionLoader
    {
        /// <summary>Why the last Load failed (empty after a success).</summary>
        public static string LastError { get; private set; } = string.Empty;

        /// <summary>
        /// Reads <paramref name="bytes"/> (UTF-8 JSON) into <paramref name="context"/>: its solution
        /// and, unless it wants the solution only, copies of its projects. False when the bytes
        /// are not a solution (see <see cref="LastError"/>).
        /// </summary>
        public static Task<bool> Load(byte[] bytes, CreativeProjectRunContext context)
        {
            LastError = string.Empty;
            if (bytes == null || bytes.Length == 0)
            {
                LastError = "Solution is empty";
                return Task.FromResult(false);
            }
            try
            {
                var text = Encoding.UTF8.GetString(bytes);
                var solution = CreativeSolution.FromJson(JsonMapper.ToObject(text));
                context.solution = solution;
                context.file.SetText(text);
                context.projectDatas.Clear();
                if (!context.solutionOnly)
                {
                    foreach (var p in solution.projects)
                    {
                        context.projectDatas.Add((CreativeProject)p.Clone());
                    }
                }
                return Task.FromResult(true);
            }
            catch (Exception e)
            {
                LastError = e.Message;
                IDELog.Error("[CreativeSolutionLoader]{0}", e);
                return Task.FromResult(false);
            }
        }
    }
}
