using System.Collections.Generic;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix.Proxies
{
    public partial class CourseProxy
    {
        /// <summary>Set when the learner switched the course's language; a new project is then made from the library one.</summary>
        public static bool LanguageChanged { get; set; }

        /// <summary>Whether the learner switched the course's language (<see cref="LanguageChanged"/>).</summary>
        public static bool HasChangeLanguage()
        {
            return LanguageChanged;
        }

        /// <summary>The learning proxy through which answers are uploaded.</summary>
        public MortonLearningProxy YieldingLearningProxy => _learningProxy;

        /// <summary>
        /// Downloads the data of every project side by side and gives the projects back in their
        /// order, each with its Result and Data. A project without a URL fails
        /// (ConnectionError). With <paramref name="waitAll"/> false the call still waits for all;
        /// the flag only says the caller needs every answer.
        /// </summary>
        public async FSTask<List<kProject>> FetchProjectsParallelly(List<kProject> projects, bool waitAll)
        {
            var tasks = new List<FSTask<WebGetResponse>>();
            foreach (kProject project in projects)
            {
                tasks.Add(AppModule.WebRequest.GetAsync(project.DataUrl).Response);
            }
            WebGetResponse[] answers = await FSTask.WhenAll(tasks);
            for (int i = 0; i < projects.Count; i++)
            {
                projects[i].Result = answers[i].Result;
                projects[i].Data = answers[i].Result == UnityWebRequest.Result.Success ? answers[i].Data : null;
            }
            return projects;
        }
    }
}
