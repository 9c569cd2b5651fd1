// Stand-in for the block IDE's Hetu.IDE.CreativeProjectRunContext (the block IDE is not here): a
// loaded solution and the working copies of its projects while a lesson runs.
using System;
using System.Collections.Generic;

namespace Hetu.IDE
{
    /// <summary>A loaded solution and the working copies of its projects.</summary>
    public class CreativeProjectRunContext : IDisposable
    {
        /// <summary>The file the solution came from.</summary>
        public readonly CreativeProjectFile file;

        /// <summary>The working mode ("1": as the web workspace).</summary>
        public string mode = string.Empty;

        /// <summary>Whether only the solution (not its projects) is needed.</summary>
        public bool solutionOnly;

        /// <summary>Whether the lesson's UI bundles were loaded.</summary>
        public bool bundleReady;

        /// <summary>The loaded solution (null until loaded).</summary>
        public CreativeSolution solution;

        /// <summary>The working copies of the projects.</summary>
        public List<CreativeProject> projectDatas = new List<CreativeProject>();

        /// <summary>The projects as first loaded.</summary>
        public List<CreativeProject> initProjectDats = new List<CreativeProject>();

        /// <summary>The kind of the projects.</summary>
        public ProjectType projectType = ProjectType.Creative;

        public CreativeProjectRunContext(CreativeProjectFile file)
        {
            this.file = file ?? new CreativeProjectFile();
        }

        /// <summary>A copy of <paramref name="other"/>: same solution, copies of its projects.</summary>
        public CreativeProjectRunContext(CreativeProjectRunContext other)
            : this(other.file)
        {
            mode = other.mode;
            solutionOnly = other.solutionOnly;
            bundleReady = other.bundleReady;
            solution = other.solution;
            projectType = other.projectType;
            foreach (var p in other.projectDatas)
            {
                projectDatas.Add((CreativeProject)p.Clone());
            }
            foreach (var p in other.initProjectDats)
            {
                initProjectDats.Add((CreativeProject)p.Clone());
            }
        }

        /// <summary>The working project at <paramref name="index"/>, or null.</summary>
        public CreativeProject this[int index] => index >= 0 && index < projectDatas.Count ? projectDatas[index] : null;

        /// <summary>Sets the kind of the projects.</summary>
        public void SetProjectType(ProjectType type)
        {
            projectType = type;
            Project.InitAs(type);
        }

        /// <summary>Whether the resource files differ from those of <paramref name="other"/>.</summary>
        public bool IsResourceChanged(CreativeProjectRunContext other)
        {
            var mine = solution?.ResourceMapToResourceNodes() ?? Array.Empty<ResourceNode>();
            var theirs = other?.solution?.ResourceMapToResourceNodes() ?? Array.Empty<ResourceNode>();
            if (mine.Length != theirs.Length)
            {
                return true;
            }
            var hashes = new HashSet<string>();
            foreach (var n in theirs)
            {
                hashes.Add(n.Hash ?? string.Empty);
            }
            foreach (var n in mine)
            {
                if (!hashes.Contains(n.Hash ?? string.Empty))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Drops the projects.</summary>
        public void Dispose()
        {
            projectDatas.Clear();
            initProjectDats.Clear();
        }
    }
}
