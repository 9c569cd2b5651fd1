// Stand-in for the block IDE's Hetu.IDE.CreativeProject (the block IDE is not here): a project of a
// creative (3D) lesson, saved as a JSON file.
using LitJson;

namespace Hetu.IDE
{
    /// <summary>A creative project: a project with a mode and a flag for whether it may be played.</summary>
    public class CreativeProject : Project
    {
        /// <summary>How the project is opened.</summary>
        public ProjectMode projectMode = ProjectMode.Coding;

        /// <summary>Whether the learner may play (run) the project.</summary>
        public bool playable = true;

        public override JsonData ToJson()
        {
            var data = base.ToJson();
            data["projectMode"] = projectMode.ToString();
            data["playable"] = playable;
            return data;
        }

        public override void FromJson(JsonData data)
        {
            base.FromJson(data);
            if (data.ContainsKey("projectMode") && System.Enum.TryParse((string)data["projectMode"], out ProjectMode mode))
            {
                projectMode = mode;
            }
            if (data.ContainsKey("playable") && data["playable"] != null && data["playable"].IsBoolean)
            {
                playable = (bool)data["playable"];
            }
        }

        /// <summary>Writes the project into a file (text and its MD5).</summary>
        public CreativeProjectFile ToJsonFile()
        {
            return CreativeProjectFile.FromText(ToJson().ToJson(), fileName);
        }
    }
}
