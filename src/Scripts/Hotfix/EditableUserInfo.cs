/*
 * Holds profile values a user is editing and maps them onto the child-profile JSON keys. The birth
 * date is kept as year, month and day and sent as Unix milliseconds.
 */
using System;
using LitJson;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class EditableUserInfo
    {
        public string currentAvatar;
        public int currentYear;
        public int currentMonth;
        public int currentDay;
        public UserGender currentGender;
        public string currentNickname;
        public string currentRawName;

        // The same values under the names that the school student API takes as its keys
        // (see AppProxy.SaveUserData, which names them with nameof).
        public string Name { get => currentNickname; set => currentNickname = value; }
        public string FaceUrl { get => currentAvatar; set => currentAvatar = value; }
        public UserGender Gender { get => currentGender; set => currentGender = value; }

        public JsonData ToJson()
        {
            JsonData json = new JsonData();
            json["childAvatar"] = currentAvatar;
            // Builds UTC midnight of the chosen date and converts it to local time. The
            // DateTimeOffset below carries the local offset, so its UtcTicks lead back to that UTC
            // midnight. An invalid year, month or day makes the DateTime constructor throw.
            DateTime birthDate = TimeZoneInfo.ConvertTime(new DateTime(currentYear, currentMonth, currentDay, 0, 0, 0, DateTimeKind.Utc), TimeZoneInfo.Local);
            var timeRead = new DateTimeOffset(birthDate);
            var time = (timeRead.UtcTicks- new DateTimeOffset(1970,1,1,0,0,0,TimeSpan.Zero).UtcTicks)/10000;// 转成ms
            json["childBirthday"] = time;
            json["childGender"] = (int)currentGender;
            json["childNickname"] = currentNickname;
            json["nickname"] = currentRawName;
            return json;
        }

        /// <summary>
        /// Milliseconds from the Unix epoch to UTC midnight of the date; for example, 2015-06-01
        /// gives 1433116800000.
        /// </summary>
        public long ChildBirthday
        {
            get
            {
                DateTime date = new DateTime(currentYear, currentMonth, currentDay, 0, 0, 0, DateTimeKind.Utc);
                DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                return (long)(date - epoch).TotalMilliseconds;
            }
        }
    }
}
