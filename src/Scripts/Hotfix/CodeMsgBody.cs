/*
 * Holds a shared-code message's logo, title and URL, which FromJson copies out of the message's
 * extra JSON.
 */
using System;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class CodeMsgBody : MsgBody
    {
        public string logo;
        public string title;
        public string url;

        //extraData拆出URL和title
        public void FromJson(JsonData jsonData)
        {
            // A failed read is only logged. Fields read before the failure keep their new values
            // and the rest keep their old ones.
            try
            {
                logo = jsonData.ReadString("logo");
                title = jsonData.ReadString("title");
                url = jsonData.ReadString("url");
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError($"[CodeMsgBody] FromJson exception:{e.ToString()}");
            }
        }
    }
}
