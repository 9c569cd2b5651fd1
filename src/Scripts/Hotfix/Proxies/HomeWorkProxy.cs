using LitJson;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix.Proxies
{
    /// <summary>
    /// The learner's homework on the game server.
    /// </summary>
    public class HomeWorkProxy : VeryProxy
    {
        public const string NAME = "HomeWorkProxy";

        /// <summary>
        /// The route that confirms a unit's homework as handed in. The server's route is not
        /// known here; this one sits beside the exam answer routes of <see cref="GameDefines"/>.
        /// </summary>
        public const string ConfirmHomeworkRoute = "/game/v1/homework/confirm";

        public HomeWorkProxy() : base(NAME)
        {
        }

        /// <summary>Tells the server that the unit's homework is handed in; true when it accepts.</summary>
        public async FSTask<bool> ConfirmHomework(int unitId)
        {
            var app = Facade.RetrieveProxy(AppProxy.Name) as AppProxy;
            var body = new JsonData();
            body["userId"] = app != null ? app.UserId : 0;
            body["unitId"] = unitId;
            var url = GameDefines.API_LuendApiHost + ConfirmHomeworkRoute;
            var result = await AppWebAPI.RequestAsync(url, HttpMethodType.POST, AppWebAPI.API_GameServerHost, body.ToJson(), true, true);
            return IsSuccess(result);
        }

        /// <summary>Whether a game-server answer says success (errcode 0, as number or text).</summary>
        public static bool IsSuccess(byte[] result)
        {
            if (result == null)
            {
                return false;
            }
            var json = JsonMapper.ToObject(System.Text.Encoding.UTF8.GetString(result));
            var key = ProtoTag.errcode.ToString();
            return json != null && json.IsObject && json.ContainsKey(key) && json[key] != null && json[key].ToString() == "0";
        }
    }
}
