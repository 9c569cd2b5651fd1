/*
 * Provides one lazily created NativeViewController, shared through Instance, plus a separate
 * NativeViewDragLine type, as the calls for native chat, prompt, drag-line and connect-mic views.
 * Every void method here has an empty body, so calls return at once without effect. The query
 * methods answer with fixed values: CheckAuth returns 1, and IsPhoneCallOngoing and
 * IsPromptViewShow return false.
 */
namespace Scripts.Hotfix
{
public class NativeViewController
{
    const string TAG = "[NativeViewController]";

    /// <summary>
    /// Error codes 101 to 103 stand for no device, failed init and missing authorization.
    /// HandleError takes such a code.
    /// </summary>
    public const int ErrorCode_HAVE_NO_DEVICE = 101;

    public const int ErrorCode_INIT_FAIL = 102;

    public const int ErrorCode_NO_AUTH = 103;

    private bool isAuth = false;

    private static NativeViewController _instance;
    public static NativeViewController Instance
    {
        get
        {
            // Created on the first read of Instance and returned unchanged afterwards.
            return _instance != null ? _instance : (_instance = new NativeViewController());
        }
    }

    public void CreateChatView(int x, int y, System.Action onCurrentCode = null, string viewType = "chatView")
	{}

    public void SetIMChatDraggable(bool draggable)
    {}

    public void ShowIMGuide()
    {}

    public void SetChatViewVisible(bool visible)
	{}    

    public void SetPosition(int x, int y)
	{}

    public void ChatViewReceiveMsg(string msg)
	{}

    public void CloseIMView()
    {}

    public static void ShowNativeViewToast(string msg)
	{}

    private void CheckChatPermission(string msg)
	{}

    /// <summary>
    /// Reports authorization as the fixed value 1.
    /// </summary>
    private int CheckAuth()
    {
        return 1;
    }

    private void HandleError(int errCode)
    {}

    private void StartGetAuth()
    {}

    public void DestroyChatView()
	{}

    public void SetChatViewData(string data)
	{}

    public void UpdateOnlineStatus(bool isOnline)
	{}

    //-------------- 连麦相关start --------------
    public void NotifyCurrentCode(string code)
	{}

    public void SetInterphoneStatus( bool isOn )
	{ }

    public void RequestNativeSnapshot()
    {}

    float _connectMicBeginTime = -1;
    bool _hasConnectMicScreenShot = false;
    /// <summary>
    /// Returns false, so callers always see no ongoing call.
    /// </summary>
    public bool IsPhoneCallOngoing()
    {
        return false;
    }
    public void OnConnectMicJoined()
    {}

    public void OnConnectMicHangup()
    {}

    public void OnUpdate()
    {}
    //-------------- 连麦相关end --------------

    public void SetGlobalConfigListener(System.Action<string, string> trackEventAction, System.Action<string> mediaStart, System.Action<string> mediaStop)
    {}
    
    public void ShowMsgBox( string msg )
    { }

    public void Dispose()
    {}
    public void SetCommonHeaderToMobile(string jsonData){}
    public void InterruptMedia()
    {}

    public void HideAllNativeView()
    {}

    public void ResetAllNativeView()
    {}

    public void CreatePromptView(int x, int y, System.Action<string, string> callback, System.Action<string> showAction, System.Action<string> hideAction)
	{}

    /// <summary>
    /// Returns false, so the prompt view always reads as hidden.
    /// </summary>
    public bool IsPromptViewShow()
    {
        return false;
    }

    public void HidePromptView()
	{}

    public void ShowPromptView()
	{}

	public void SetPromptData(string data)
	{}

    public void SetNewPromptData(string data)
	{}

    public void DestroyPromptView()
	{}
}
/// <summary>
/// Has no shared instance; each caller creates its own, and every method returns without effect.
/// </summary>
public class NativeViewDragLine
{
    public void CreateDragLineView(int x, int y)
    { }

    public void SetDragLineViewListener(System.Action<string, string, int, int> OnTargetPostion)
    { }

    public void HideDragLineView()
    { }

    public void ShowDragLineView()
    { }

    public void SetDragLineData(string data)
    { }

    public void DestroyDragLineView()
    { }
}
}
