/*
 * Holds an account and child profile read from a JSON user record, as LoginInfo uses it. TryParse
 * copies each present key into its field and keeps the defaults for missing keys. It then applies
 * a few steps whatever the input: the child avatar goes through AppProxy.AvatarAddSuffix, a blank
 * child nickname gets a fixed default, and ctime is read on every call. Errors are logged and
 * reported as false.
 */
using System;
using System.Collections.Generic;
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class User
    {
        public long id = 0;
        public string sessionId = "";
        public string sessionKey = "";
        public string pcOpenId = "";
        public string htbcOpenId = "";
        public string miniprogramOpenId = "";
        /// <summary>
        /// Unlike the other string fields, this starts as null and stays null when the key is
        /// absent.
        /// </summary>
        public string phoneNumber;
        public string openId = "";
        public string avatar = "";
        public string nickname = ""; // 昵称
        public string wxname = ""; // 微信昵称
        public UserGender gender = UserGender.Unknown; // 性别
        public string jinshujuStatus = "";
        public string signature = ""; // 个性签名
        public string description = ""; // 简介
        public string tag = ""; // 个性标签
        public int check = 0;
        public string passwdMd5 = "";
        /// <summary>
        /// 学生省份
        /// </summary>
        public string province = "";

        /// <summary>
        /// 学生省份的城市
        /// </summary>
        public string city = "";

        /// <summary>
        /// 孩子性别
        /// </summary>
        public UserGender childGender = UserGender.Unknown;

        /// <summary>
        /// 年龄
        /// </summary>
        public int age = 0;

        /// <summary>
        /// 订阅时间
        /// </summary>
        public string subTime = "";

        /// <summary>
        /// 支付时间
        /// </summary>
        public string payTime = "";

        /// <summary>
        /// 创建时间
        /// </summary>
        public long ctime = 0;

        /// <summary>
        /// 被赞总数
        /// </summary>
        public int totalThumb = 0;

        /// <summary>
        /// 发布的作品总数
        /// </summary>
        public int totalHomework = 0;

        /// <summary>
        /// 当前班级发布作品数量
        /// </summary>
        public int currentClassHomework = 0;

        public string openClass = "";

        /// <summary>
        /// 孩子昵称
        /// </summary>
        public string childNickname = "";

        /// <summary>
        /// 孩子头像
        /// </summary>
        public string childAvatar = "";

        /// <summary>
        /// 用户账号
        /// </summary>
        public string account = "";

        /// <summary>
        /// 孩子出身日期(毫秒)
        /// </summary>
        public long childBirthday = 0;
        /// <summary>
        /// 用户类型
        /// </summary>
        public UserType userType=UserType.Temp;
        
        /// <summary>
        /// Null until a parse sees a "tags" key; each such parse replaces the list rather than
        /// adding to it.
        /// </summary>
        public List<UserTagsModel> tags;

        public User()
        {
        }

        /// <summary>
        /// Ignores the TryParse result, so a bad record still yields a User holding whatever was
        /// read.
        /// </summary>
        public User(JsonData json)
        {
            TryParse(json);
        }

        /// <summary>
        /// Keys are read in a fixed order, and a cast that throws stops the parse: fields set
        /// before it keep their new values and the rest keep their old ones. Calling it again on
        /// the same object overwrites only the keys the new JSON carries.
        /// </summary>
        public bool TryParse(JsonData json)
        {
            try
            {
                // Read as long, so ids outside the int range are kept whole.
                if (json.ContainsKey("id")) id = json.ReadLong("id", id);
                if (json.ContainsKey("sessionId")) sessionId = (string)json["sessionId"];
                if (json.ContainsKey("sessionKey")) sessionKey = (string)json["sessionKey"];
                if (json.ContainsKey("pcOpenId")) pcOpenId = (string)json["pcOpenId"];
                if (json.ContainsKey("htbcOpenId")) htbcOpenId = (string)json["htbcOpenId"];
                if (json.ContainsKey("miniprogramOpenId")) miniprogramOpenId = (string)json["miniprogramOpenId"];
                if (json.ContainsKey("openId")) openId = (string)json["openId"];
                if (json.ContainsKey("avatar")) avatar = (string)json["avatar"];
                if (json.ContainsKey("nickname")) nickname = (string)json["nickname"];
                if (json.ContainsKey("wxname")) wxname = (string)json["wxname"];
                // Casts the JSON integer to UserGender; a number with no named member is kept as
                // that raw value.
                if (json.ContainsKey("gender")) gender = (UserGender)((int)json["gender"]);
                if (json.ContainsKey("jinshujuStatus")) jinshujuStatus = (string)json["jinshujuStatus"];
                if (json.ContainsKey("signature")) signature = (string)json["signature"];
                if (json.ContainsKey("description")) description = (string)json["description"];
                if (json.ContainsKey("tag")) tag = (string)json["tag"];
                if (json.ContainsKey("check")) check = (int)json["check"];
                if (json.ContainsKey("passwdMd5")) passwdMd5 = (string)json["passwdMd5"];
                if (json.ContainsKey("province")) province = (string)json["province"];
                if (json.ContainsKey("city")) city = (string)json["city"];
                if (json.ContainsKey("childGender"))
                    childGender = (UserGender)((int)json["childGender"]);
                if (json.ContainsKey("age")) age = (int)json["age"];
                // A null subTime or payTime is skipped.
                if (json.ContainsKey("subTime") && json["subTime"] != null)
                    subTime = json["subTime"].ToString();
                // Like subTime, this is kept as text through ToString, so a numeric value becomes
                // its decimal string.
                if (json.ContainsKey("payTime") && json["payTime"] != null)
                    payTime = json["payTime"].ToString();
                // Read on every call, not only when the key exists, with 0 passed as the fallback.
                ctime = json.ReadLong("ctime", 0);
                if (json.ContainsKey("totalThumb"))
                    totalThumb = (int)json["totalThumb"];
                if (json.ContainsKey("totalHomework"))
                    totalHomework = (int)json["totalHomework"];
                if (json.ContainsKey("currentClassHomework"))
                    currentClassHomework = (int)json["currentClassHomework"];
               
                if (json.ContainsKey("account"))
                    account = (string)json["account"];
                if (json.ContainsKey("phoneNumber"))
                    phoneNumber = (string)json["phoneNumber"];
                
                if (json.ContainsKey("childAvatar"))
                    childAvatar = (string)json["childAvatar"];
                // Runs even when the key is absent, so the suffix step is applied to the current
                // value on every parse, including the empty default.
                childAvatar = AppProxy.AvatarAddSuffix(childAvatar);
                if (json.ContainsKey("childNickname"))
                    childNickname = (string)json["childNickname"];
                // Empty and whitespace-only nicknames, including one just read from the JSON, are
                // replaced by the fixed default.
                if (string.IsNullOrWhiteSpace(childNickname))
                {
                    childNickname = "小创客";
                }
                if (json.ContainsKey("childBirthday"))
                    childBirthday = (long)json["childBirthday"];
                
                // Only the exact string "FORMAL" gives Formal; any other value, including other
                // casing, gives Temp.
                if (json.ContainsKey("userType"))
                    userType = (string)json["userType"]=="FORMAL"?UserType.Formal:UserType.Temp;
                if (json.ContainsKey("tags"))
                {
                    tags = new List<UserTagsModel>();
                    // Each element becomes a UserTagsModel, whose own parse errors are logged
                    // inside it and do not stop this loop.
                    for (int i = 0; i < json["tags"].Count; i++)
                    {
                        tags.Add(new UserTagsModel(json["tags"][i]));
                    }
                }
                return true;
            }
            catch (System.Exception e)
            {
                // Exceptions are logged with their message and not rethrown, so callers see only
                // false.
                HotLog.Error("TryParse User Exception: " + e);
            }

            return false;
        }
    }
}
