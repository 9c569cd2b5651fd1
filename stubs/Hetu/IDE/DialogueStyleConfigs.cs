// Stand-in for the block IDE's Hetu.IDE.DialogueStyleConfigs (the block IDE is not here): the
// table of dialogue styles, used as a singleton.
using System.Collections.Generic;

namespace Hetu.IDE
{
    /// <summary>The dialogue styles by name; a style added again replaces the old one.</summary>
    public class DialogueStyleConfigs
    {
        private readonly Dictionary<string, DialogueStyleConfig> mStyles = new Dictionary<string, DialogueStyleConfig>();

        /// <summary>Adds or replaces a style.</summary>
        public void AddStyle(DialogueStyleConfig config)
        {
            if (config?.name != null)
            {
                mStyles[config.name] = config;
            }
        }
    }
}
