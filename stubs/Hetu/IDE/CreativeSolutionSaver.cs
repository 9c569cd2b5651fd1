// Stand-in for the block IDE's Hetu.IDE.CreativeSolutionSaver (the block IDE is not here): writes a
// run context's solution, with the current state of its projects, as bytes that
// CreativeSolutionLoader reads back.
using System.Text;
using System.Threading.Tasks;

namespace Hetu.IDE
{
    /// <summary>Writes a run context's solution with its working projects (UTF-8 JSON).</summary>
    public static class CreativeSolutionSaver
    {
        /// <summary>The solution of <paramref name="context"/> with its working projects in place of the loaded ones.</summary>
        public static Task<byte[]> ToBytes(CreativeProjectRunContext context)
        {
            var solution = new CreativeSolution();
            if (context.solution != null)
            {
                solution.init = context.solution.init;
                solution.library = context.solution.CloneJson(context.solution.library);
                solution.storage = context.solution.CloneJson(context.solution.storage);
            }
            var projects = context.projectDatas.Count > 0 || context.solution == null ? context.projectDatas : context.solution.projects;
            solution.projects.AddRange(projects);
            return Task.FromResult(Encoding.UTF8.GetBytes(solution.ToJson().ToJson()));
        }
    }
}
