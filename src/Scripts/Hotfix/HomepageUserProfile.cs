/*
 * Groups small home-page models. They cover the user's coin count, banners read from and written
 * to JSON, a typing-game url, change-description data with per-platform app info, the
 * creation-workshop entry, and a collection page that tracks dismissed red dots. The collection
 * page caches each dot's state in a dictionary loaded from PlayerPrefs at construction and writes
 * changes straight back. HasAnyRoleCanUnlock combines those dots with the product list and the
 * global coin total.
 */
using System.Collections.Generic;
using IDEGUI.Data;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class HomepageUserProfile : Model
    {
        public string name;
        public string avatar;
        public int coin;

        /// <summary>
        /// cnt is added as given, so a negative count lowers coin; key only labels the log line.
        /// </summary>
        public void AddCoin(int cnt, string key)
        {
            coin += cnt;
            Debug.Log($"HomepageUserProfile addCoin:{key} {cnt}, now:{coin}");
        }
    }

    public class HomepageBanner : Model
    {
        /// <summary>
        /// JumpType and OpenType describe the int fields jumpType and openType, which stay int, so
        /// compare them by casting.
        /// </summary>
        public enum JumpType
        {
            H5 = 0,
            Text,
            Image,
            AppPage,
        }

        public enum OpenType
        {
            Internal = 0,
            External,
        }

        public int id;
        public int showAppType;
        public int jumpType;
        public string content;
        public string bannerUrl;
        public string title;
        public int openType;
        public string[] platform;

        public void FromJson(JsonData json)
        {
            id = json.ReadInt("id");
            showAppType = json.ReadInt("showAppType");
            jumpType = json.ReadInt("jumpType");
            content = json.ReadString("content");
            bannerUrl = json.ReadString("bannerUrl");
            title = json.ReadString("title");
            openType = json.ReadInt("openType");
            var temp = new List<string>();
            // platform must be present as an array; each element is stored through ToString.
            for (int i = 0; i < json["platform"].Count; i++)
            {
                temp.Add(json["platform"][i].ToString());
            }

            platform = temp.ToArray();
        }

        public JsonData ToJson()
        {
            var jsonData = new JsonData();
            jsonData["id"] = id;
            jsonData["showAppType"] = showAppType;
            jsonData["jumpType"] = jumpType;
            jsonData["content"] = content;
            jsonData["bannerUrl"] = bannerUrl;
            jsonData["title"] = title;
            jsonData["openType"] = openType;
            jsonData["platform"] = new JsonData();
            // Forcing the array type makes an empty platform serialize as [] rather than as an
            // untyped value.
            jsonData["platform"].SetJsonType(JsonType.Array);
            for (int i = 0; i < platform.Length; i++)
            {
                jsonData["platform"].Add(platform[i]);
            }

            return jsonData;
        }
    }

    public class HomepageBannerList : Model
    {
        public void FromJson(JsonData json)
        {
            // Null input adds nothing, and there is no Clear, so repeated calls append banners.
            if (json == null) return;
            for (int i = 0; i < json.Count; i++)
            {
                var banner = new HomepageBanner();
                banner.FromJson(json[i]);
                Add(banner);
            }
        }
    }

    public class HomepageTypingGameData : Model
    {
        public string url;

        public void FromJson(JsonData json)
        {
            // Null input leaves url unchanged.
            if (json == null) return;
            url = json.ReadString("url");
        }
    }

    public class HomepageChangeDescData : Model
    {
        public class AppInfoItem
        {
            public string alertText;
            public string appName;
        }

        public class AppInfo
        {
            public AppInfoItem Android;
            public AppInfoItem PC;
            public AppInfoItem iPad;
        }

        public int[] allSubjects;

        public bool leadToOne;

        public AppInfo appInfo;
        public bool isBlockedMain;

        public void FromJson(JsonData json)
        {
            if (json == null) return;
            var allSubjectsList = new List<int>();
            // Only a null value skips the loop; each element is converted with the explicit int
            // cast.
            if (json["allSubjects"] != null)
            {
                for (int i = 0; i < json["allSubjects"].Count; i++)
                {
                    allSubjectsList.Add((int) json["allSubjects"][i]);
                }
            }

            allSubjects = allSubjectsList.ToArray();
            leadToOne = json.ReadBool("leadToOne");
            // appInfo is assigned only when present, so a later response without it keeps the
            // earlier object; platforms missing inside it stay null.
            if (json["appInfo"] != null)
            {
                appInfo = new AppInfo();
                if (json["appInfo"]["Android"] != null)
                {
                    appInfo.Android = new AppInfoItem();
                    appInfo.Android.alertText = json["appInfo"]["Android"].ReadString("alertText");
                    appInfo.Android.appName = json["appInfo"]["Android"].ReadString("appName");
                }

                if (json["appInfo"]["PC"] != null)
                {
                    appInfo.PC = new AppInfoItem();
                    appInfo.PC.alertText = json["appInfo"]["PC"].ReadString("alertText");
                    appInfo.PC.appName = json["appInfo"]["PC"].ReadString("appName");
                }

                if (json["appInfo"]["iPad"] != null)
                {
                    appInfo.iPad = new AppInfoItem();
                    appInfo.iPad.alertText = json["appInfo"]["iPad"].ReadString("alertText");
                    appInfo.iPad.appName = json["appInfo"]["iPad"].ReadString("appName");
                }
            }

            isBlockedMain = json.ReadBool("isBlockedMain");
        }
    }

    public class HomepageCreationModel : Model
    {
        /// <summary>
        /// None is -1 and the rest count up from Scratch = 0, so Cpp is 4.
        /// </summary>
        public enum Type
        {
            None = -1,
            Scratch = 0,
            ScratchHardware,
            Python,
            PythonHardware,
            Cpp,
            /// <summary>The music-player board's workshop, shown on the Python page.</summary>
            DFPlayer
        }

        public Type type;
        public string name;
        public string desc;
        public bool dev;

        public string secondName;
        public override bool isNetwork => false;
    }

    public class CollectionPageModel : Model
    {
        /// <summary>
        /// Caches red-dot flags keyed by user id plus md5, filled from PlayerPrefs for the roles
        /// passed to the constructor.
        /// </summary>
        private Dictionary<string, bool> mIsReddotClickedDic = new Dictionary<string, bool>();

        private string mUserId;

        public CollectionPageModel(List<string> roleMd5, string userId)
        {
            // mUserId must be set before ReadData, because every key is built from it.
            mUserId = userId;
            ReadData(roleMd5);
        }

        private void ReadData(List<string> roleMd5)
        {
            foreach (var md5 in roleMd5)
            {
                string key = CompoundUserId(md5);
                bool isReddotClicked = false;
                if (PlayerPrefs.HasKey(key))
                {
                    // A stored 1 means clicked; any other stored int counts as not clicked.
                    isReddotClicked = PlayerPrefs.GetInt(key) == 1;
                }

                mIsReddotClickedDic[key] = isReddotClicked;
            }
        }

        /// <summary>
        /// Joining user id and md5 keeps flags separate per user on one device; user 42 and md5 ab
        /// give the key 42_ab.
        /// </summary>
        private string CompoundUserId(string md5)
        {
            return mUserId + "_" + md5;
        }

        /// <summary>
        /// Updates the cache and writes 1 to PlayerPrefs, then Save flushes it to disk.
        /// </summary>
        public void SetClicked(string md5)
        {
            string key = CompoundUserId(md5);
            mIsReddotClickedDic[key] = true;
            PlayerPrefs.DeleteKey(key);
            PlayerPrefs.SetInt(key, 1);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// An md5 that was not passed to the constructor and never clicked reads as false.
        /// </summary>
        public bool IsReddotClicked(string md5)
        {
            bool ret = false;
            string key = CompoundUserId(md5);
            if (mIsReddotClickedDic.ContainsKey(key))
            {
                ret = mIsReddotClickedDic[key];
            }

            return ret;
        }

        /// <summary>
        /// True at the first product that costs no more than the global coin total, is not owned,
        /// and has a red dot that has not been dismissed.
        /// </summary>
        public bool HasAnyRoleCanUnlock()
        {
            foreach (var product in DataManager.Instance.Materials.ProductList)
            {
                bool can = product.price <= DataUser.GlobalTotalCoin && !product.isHad &&
                           !IsReddotClicked(product.md5);
                if (can)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
