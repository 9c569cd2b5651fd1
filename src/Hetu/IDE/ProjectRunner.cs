// Stand-in for the block IDE's Hetu.IDE.ProjectRunner (the block IDE is not here). It lives in src/,
// not stubs/, because it is one of the app's MonoSingleton objects and returns FSTask. It runs one
// project at a time: starting builds the run context over the project's scene and plays it;
// stopping stops it. Every run is recorded in History.
using System;
using System.Collections.Generic;
using VeryFS.Creation.Runtime;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Object = VeryFS.Creation.Runtime.Object;

namespace Hetu.IDE
{
    /// <summary>Runs one project at a time and tells its callers how runs go.</summary>
    public class ProjectRunner : MonoSingleton<ProjectRunner>
    {
        /// <summary>Whether the IDE runs as the teacher's studio.</summary>
        public static bool IsTeachingStuido;

        /// <summary>Whether the project runs as a stage (no editing).</summary>
        public static bool IsStage;

        /// <summary>Whether several touches at once are passed to projects.</summary>
        public static bool IsMultiTouchEnable;

        private readonly List<string> mHistory = new List<string>();

        /// <summary>The running project (null when none runs).</summary>
        public Project Project { get; private set; }

        /// <summary>The runner's state.</summary>
        public RunnerStatus Status { get; set; } = RunnerStatus.Pending;

        /// <summary>Why the last open failed (see ErrorCodes; 0 when it did not).</summary>
        public int ErrorCode { get; set; }

        /// <summary>A message for the learner about the last failure.</summary>
        public string CustomMessage { get; set; } = string.Empty;

        /// <summary>The context of the running project.</summary>
        public CreationContext Context { get; private set; }

        /// <summary>The loader of the additive scene loaded for the project (null when none).</summary>
        public SceneLoader SceneLoader { get; set; }

        /// <summary>The name of the additive scene loaded for the project (null when none).</summary>
        public string SceneName { get; set; }

        /// <summary>Called with the project's result (true: solved).</summary>
        public Action<bool> OnProjectResult;

        /// <summary>Called before moving from one project to another: (from, to).</summary>
        public Action<Project, Project> OnPrepareGoto;

        /// <summary>Called when a run ends: (the error that ended it or null, its context).</summary>
        public Action<Exception, CreationContext> OnProjectEndRun;

        /// <summary>Stops any running project, then starts <paramref name="project"/>: initializes its scene and plays it.</summary>
        public FSTask StartProjectAsync(Project project)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }
            if (Project != null)
            {
                StopProject();
            }
            Status = RunnerStatus.Loading;
            try
            {
                Project = project;
                var global = new GlobalContext { root = project.scene };
                Context = new CreationContext(global);
                Object.context = Context;
                project.ChangeContext(Context);
                project.scene.Initialize();
                Context.Play();
                Status = RunnerStatus.Running;
                mHistory.Add("start " + project.name);
            }
            catch (Exception e)
            {
                Status = RunnerStatus.Failed;
                mHistory.Add("failed " + project.name + ": " + e.Message);
                OnProjectEndRun?.Invoke(e, Context);
                throw;
            }
            return FSTask.CompletedTask;
        }

        /// <summary>Stops the running project (if any).</summary>
        public void StopProject()
        {
            if (Project == null)
            {
                return;
            }
            var context = Context;
            context?.Stop();
            mHistory.Add("stop " + Project.name);
            Project = null;
            Status = RunnerStatus.Pending;
            OnProjectEndRun?.Invoke(null, context);
        }

        /// <summary>
        /// Restarts at project <paramref name="toIndex"/> of the last solution opened through
        /// StartSolution (stopping <paramref name="from"/> first).
        /// </summary>
        public void FromTo(Project from, int toIndex, string fromName, string toName)
        {
            mHistory.Add("fromto " + (from?.name ?? string.Empty) + "->#" + toIndex);
            if (Project != null && Project == from)
            {
                StopProject();
            }
            if (mLastSolutionCommand != null && mLastSolution?.context != null)
            {
                StartSolution(mLastSolutionCommand, RunCreativeProjectParameter.FromContext(mLastSolution.context, toIndex)
                    .SetStartProgress(mLastSolution.startProgress).SetEndProgress(mLastSolution.endProgress));
            }
        }

        private string mLastSolutionCommand;
        private RunCreativeProjectParameter mLastSolution;

        /// <summary>Opens a project of a solution by sending <paramref name="commandName"/> with <paramref name="parameter"/>.</summary>
        public void StartSolution(string commandName, RunCreativeProjectParameter parameter)
        {
            Status = RunnerStatus.Loading;
            mLastSolutionCommand = commandName;
            mLastSolution = parameter;
            mHistory.Add("solution " + commandName + " #" + (parameter?.projectIndex ?? -1));
            VeryFacade.Instance.SendNotification(commandName, parameter);
        }

        /// <summary>Forgets the additive scene loaded for the project.</summary>
        public void UnloadAddtiveScene()
        {
            SceneLoader = null;
            SceneName = null;
        }
    }
}
