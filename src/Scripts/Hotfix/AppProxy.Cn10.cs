using LitJson;
using Scripts.Application;
using ScratchIDE.Proxy;

namespace Scripts.Hotfix
{
    /// <summary>What the C++ IDE's registration asks of the app: the user type, forwarded commands, hardware state.</summary>
    public partial class AppProxy
    {
        /// <summary>The logged-in user's type as text (Formal when nobody is logged in).</summary>
        public string SelectedUserTypeString
        {
            get { return (UserInfo != null ? UserInfo.userType : UserType.Formal).ToString(); }
        }

        /// <summary>
        /// Sends the command <paramref name="command"/> on: no arguments send no body, one argument is the
        /// body, more go as an array. An empty name sends nothing.
        /// </summary>
        public void CommandForward(string command, params object[] args)
        {
            if (string.IsNullOrEmpty(command))
            {
                return;
            }
            object body = null;
            if (args != null && args.Length == 1)
            {
                body = args[0];
            }
            else if (args != null && args.Length > 1)
            {
                body = args;
            }
            SendNotification(command, body);
        }

        /// <summary>
        /// As <see cref="BuildTrackU3DData(string, string, int)"/>, with a flag that the event marks a
        /// start (kept in the event's properties as "is_start").
        /// </summary>
        public JsonData BuildTrackU3DData(string eventType, string eventInfo, int res, bool isStart)
        {
            JsonData eventList = BuildTrackU3DData(eventType, eventInfo, res);
            eventList[0]["is_start"] = isStart;
            return eventList;
        }

        /// <summary>Has the page the user came from (the chapter list) reload.</summary>
        public void RefreshCurrentPage()
        {
            SendNotification(HotEvents.EVT_REFRESH_CHAPTER_LIST);
        }

        /// <summary>Whether a hardware board is there to connect to (the manager exists).</summary>
        public bool IsHardwareAvailable()
        {
            return HardwareManager.Instance != null;
        }

        /// <summary>Whether a hardware board is connected now.</summary>
        public bool IsActive()
        {
            return HardwareManager.Instance != null && HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Connected;
        }
    }
}
