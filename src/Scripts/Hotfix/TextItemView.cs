/*
 * Renders a text chat message. The item is marked new while readStatus is 0, the rich text is
 * filled with the shared emoji map, and background clicks go to OnClick. The text first auto-sizes
 * in both directions, then switches to ellipsis if its rendered height exceeds maxHeight.
 */
using FairyGUI;

namespace Scripts.Hotfix
{
    public class TextItemView :  ItemViewBase
    {    
        public TextItemView(GComponent view,IMMessage msg) : base(view,msg)
        {
        }

        public override async void Render()
        {
            base.Render();
            TextMsgBody msgBody = _msg.msgBody as TextMsgBody;
            SetIsNew(_msg.readStatus == 0);
            GRichTextField textField = _viewCom.GetChild("msg").asRichTextField;
            textField.autoSize = AutoSizeType.Both;
            textField.emojies = IMMainView.emojiDic;
            textField.text = msgBody.content;
            GLoader chatBG = _viewCom.GetChild("chatBg").asLoader;
            // Clearing before adding keeps one handler when Render runs again on the same view.
            chatBG.onClick.Clear();
            chatBG.onClick.Add(async ()=>{
                OnClick();
            });
            // Checked after the text is set, so the measured height reflects the new content.
            if (textField.displayObject.height > textField.maxHeight)
            {
                textField.autoSize = AutoSizeType.Ellipsis;
            }
        }
    }
}
