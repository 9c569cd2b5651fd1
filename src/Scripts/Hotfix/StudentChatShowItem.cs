/*
 * One shared chat message drawn as a card on the stage. Refresh takes three positional arguments:
 * the ChatShowData, the ImageProvider shared by the layer, and a hover callback. It resolves
 * ChatInfo either straight from the data or, for masked entries, through the show-case chat data
 * by timestamp. Text content goes into two rich-text fields; image and quick messages go into a
 * GIF-style loader. Downloaded textures arrive through ImageResource.onUpdateTexture, which
 * Refresh subscribes to and OnExit unsubscribes from. Because items are pooled, every Refresh must
 * overwrite whatever a previous message left behind.
 */
using System;
using FairyGUI;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using System.Linq;
using VeryFS;
using Common;

namespace Scripts.Hotfix
{
    public class StudentChatShowItem : UIBase
    {
        [UIName]
        private Controller contentType;
        [UIName]
        private GLabel headIcon;
        [UIName]
        private GTextField nameTxt;
        [UIName]
        private GRichTextField contentTxt;
        [UIName]
        private GRichTextField contentTxt1;

        [UIName("gifItem.ready")]
        protected Controller ready;
        [UIName("gifItem.icon")]
        protected GLoader image;
        [UIName("gifItem.loop")]
        protected Transition loop;

        private ImageResource m_ImageResource;
        private ImageProvider m_ImageProvider;

        private AppProxy m_Proxy;
        private LiveDataShowCase m_ShowCaseData;

        private Action<StudentChatShowItem> m_HoverCallback;

        /// <summary>
        /// StudentChatShowLayer uses this as the unscaled card height for masked image and
        /// quick-message entries.
        /// </summary>
        public static int s_MaxHeight = 248;
        public static int s_MaxHeight1 = 140;
        public ImageResource ImageResource=>m_ImageResource;

        public ChatShowData Data { get; private set; }

        public ChatInfo ChatInfo { get; private set; }

        public override void OnCreate(GComponent component)
        {
            base.OnCreate(component);
            // Both text fields share the emoji dictionary, so emoji show the same whether or not
            // the text is truncated.
            contentTxt.emojies=IMMainView.emojiDic;
            contentTxt1.emojies=IMMainView.emojiDic;
            Component.onClick.Set(Clicked);
            Component.onRollOver.Set(OnHover);
        }

        public override void OnEnter(params object[] Datas)
        {
            base.OnEnter(Datas);
        }

        public override void OnExit()
        {
            base.OnExit();
            if (this.m_ImageResource != null)
            {
                this.m_ImageResource.onUpdateTexture -= HandleTextureUpdate;
            }
        }

        protected override void RegisterEvent()
        {
            base.RegisterEvent();
        }

        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();
        }

        public override void Refresh(params object[] Datas)
        {
            base.Refresh(Datas);

            m_Proxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            m_ShowCaseData = LivePlayerManager.Instance.GetLiveData<LiveDataShowCase>(MsgType.ChatShare);

            // Datas must hold at least three elements in this order, or indexing throws. A null
            // Data throws at IsMaskChat.
            Data = Datas[0] as ChatShowData;
            m_ImageProvider = Datas[1] as ImageProvider;
            m_HoverCallback = Datas[2] as Action<StudentChatShowItem>;
            // Clears the ChatInfo left over from a previous message on this pooled item.
            ChatInfo = null;
            if (Data.IsMaskChat())
            {
                // For masked entries the chat is looked up by the entry's timestamp. If none is
                // found, ChatInfo stays null and the name and content from any earlier use stay on
                // screen.
                ChatInfo = m_ShowCaseData.ChatData.GetChatInfo30SecondAgo(Data.timestamp);
                if (ChatInfo != null)
                {
                    AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                    // The show message for this entry's id is sent only when a chat was actually
                    // resolved.
                    appProxy.SendChatShowMsg(Data.id);
                }
            }
            else
            {
                ChatInfo = Data.chatInfo;
            }

            if(ChatInfo != null)
            {
                // An empty avatar leaves the current icon unchanged.
                if (string.IsNullOrEmpty(ChatInfo.avatar) == false)
                {
                    headIcon.icon = ChatInfo.avatar;
                }
                nameTxt.text = ChatInfo.fromName;
                RefreshContent(ChatInfo);
            }
        }

        private void RefreshContent(ChatInfo chatInfo)
        {
            if (chatInfo == null)
            {
                return;
            }
            // Image and quick messages use controller page 1; everything else is text on page 0.
            if (chatInfo.type == "image" || chatInfo.isQuickMsg)
            {
                contentType.selectedIndex = 1;
                RefreshImgContent(chatInfo);
            }
            else
            {
                contentType.selectedIndex = 0;
                // contentTxt is cut off with an ellipsis, while contentTxt1 grows to the full
                // height. CanShowTips compares their heights to tell whether the text was cut.
                contentTxt.autoSize = AutoSizeType.Ellipsis;
                contentTxt1.autoSize = AutoSizeType.Height;
                SetContent(contentTxt1,chatInfo);
                SetContent(contentTxt,chatInfo);
            }
        }

        private void SetContent(GRichTextField textField, ChatInfo chatInfo)
        {
            // UBB and HTML parsing are off and template variables are cleared, so the chat text is
            // shown literally, not as markup.
            textField.UBBEnabled = false;
            textField.HtmlDisabled = true;
            textField.templateVars = null;
            textField.text = chatInfo.text;
        }

        private void RefreshImgContent(ChatInfo chatInfo)
        {
            // A quick message is a texture in the "Main" package, named by the message text, so it
            // is ready at once. The parent's data tag records that the loader holds a package
            // asset.
            if (chatInfo.isQuickMsg)
            {
                ready.selectedIndex =1;
                image.texture =  null;
                image.texture = UIPackage.GetItemAsset("Main", chatInfo.text) as NTexture;
                image.parent.data = "quickMsg";
            }
            else
            {
                // A package texture left by a quick message is dropped. Otherwise
                // HandleTextureUpdate would Reload the shared package NTexture in place instead of
                // creating a new one.
                if (image.parent.data!=null && image.parent.data.Equals("quickMsg"))
                {
                    image.parent.data = "";
                    image.texture = null;
                }
                ready.selectedIndex = 0;
                // The loading transition plays with -1 repeats, so it loops until
                // HandleTextureUpdate stops it.
                loop?.Play(-1, 0, null);
                m_ImageResource = m_ImageProvider.RequireImage(chatInfo.text);
                m_ImageResource.onUpdateTexture += HandleTextureUpdate;
                m_ImageResource.Touch();
                // The Contains check keeps the loader from being registered twice when the same
                // resource is required again.
                if (!m_ImageResource.RefObjects.Contains(image))
                    m_ImageResource.RefObjects.Add(image);
            }
        }

        /// <summary>
        /// The first texture is wrapped in a new NTexture with DestroyMethod.None, so disposing the
        /// loader's texture does not destroy the Texture2D it was given. Later updates reload the
        /// existing NTexture in place.
        /// </summary>
        private void HandleTextureUpdate(Texture2D texture)
        {
            if (image.texture == null)
            {
                image.texture = new NTexture(texture);
                image.texture.destroyMethod = DestroyMethod.None;
            }
            else
            {
                image.texture.Reload(texture, null);
            }
            if (ready != null)
            {
                ready.selectedIndex = 1;
            }
            loop?.Stop();
        }

        bool CanShowTips()
        {
            // This is true only for text content whose full-height field is taller than the
            // ellipsis field, that is, when the visible text was cut off.
            return ChatInfo != null && ChatInfo.type != "image" && contentTxt1.height > contentTxt.height;
        }

        void Clicked()
        {

        }

        void OnHover()
        {

        }
    }
}
