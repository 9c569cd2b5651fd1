/*
 * One secondary stem item read from config: a type tag and its content, each empty when missing.
 * ProgramReadingTemplate uses the first item's content as the question title.
 */
using Dravilix.Morton3D.Player.Config;

namespace Dravilix.Morton3D.Player
{
    public class SubDescriptionRichText
    {
        public string type;
        public string content;

        public SubDescriptionRichText(IConfig jsonConfig)
        {
            type = jsonConfig.ReadString("type", string.Empty);
            content = jsonConfig.ReadString("content", string.Empty);
        }
    }
}
