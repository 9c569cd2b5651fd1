/*
 * Holds one block of prefab code read from JSON: an indent and four code strings placed before and
 * after, each visible or hidden. Keys missing from the JSON leave the defaults (0 and null). Any
 * exception during parsing is logged, and the method returns null instead of a partial object.
 */
using System;
using LitJson;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class PrefabCode
    {
        /// <summary>
        /// 缩进
        /// </summary>
        public int indent;
        public string frontCode;
        public string rearCode;
        public string frontHiddenCode;
        public string rearHiddenCode;

        public static PrefabCode ParseFromJsonData(JsonData jsonData)
        {
            try
            {
                var data = new PrefabCode();
                // The explicit casts throw if the JSON value has a different type. The catch below
                // turns that into a null result.
                if (jsonData.ContainsKey("indent")) data.indent = (int)jsonData["indent"];
                if (jsonData.ContainsKey("frontHiddenCode")) data.frontHiddenCode = (string)jsonData["frontHiddenCode"];
                // The JSON keys frontVisibleCode and rearVisibleCode fill the fields frontCode and
                // rearCode.
                if (jsonData.ContainsKey("frontVisibleCode")) data.frontCode = (string)jsonData["frontVisibleCode"];
                if (jsonData.ContainsKey("rearVisibleCode")) data.rearCode = (string)jsonData["rearVisibleCode"];
                if (jsonData.ContainsKey("rearHiddenCode")) data.rearHiddenCode = (string)jsonData["rearHiddenCode"];
                return data;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("PrefabCode Parse exception {0}", e.ToString());
                return null;
            }
        }
    }
}
