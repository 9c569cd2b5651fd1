/*
 * Pairs a regular expression string with a tip, both read from JSON. A missing key leaves its
 * field null. Any exception while parsing is logged, and null is returned instead of the item.
 */
using System;
using LitJson;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class RegItem
    {
        public string regExp;
        public string tip;

        public static RegItem FromJson(JsonData jsonData)
        {
            try
            {
                var data = new RegItem();
                if (jsonData.ContainsKey("regExp")) data.regExp = (string)jsonData["regExp"];
                if (jsonData.ContainsKey("tip")) data.tip = (string)jsonData["tip"];
                return data;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("RegItem FromJson exception {0}", e.ToString());
                return null;
            }
        }
    }
}
