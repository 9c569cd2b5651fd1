/*
 * Edits the signed-in user's profile: nickname, real name, gender, birthday and avatar. OnRegister
 * copies the proxy's user into the controls and into tempUserInfo, and builds the year, month and
 * day combo boxes, clamping them to today. Each edit runs OnSettingsChanged, which rereads the
 * birthday and recomputes the empty-field tips and whether Save is enabled. Save sends
 * tempUserInfo through the proxy and copies the values into nowUser on success. The
 * EVENT_SAVEUSER_RESULT notification then shows the outcome and may navigate to the main page.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using LitJson;
using PureMVC.Interfaces;
using SensorsAnalytics;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("UserProfile.Main")]
    public class UserProfileMediator : BaseViewMediator
    {
        /// <summary>
        /// Set from mProxy.UserInfo in OnRegister. CheckInfo compares the controls against it to
        /// detect changes, and SaveUserInfo writes the saved values into it.
        /// </summary>
        public User nowUser;
        private GComponent sex;
        protected GComboBox year;
        protected GComboBox month;
        protected GComboBox day;
        private GTextField phone;
        private GTextField uid;
        private GTextInput nickname;
        private GTextInput realname;
        /// <summary>
        /// Holds the nickname, real-name, sex and birth tips in that order. Save goes ahead only
        /// when none of them is visible.
        /// </summary>
        private List<GComponent> tipsList = new List<GComponent>();
        /// <summary>
        /// Pending values built from the controls; this is what SaveUserData receives.
        /// </summary>
        protected EditableUserInfo tempUserInfo = new EditableUserInfo();
        /// <summary>
        /// The stored birthday, but never earlier than 1990-01-01. Used to choose the month and day
        /// titles when their lists are rebuilt.
        /// </summary>
        private DateTime nowBirthday;
        private GButton saveBtn;
        private GLabel head;
        private GComponent nullNickName;
        private GComponent nullRealName;
        private GComponent nullSex;
        private GComponent  nullBirth;
        protected GButton btnBack;

        protected bool IsMobile => UnityEngine.Application.isMobilePlatform;
        /// <summary>
        /// Set from args[0] in SetForcePage. When true, the back button is disabled and a
        /// successful save navigates to the main page.
        /// </summary>
        private bool isForce;
        /// <summary>
        /// Placeholder title shown in all three date boxes when the user has no birthday. Parsing
        /// code swaps it for 1990 (year) or 1 (month, day).
        /// </summary>
        private string tips = "请选择";
        private Controller uiCtrl;
        public override string MediatorName => "UserProfileMediator";

        /// <summary>
        /// Window name opened for avatar picking; subclasses may override it.
        /// </summary>
        protected virtual string openSetBoxViewName => "PopupSetHeadBox.Main";

        private static readonly string[] notificationInterests = new string[]
            {"EVENT_SAVEUSER_RESULT"};

        /// <summary>
        /// Read from args[1]. OnRemove uses it once to decide whether to navigate to the main page,
        /// then clears it.
        /// </summary>
        private bool skip = false;
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            base.OnCreate();
            mProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            // The "base" background label is optional; the back button is only found and wired
            // when it exists.
            var bg = ViewComponent.GetChild("base")?.asLabel;
            if (bg != null)
            {

                bg.icon = AppModule.GetClassCenterBackgroundUrl();
                btnBack = bg.GetChild("btnNavBack").asCom.asButton;
                btnBack.onClick.Set(OnClose);
            }

           

            nickname = ViewComponent.GetChild("nickname").asTextInput;
            realname = ViewComponent.GetChild("realname").asTextInput;
            head = ViewComponent.GetChild("headIcon").asLabel;
            sex = ViewComponent.GetChild("sex").asCom;
            year = ViewComponent.GetChild("year").asComboBox;
            day = ViewComponent.GetChild("day").asComboBox;
            month = ViewComponent.GetChild("month").asComboBox;
            phone = ViewComponent.GetChild("phoneNumTxt").asTextField;

            uid = ViewComponent.GetChild("uidTxt").asRichTextField;
            // In testing builds, double-clicking the user id copies it to the system clipboard.
            if (AppDefines.IsTesting)
            {
                uid.touchable = true;
                uid.onClick.Set((EventContext context) =>
                {
                    if (context != null)
                    {
                        if (context.inputEvent.isDoubleClick)
                        {
                            GUIUtility.systemCopyBuffer = uid.text;
                        }
                    }
                });
            }

            sex.onClick.Add(SexChanged);
            realname.onChanged.Add(OnSettingsChanged);
            nickname.onChanged.Add(OnSettingsChanged);
            nickname.promptText = I18NEx.Str("nickname_tips");
            realname.promptText = I18NEx.Str("realname_tips");

            var headSet = ViewComponent.GetChild("btnSetHead").asButton;
            headSet.onClick.Add(OpenSetHeadBoxAsync);

            head.onClick.Set(OpenSetHeadBoxAsync);

            saveBtn = ViewComponent.GetChild("saveBtn").asButton;
            // Trims both names, then reruns CheckInfo so the tips match the trimmed text. This
            // check looks only at tip visibility.
            saveBtn.onClick.Add(() =>
            {
                nickname.text = nickname.text.TrimEnd().TrimStart();
                realname.text = realname.text.TrimEnd().TrimStart();
                CheckInfo();
                bool allValid = true;
                for (int i = 0; i < tipsList.Count; i++)
                {
                    if (tipsList[i].visible)
                    {
                        allValid = false;
                        break;
                    }
                }

                if (allValid)
                {
                    SaveUserInfo();
                    // Stays disabled until the result notification re-enables it for any code
                    // other than 1.
                    saveBtn.enabled = false;
                }
            });


            ViewComponent.GetChild("btnSettings").asButton.onClick.Add(() =>
            {
                var data = mProxy.BuildCommonTrackProperties(true);
                data["page"] = "userCenter";
                SensorsDataAPI.Track("u3d_settings_click", data);
                UIUtil.ShowSettingPanel();
            });


            nullNickName = ViewComponent.GetChild("NullNickName").asCom;
            nullRealName = ViewComponent.GetChild("NullRealName").asCom;
            nullSex = ViewComponent.GetChild("NullSex").asCom;
            nullBirth = ViewComponent.GetChild("NullBirth").asCom;
            // Child 1 of each tip component holds its localized message text.
            nullNickName.GetChildAt(1).text = I18NEx.Str("nullnickname");
            nullRealName.GetChildAt(1).text = I18NEx.Str("nullrealname");
            nullSex.GetChildAt(1).text = I18NEx.Str("nullsex");
            nullBirth.GetChildAt(1).text = I18NEx.Str("nullbirth");
            tipsList.Add(nullNickName);
            tipsList.Add(nullRealName);
            tipsList.Add(nullSex);
            tipsList.Add(nullBirth);
            // The "uiStyle" controller is optional: index 1 is the mobile layout and 0 the desktop
            // one.
            uiCtrl = ViewComponent.GetController("uiStyle");
            uiCtrl?.SetSelectedIndex(IsMobile ? 1 : 0);
            // Exposed so OpenSetHeadBoxAsync can pass it to the avatar popup; it is the same
            // "headIcon" child as head.
            HeadIcon = ViewComponent.GetChild("headIcon");
        }

        protected virtual void OnClose(EventContext context)
        {
            VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.NavigateBack();
        }

        protected virtual void SetTempBirth()
        {
            // Strips the year/month/day suffix before parsing. Example: "2005年" gives 2005, and
            // the placeholder gives 1990, 1 and 1. Any other non-numeric title makes int.Parse
            // throw.
            tempUserInfo.currentYear = int.Parse(year.title.Replace("年", "").Replace(tips, "1990"));
            tempUserInfo.currentMonth = int.Parse(month.title.Replace("月", "").Replace(tips, "1"));
            tempUserInfo.currentDay = int.Parse(day.title.Replace("日", "").Replace(tips, "1"));
        }

        private void SexChanged()
        {
            // The controller's selected index is cast directly to UserGender.
            tempUserInfo.currentGender =
                (UserGender) Enum.ToObject(typeof(UserGender), sex.GetController("sex").selectedIndex);
            OnSettingsChanged();
        }

        private void CheckInfo()
        {
            // nullBirth is not updated here, so it keeps the visibility OnRegister gave it.
            nullNickName.visible = string.IsNullOrEmpty(nickname.text);
            nullRealName.visible = string.IsNullOrEmpty(realname.text);
            // Sex index 2 counts as unset only on non-mobile platforms.
            nullSex.visible = !IsMobile && sex.GetController("sex").selectedIndex == 2;
            // The real-name box maps to nowUser.nickname and the nickname box to childNickname.
            var changed = nickname.text != nowUser.childNickname || realname.text != nowUser.nickname ||
                          tempUserInfo.ChildBirthday != nowUser.childBirthday ||
                          tempUserInfo.currentAvatar != nowUser.childAvatar ||
                          tempUserInfo.currentGender != nowUser.childGender;
            saveBtn.enabled = !nullNickName.visible && !nullRealName.visible && !nullSex.visible && changed;
            // Save also stays off while the year still shows the placeholder.
            saveBtn.enabled = saveBtn.enabled && !year.title.Contains(tips);
        }

        /// <summary>
        /// Runs when the year changes. Only a year equal to the current year limits the list: if
        /// the current month is 4, maxMonth is 5 and the items are 1月 to 4月; any other year gets 12
        /// months. The year title is parsed without placeholder replacement.
        /// </summary>
        private void ResetMonthComboBox()
        {
            var months = new List<string>();

            var maxMonth = int.Parse(year.title.Replace("年", "")) == DateTime.Now.Year
                ? DateTime.Now.Month + 1
                : 13;
            for (int i = 1; i < maxMonth; i++)
            {
                months.Add(i + "月");
            }

            month.items = months.ToArray();
            // Keeps the stored birthday's month, but pulls it back to the current month if it
            // would lie in the future.
            if (int.Parse(year.title.Replace("年", "")) == DateTime.Now.Year && nowBirthday.Month > DateTime.Now.Month)
                month.title = DateTime.Now.Month.ToString() + "月";
            else
                month.title = nowBirthday.Month + "月";
        }

        /// <summary>
        /// Runs after year or month changes and once from OnRegister. For the current year and
        /// month it lists days 1 to today; otherwise it lists every day of that month.
        /// </summary>
        private void ResetDayComboBox()
        {
            var days = new List<string>();
            if (int.Parse(year.title.Replace("年", "").Replace(tips, "1990")) == DateTime.Now.Year &&
                int.Parse(month.title.Replace("月", "")) == DateTime.Now.Month)
            {
                for (int i = 1; i <= DateTime.Now.Day; i++)
                    days.Add(i + "日");
                day.items = days.ToArray();
                if (nowBirthday.Day <= DateTime.Now.Day)
                    day.title = nowBirthday.Day + "日";
                else
                    day.title = DateTime.Now.Day + "日";
            }
            else
            {
                for (int i = 1;
                    i < DateTime.DaysInMonth(
                        int.Parse(year.title.Replace("年", "").Replace(tips, "1990")),
                        int.Parse(month.title.Replace("月", "").Replace(tips, "1"))) + 1;
                    i++)
                {
                    days.Add(i + "日");
                }

                day.items = days.ToArray();
                if (int.Parse(year.title.Replace("年", "").Replace(tips, "1990")) == DateTime.Now.Year &&
                    int.Parse(month.title.Replace("月", "").Replace(tips, "1")) == DateTime.Now.Month &&
                    nowBirthday.Day > DateTime.Now.Day)
                    day.title = DateTime.Now.Day.ToString() + "日";
                else
                    day.title = Math.Min(nowBirthday.Day, days.Count).ToString() + "日";
            }
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        /// <summary>
        /// Body carries the result code and Type carries the server message. Code 1 is success; -1
        /// shows an error box with the message appended; 2 shows the message as a hint.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification({1})", MediatorName, notification.Name);
            int code;
            string msg;
            switch (notification.Name)
            {
                case "EVENT_SAVEUSER_RESULT":
                    code = (int) notification.Body;
                    msg = notification.Type;
                    // Save is re-enabled for every code except success, so the user can retry.
                    saveBtn.enabled = code != 1;

                    if (code == 1)
                    {
                        Dictionary<string, object> data = new Dictionary<string, object>();
                        data["page_name"] = "个人中心";
                        data["refer_name"] = "首页";
                        data["block_name"] = "修改个人资料";
                        data["element_name"] = "保存按钮";
                        data["status"] = "true";
                        mProxy.FillCommonTrackProperties(data);
                        SensorsAnalytics.SensorsDataAPI.Track("request_service", data);
                        
                        Facade.ShowHint(I18NEx.Str("SaveSuccess"));
                        //强弹页之前单独弹窗用返回
                        if (isForce || IsMobile)
                        {
                            UIUtil.NavigateMain();
                        }
                    }
                    else if (code == -1)
                    {
                        UIModule.MsgBox(I18NEx.Str("Error"),
                            I18NEx.Str("SaveFailed") + msg);
                    }
                    else if (code == 2)
                    {
                        Facade.ShowHint(msg);
                    }

                    break;
                default:
                    HotLog.LogTrack("{0}:unhandle event {1}", MediatorName, notification.Name);
                    break;
            }
        }

        /// <summary>
        /// args[0] must be a bool, because the cast throws on anything else. args[1] is parsed from
        /// its string form, so both true and "true" set skip; a failed parse sets skip to false.
        /// </summary>
        private void SetForcePage(object[] args)
        {
            if (args != null)
            {
                    bool isForce = (bool) args[0];
                    btnBack.enabled = !isForce;
                    this.isForce = isForce;
                    if (args.Length > 1)
                    {
                      bool.TryParse( args[1].ToString(),out skip);
                    }
            }
            else
            {
                this.isForce = false;
                btnBack.enabled = true;
            }
           
        }

        /// <summary>
        /// Steps run in this order: hide the tips, apply the force flags, disable Save, then fill
        /// every control and tempUserInfo from the proxy's current user.
        /// </summary>
        public override async void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            base.OnRegister(args);
            tipsList.ForEach(i => i.visible = false);
            SetForcePage(args);
            saveBtn.enabled = false;
            nowUser = mProxy.UserInfo;
            nickname.text = nowUser.childNickname;
            tempUserInfo.currentNickname = nowUser.childNickname;
            realname.text = nowUser.nickname;
            tempUserInfo.currentRawName = nowUser.nickname;

            sex.GetController("sex").SetSelectedIndex((int) nowUser.childGender);
            tempUserInfo.currentGender = nowUser.childGender;

            // childBirthday counts milliseconds from local 1970-01-01. Example: 0 gives
            // 1970-01-01, which is earlier than the default, so nowBirthday becomes 1990-01-01.
            DateTime birthdayDT = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);


            var defaultBirthday = new DateTime(1990, 1, 1, 0, 0, 0, DateTimeKind.Local);
            var infoBirthday = birthdayDT.AddMilliseconds(nowUser.childBirthday);
            nowBirthday = infoBirthday.CompareTo(defaultBirthday) > 0 ? infoBirthday : defaultBirthday;
            tempUserInfo.currentYear = nowBirthday.Year;
            tempUserInfo.currentMonth = nowBirthday.Month;
            tempUserInfo.currentDay = nowBirthday.Day;

            year.itemList.Clear();

            // Years run from 1990 up to and including the current year, matching the 1990 floor on
            // nowBirthday.
            for (int i = 1990; i <= DateTime.Now.Year; i++)
            {
                year.itemList.Add(i + "年");
            }

            year.title = nowBirthday.Year + "年";
            // These handlers are added with Add on every registration, while month.onChanged is
            // reset with Set.
            year.onChanged.Add(ResetMonthComboBox);
            year.onChanged.Add(ResetDayComboBox);
            year.onChanged.Add(OnSettingsChanged);

            int nowYear = 1990;
            int.TryParse(year.title.Replace("年", ""), out nowYear);
            // Same month limit as ResetMonthComboBox: the current year lists only the months up to
            // now.
            var maxMonth = nowYear == DateTime.Now.Year ? DateTime.Now.Month + 1 : 13;

            month.itemList.Clear();
            for (int i = 1; i < maxMonth; i++)
            {
                month.itemList.Add(i + "月");
            }

            month.title = nowBirthday.Month + "月";
            month.onChanged.Set(ResetDayComboBox);
            month.onChanged.Add(OnSettingsChanged);
            ResetDayComboBox();
            day.onChanged.Add(OnSettingsChanged);

            // Phone display prefers the last login phone, then the user's phone number, then the
            // account name.
            string phoneNumber = mProxy.LastLoginPhone;
            if (!string.IsNullOrEmpty(phoneNumber))
            {
                phone.text = phoneNumber;
            }
            else
            {
                phone.text = string.IsNullOrEmpty(nowUser.phoneNumber) ? nowUser.account : nowUser.phoneNumber;
            }

            uid.text = nowUser.id.ToString();

          

            Dictionary<string, object> data = new Dictionary<string, object>();
            data["page_name"] = "个人中心";
            data["refer_name"] = "首页";
            mProxy.FillCommonTrackProperties(data);
            SensorsAnalytics.SensorsDataAPI.Track("page_show", data);
            // With no stored birthday all three boxes show the placeholder. CheckInfo keeps Save
            // off until a year is picked, and SetTempBirth reads the placeholders as 1990/1/1.
            if (nowUser.childBirthday == 0)
            {
                year.title = tips;
                month.title = tips;
                day.title = tips;
            }
         

            // The avatar URL list is requested only on this instance's first registration; the
            // rest of the method runs after the request completes.
            if (!isInit)
            {
                isInit = true;
                await mProxy.RequestHeadUrlList();
            }

            if (!string.IsNullOrEmpty(mProxy.UserInfo.childAvatar))
            {
                head.icon = mProxy.UserInfo.childAvatar;
            }
            else
            {
                head.icon = mProxy.DefaultHeadIcon;
            }

            // This is the baseline avatar that CheckInfo compares against nowUser.childAvatar.
            tempUserInfo.currentAvatar = head.icon;
        }

        protected GObject HeadIcon { get; set; }
        private bool isInit;

        /// <summary>
        /// SetTempBirth must run first so CheckInfo compares the current combo values.
        /// </summary>
        protected void OnSettingsChanged()
        {
            SetTempBirth();
            CheckInfo();
        }


        /// <summary>
        /// 退出登录
        /// </summary>
        private async void LogOut()
        {
            System.Collections.Generic.Dictionary<string, object> data =
                new System.Collections.Generic.Dictionary<string, object>();
            data["page_name"] = "个人中心";
            data["refer_name"] = "首页";
            data["block_name"] = "退出登录";
            data["element_name"] = "退出登录按钮";
            mProxy.FillCommonTrackProperties(data);
            VeryFacade.Instance.SendNotification("element_click", data);
            var ret = await UIModule.MsgBox(I18NEx.Str("Logout"), I18NEx.Str("LogoutMsg"), MsgBoxType.YesNo, "logout");
            if (ret == 1)
            {
                data = new System.Collections.Generic.Dictionary<string, object>();
                data["page_name"] = "个人中心";
                data["refer_name"] = "首页";
                data["block_name"] = "退出账号";
                data["element_name"] = "退出账号";
                data["status"] = "true";
                mProxy.FillCommonTrackProperties(data);
                SensorsAnalytics.SensorsDataAPI.Track("request_service", data);
                mProxy.Logout();
                UIUtil.NavigateLogin();
            }
        }

        /// <summary>
        /// Records the click and opens the avatar popup only when the proxy has URLs, passing the
        /// head object and the list. Once the awaited call returns, head.icon is copied into
        /// tempUserInfo and the checks rerun.
        /// </summary>
        private async void OpenSetHeadBoxAsync()
        {
            System.Collections.Generic.Dictionary<string, object> data =
                new System.Collections.Generic.Dictionary<string, object>();
            data["page_name"] = "个人中心";
            data["refer_name"] = "首页";
            data["block_name"] = "修改头像";
            data["element_name"] = "修改头像按钮";
            mProxy.FillCommonTrackProperties(data);
            SensorsAnalytics.SensorsDataAPI.Track("element_click", data);
            if (mProxy.HeadIconList.Count > 0)
                await Facade.ShowWindowAsync(openSetBoxViewName, new object[] {HeadIcon, mProxy.HeadIconList});
            tempUserInfo.currentAvatar = head.icon;
            OnSettingsChanged();
        }

        /// <summary>
        /// Builds a logout page address from the user id and the access token. On Android and iOS
        /// it switches to portrait, opens the web popup, waits 500 ms, shows the page at the root's
        /// size, and restores the old orientation 50 ms after the window task ends.
        /// </summary>
        private async void OpenLogOffBoxAsync()
        {
            string baseUrl = "https://h5.learning-site.example/fe-login/logout/step_1?";
            string platformUrl = "HT_PLATFORM=Hardware";
            string uidUrl = "&userId=" + nowUser.id;
            string token = "&token=" + mProxy.AccessToken;
            string url = baseUrl + platformUrl + uidUrl + token;
            System.Collections.Generic.Dictionary<string, object> data =
                new System.Collections.Generic.Dictionary<string, object>();
            data["page_name"] = "个人中心";
            data["refer_name"] = "首页";
            data["block_name"] = "注销账号";
            data["element_name"] = "注销账号页面入口";
            mProxy.FillCommonTrackProperties(data);
            SensorsAnalytics.SensorsDataAPI.Track("element_click", data);
            var param = new JsonData();
            param["title"] = I18NEx.Str("Logoff").ToString();

            if (UnityEngine.Application.platform == RuntimePlatform.Android ||
                UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer) //横屏要切换成竖屏
            {
                var temp = Screen.orientation;
                Screen.orientation = ScreenOrientation.Portrait;
                var task = Facade.ShowWindowAsync("PopupWebView.Common", new object[] {param});
                await FSTask.Delay(500);
                Debug.Log("width");
                Debug.Log(GRoot.inst.width);
                Debug.Log(GRoot.inst.height);
                await (Facade.RetrieveMediator("PopupWebViewMediator") as PopupWebViewMediator).ShowWeb(url, GRoot.inst.width,
                    GRoot.inst.height, 0);

                await task;
                await FSTask.Delay(50);
                Screen.orientation = temp;
            }
            else
            {
                param["url"] = url;
                // On other platforms the popup is sized from the root height: a height of 1080
                // gives width 720.
                param["width"] = GRoot.inst.height / 1.5f;
                param["height"] = GRoot.inst.height;
                Facade.ShowWindowAsync("PopupWebView.Common",
                    new object[] {param});
            }
        }

        /// <summary>
        /// Opens the shared web popup with the given title and address.
        /// </summary>
        private void OpenWebView(string title, string url)
        {
            JsonData webInfo = new JsonData();
            webInfo["title"] = title;
            webInfo["url"] = url;

            Facade.ShowWindowAsync("PopupWebView.Common", new object[] {webInfo});
        }

        /// <summary>
        /// Reads every control into tempUserInfo and awaits the proxy save. Only result code 1
        /// copies the values into nowUser. The birthday is stored as milliseconds since local
        /// 1970-01-01, so 1990-01-01 becomes the difference between those two local dates.
        /// </summary>
        private async void SaveUserInfo()
        {
            tempUserInfo.currentNickname = nickname.text;
            tempUserInfo.currentRawName = realname.text;
            tempUserInfo.currentGender =
                (UserGender) Enum.ToObject(typeof(UserGender), sex.GetController("sex").selectedIndex);
            SetTempBirth();
            tempUserInfo.currentAvatar = head.icon;
            var birthdayDT = new DateTime(tempUserInfo.currentYear, tempUserInfo.currentMonth, tempUserInfo.currentDay,
                0, 0, 0, DateTimeKind.Local);
            var beginDT = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);

            tempUserInfo.currentAvatar = head.icon;
            var resCode = await mProxy.SaveUserData(nowUser.id, tempUserInfo);
            if (resCode != 1)
                return;

         
            nowUser.nickname = realname.text;
            nowUser.childNickname = nickname.text;
            nowUser.childGender = (UserGender) Enum.ToObject(typeof(UserGender), sex.GetController("sex").selectedIndex);
            nowUser.childBirthday = (long) (birthdayDT - beginDT).TotalMilliseconds;
            nowUser.childAvatar = head.icon;
        }


        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            base.OnRemove();
            Debug.Log("skip" + skip);
            // A skip flag from registration sends mobile builds to the main page when UseUniversal
            // is false; skip is then cleared so the next removal starts fresh.
            if (skip &&  IsMobile && GlobalDefine.UseUniversal == false)
            {
                UIUtil.NavigateMain();
            }

            skip = false;
          
        }
    }
}
