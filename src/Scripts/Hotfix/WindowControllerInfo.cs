namespace Scripts.Hotfix
{
    /// <summary>Sent with AppConst.EventControllerInfo: the window kind and the AI plugin it uses.</summary>
    public class WindowControllerInfo
    {
        public WindowControllerInfo(WindowType windowType, AIItemInfo aiItemInfo)
        {
            this.windowType = windowType;
            this.aiItemInfo = aiItemInfo;
        }

        public WindowType windowType;
        public AIItemInfo aiItemInfo;
    }
}
