/*
 * Defines one choice option: its text, whether it is correct, an optional image and its alignment
 * in the option cell.
 */
using Dravilix.Morton3D.Player.Config;

namespace Dravilix.Morton3D.Player
{
    public class PBOptionDefine
    {
        public string uuid;
        public string content;
        public bool answer;
        public string optionUrl;
        public IOnlineRes image;    //提示的图片
        public HAlign hAlign;
        public VAlign vAlign;

        public PBOptionDefine(IConfig jsonConfig)
        {
            uuid = jsonConfig.ReadString("uuid", string.Empty);
            content = jsonConfig.ReadString("content", string.Empty);
            answer = jsonConfig.ReadBool("answer", false);
            optionUrl = jsonConfig.ReadString("optionUrl", string.Empty);
            // With an empty optionUrl the image stays null, which is why SetQuestionResDirName
            // checks it.
            if (!string.IsNullOrEmpty(optionUrl)) image = new OnlineRes(optionUrl); //有提示的图片就初始化
            var align = jsonConfig.ReadString("horizontalAlign", string.Empty);
            // A missing or unknown value such as "middle" falls back to Center. The vertical
            // switch below works the same way.
            hAlign = align switch
            {
                "left" => HAlign.Left,
                "center" => HAlign.Center,
                "right" => HAlign.Right,
                _ => HAlign.Center
            };
            align = jsonConfig.ReadString("verticalAlign", string.Empty);
            vAlign = align switch
            {
                "top" => VAlign.Top,
                "center" => VAlign.Center,
                "bottom" => VAlign.Bottom,
                _ => VAlign.Center
            };
        }

        /// <summary>
        /// Sets the directory name of the option image and does nothing when the option has no
        /// image.
        /// </summary>
        public void SetQuestionResDirName(string name)
        {
            if (image != null)
            {
                image.questionDirName = name;
            }
        }
    }
}
