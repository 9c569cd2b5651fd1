/*
 * Holds one rich-text fragment, its content and type, read from config and written back as a JSON
 * object.
 */
using LitJson;

namespace Dravilix.Morton3D.Player.Config
{
    /** 富文本 */
    public class DetailDescriptionRichText
    {
        /** 内容 */
        public string content;

        /** 内容类型 */
        public string type;

        public DetailDescriptionRichText() { }

        public DetailDescriptionRichText(IConfig config)
        {
            // A null config leaves both fields null.
            if (config != null)
            {
                // Both keys are required here; a missing one throws, while a null value reads as
                // an empty string.
                this.content = config.ReadString("content");
                this.type = config.ReadString("type");
            }
        }

        public JsonData ToJson() {
            JsonData data = new JsonData();
            data["content"] = content;
            data["type"] = type;
            return data;
        }
    }
}
