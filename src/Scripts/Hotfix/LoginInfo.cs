/*
 * Reads a login response. The token and account flags are copied when present, and the user record
 * is built from whichever of two keys the response carries. A failure is logged and reported as
 * false, and fields read before it are kept.
 */
using LitJson;

namespace Scripts.Hotfix
{
    public class LoginInfo
    {
        public string token = "";
        public bool isBindingWeiXin = false;
        public bool isSetPassword = false;
        public bool isUrlExpire = false;
        public bool isLoginOver = false;
        public User user = null;

        public bool TryParse(JsonData json)
        {
            try
            {
                if (json.ContainsKey("token")) token = (string)json["token"];
                if (json.ContainsKey("isBindingWeiXin")) isBindingWeiXin = (bool)json["isBindingWeiXin"];
                if (json.ContainsKey("isSetPassword")) isSetPassword = (bool)json["isSetPassword"];
                if (json.ContainsKey("isUrlExpire")) isUrlExpire = (bool)json["isUrlExpire"];
                if (json.ContainsKey("isLoginOver")) isLoginOver = (bool)json["isLoginOver"];
                // "user" wins when both keys exist; with neither key, user keeps its previous
                // value.
                if (json.ContainsKey("user")) user = new User(json["user"]);
                else if (json.ContainsKey("userInfo")) user = new User(json["userInfo"]);
                return true;
            }
            catch (System.Exception e)
            {
                HotLog.Error("TryParse LoginInfo Exception: " + e);
            }

            return false;
        }
    }
}
