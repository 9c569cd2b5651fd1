/*
 * Drives a full-screen popup that shows a message box while a handler-driven submission runs, then
 * switches it to a success, fail or choice view as notifications arrive. OnRegister chooses what
 * to do from its first argument: an IPopupMortonWaitingHandler gets the wait view and is
 * submitted, the string "isUpLog" shows a log-upload prompt, and no arguments hides the window at
 * once. HandleNotification sends results to the ShowSubmit methods, and their buttons end the
 * session through Leave and Close. The handler field is the state these methods share: Close
 * clears it, and the delayed success path checks it before acting.
 */
namespace Scripts.Hotfix
{
using System ;
using VeryFS.Framework.Runtime ;
using VeryFS.Framework.Runtime.MVC ;
using VeryFS.Utilities ;
using VeryFS.Utilities.Async ;
using FairyGUI ;
using PureMVC . Interfaces ;

                                          
/// <summary>
/// Lookups by name must use the MediatorName string exactly as it is returned.
/// </summary>
[View ( "PopupMortonWaiting.Morton" , ViewType . Popup )]
public class PopupMortonWaitingMediator : VeryMediator
{
    public override string MediatorName => "PopupMortonMessageMediator" ;

    /// <summary>
    /// Every Window call assumes ViewComponent is a PopupWindow; otherwise the cast gives null and
    /// the call throws.
    /// </summary>
    private PopupWindow     Window => ViewComponent as PopupWindow ;

    private GComponent      _msgbox ;
    private Controller      _msgboxMode ;
    private GButton         _msgboxBtnOK ;
    private GButton         _msgboxBtnClose ;

    /// <summary>
    /// Holds the current session and is null when none is running. The ShowSubmit methods and
    /// button actions use it without a check, so they assume it is set.
    /// </summary>
    private IPopupMortonWaitingHandler _handler ;

    /// <summary>
    /// True once a success, fail or choose view is shown, and false while waiting. Pause and resume
    /// refresh the wait prompt only while it is false.
    /// </summary>
    private bool _hasResult ;

    public override void OnCreate ( )
    {
        Window . MakeFullScreen ( ) ;

        GComponent contentPane = Window . contentPane ;

        _msgbox = contentPane . GetChild ( "msgbox" ) . asCom ;
        _msgboxMode = _msgbox . GetController ( "mode" ) ;

        _msgbox . visible = false ;
        // A click anywhere on the box ends the session as a success, but only while a handler is
        // set and its CloseOnClick is true; otherwise the click is ignored.
        _msgbox . onClick . Add ( ( ) => {
                                      if ( _handler != null && _handler . CloseOnClick )
                                      {
                                          _handler . Leave ( IPopupMortonWaitingHandler . LeaveStatus . Success ) ;
                                          Close ( ) ;
                                      }
                                  } ) ;

        _msgboxBtnOK = _msgbox . GetChild ( "okButton" ) . asButton ;
        _msgboxBtnClose = _msgbox . GetChild ( "closeButton" ) . asButton ;

    }

    public override void OnRegister ( object [ ] args )
    {
        // Reset on each registration so that state from an earlier showing of this mediator does
        // not carry over.
        _hasResult = false ;

        _handler = null ;

        if ( args . Length > 0 )
        {

            if ( args [ 0 ] is IPopupMortonWaitingHandler )
            {
                _handler = args [ 0 ] as IPopupMortonWaitingHandler ;
                // The wait view is filled in before Submit, so the prompt is already showing when
                // the submission starts; the outcome arrives later as a notification.
                ShowWait ( ) ;
                _handler . Submit ( ) ;

            }
            else
            {
                // Any string other than "isUpLog", or an argument of another type, leads to no
                // further action here.
                string str = args [ 0 ] as string ;
                if ( str != null )
                {
                    switch ( str )
                    {
                        case "isUpLog" :
                            isUploadLog = true ;
                            ShowUpLog ( ) ;
                            break ;
                    }
                }

            }
        }
        else
        {
            // With no arguments there is nothing to wait for, so the window is hidden at once.
            Window . Hide ( ) ;
        }
    }

    private static readonly string[ ] NotificationInterests =
        {
            "EVENT_MORTON_WAITING_SUCCESS" ,
            "EVENT_MORTON_WAITING_FAIL" ,
            "EVENT_MORTON_WAITING_CHOOSE" ,
            "APP_RESUME" ,
            "APP_PAUSE" ,
            "EVENT_UPLOGFAIL" ,
            "EVENT_UPLOGSUSUCCESS" ,
        } ;

    public override string [ ] ListNotificationInterests ( )
    {
        return NotificationInterests ;
    }

    public override void HandleNotification ( INotification notification )
    {
        HotLog . Trace ( "{0}.HandleNotification()" , MediatorName ) ;

        switch ( notification . Name )
        {
            case "EVENT_MORTON_WAITING_SUCCESS" :
                ShowSubmitSuccess ( ) ;
                break ;

            case "EVENT_MORTON_WAITING_FAIL" :
                ShowSubmitFail ( ) ;
                break ;

            case "EVENT_MORTON_WAITING_CHOOSE" :
                ShowSubmitChoose ( ) ;
                break ;

            // APP_PAUSE falls through to APP_RESUME. Either one shows the wait prompt again, but
            // only when no result has arrived, a handler is set, its TextChangeWhenPause is true
            // and no log upload is running.
            case "APP_PAUSE" :

            case "APP_RESUME" :
                if ( false == _hasResult && _handler != null && _handler . TextChangeWhenPause && false == isUploadLog )
                {
                    ShowWait ( ) ;
                }
                break ;

            // Upload outcomes show a hint and hide the window without touching the handler.
            case "EVENT_UPLOGFAIL" :
                Facade . ShowHint ( "upload log fail" , false ) ;
                Window . Hide ( ) ;
                break ;

            case "EVENT_UPLOGSUSUCCESS" :
                Facade . ShowHint ( "upload log success" , false ) ;
                Window . Hide ( ) ;
                break ;

        }
    }

    /// <summary>
    /// Close button of the fail view: reports Fail to the handler and ends the session.
    /// </summary>
    private void CloseWhenFail ( )
    {
        _handler . Leave ( IPopupMortonWaitingHandler . LeaveStatus . Fail ) ;
        Close ( ) ;
    }

    /// <summary>
    /// OK button of the fail view retries. It returns to the wait view, which clears _hasResult,
    /// and submits again with the same handler, so the next result notification is handled as
    /// before.
    /// </summary>
    private void OkWhenFail ( )
    {
        ShowWait ( ) ;
        _handler . Submit ( ) ;
    }

    private void CloseWhenChoose ( )
    {
        _handler . Leave ( IPopupMortonWaitingHandler . LeaveStatus . ChooseClose ) ;
        Close ( ) ;
    }

    private void OkWhenChoose ( )
    {
        _handler . Leave ( IPopupMortonWaitingHandler . LeaveStatus . ChooseOk ) ;
        Close ( ) ;
    }

    /// <summary>
    /// Mode index 0 is the wait layout; ShowUpLog uses the same layout with fixed text.
    /// </summary>
    private void ShowWait ( )
    {
        _hasResult = false ;

        _msgbox . visible = true ;

        _msgboxMode . SetSelectedIndex ( 0 ) ;

        _msgbox . GetChild ( "prompt" ) . asTextField . text = _handler . TextWaiting ;
        _msgbox . GetChild ( "prompt" ) . asTextField . align = AlignType . Center ;
    }

    /// <summary>
    /// Sets neither _handler nor _hasResult. isUploadLog, set just before this call, keeps the
    /// pause and resume branch from replacing this text.
    /// </summary>
    private void ShowUpLog ( )
    {
        _msgbox . visible = true ;

        _msgboxMode . SetSelectedIndex ( 0 ) ;

        _msgbox . GetChild ( "prompt" ) . asTextField . text = "log upload..." ;
        _msgbox . GetChild ( "prompt" ) . asTextField . align = AlignType . Center ;
    }

    /// <summary>
    /// async void: after the optional delay it leaves only if the same handler is still set, so a
    /// Close during the wait ends it quietly.
    /// </summary>
    private async void ShowSubmitSuccess ( )
    {
        _hasResult = true ;

        _msgbox . visible = true ;

        _msgboxMode . SetSelectedIndex ( 1 ) ;

        _msgbox . GetChild ( "prompt" ) . asTextField . text = _handler . TextSuccess ;
        _msgbox . GetChild ( "prompt" ) . asTextField . align = AlignType . Center ;

        IPopupMortonWaitingHandler handler = _handler ;
        if ( handler . SuccessDelay > 0 ) await FSTask . Delay ( handler . SuccessDelay ) ;

        if ( _handler != handler ) return ;

        _handler . Leave ( IPopupMortonWaitingHandler . LeaveStatus . Success ) ;
        // Hides only the window; unlike Close, it leaves _handler set and the box visible.
        Window . Hide ( ) ;
    }

    private void ShowSubmitChoose ( )
    {
        _hasResult = true ;

        _msgbox . visible = true ;

        // Index 5 is the choice layout, where the two buttons report ChooseClose or ChooseOk.
        _msgboxMode . SetSelectedIndex ( 5 ) ;

        // Clear runs before Add so that each button has exactly one listener, even after the fail
        // or choose view has been shown several times.
        _msgboxBtnClose . onClick . Clear ( ) ;
        _msgboxBtnClose . onClick . Add ( CloseWhenChoose ) ;
        _msgboxBtnClose . text = _handler . TextChooseClose ;

        _msgboxBtnOK . onClick . Clear ( ) ;
        _msgboxBtnOK . onClick . Add ( OkWhenChoose ) ;
        _msgboxBtnOK . text = _handler . TextChooseOK ;


        _msgbox . GetChild ( "prompt" ) . asTextField . text = _handler . TextChoose ;
        _msgbox . GetChild ( "prompt" ) . asTextField . align = AlignType . Center ;
    }

    private void ShowSubmitFail ( )
    {

        _hasResult = true ;

        _msgbox . visible = true ;

        // Index 2 is the fail layout, which also fills the tips field.
        _msgboxMode . SetSelectedIndex ( 2 ) ;

        _msgboxBtnClose . onClick . Clear ( ) ;
        _msgboxBtnClose . onClick . Add ( CloseWhenFail ) ;
        _msgboxBtnClose . text = _handler . TextFailClose ;

        _msgboxBtnOK . onClick . Clear ( ) ;
        _msgboxBtnOK . onClick . Add ( OkWhenFail ) ;
        _msgboxBtnOK . text = _handler . TextFailOK ;


        _msgbox . GetChild ( "prompt" ) . asTextField . text = _handler . TextFail ;
        _msgbox . GetChild ( "prompt" ) . asTextField . align = AlignType . Center ;
        _msgbox . GetChild ( "tips" ) . asTextField . text = _handler . TextTips ;
        _msgbox . GetChild ( "tips" ) . asTextField . align = AlignType . Center ;
    }

    /// <summary>
    /// Ends a session. Clearing _handler first makes a pending delayed success return without
    /// calling Leave, and makes clicks on the box do nothing.
    /// </summary>
    private void Close ( )
    {
        _handler = null ;

        _msgbox . visible = false ;
        Window . Hide ( ) ;
    }

    /// <summary>
    /// Set by the "isUpLog" argument; it blocks the wait refresh on pause and resume.
    /// </summary>
    bool isUploadLog = false ;

}
}                                         
