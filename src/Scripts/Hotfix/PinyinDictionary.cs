/*
 * Loads a pinyin lookup table from json/pinyin.json into a static dictionary and answers lookups
 * against it.
 */
using System;
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
namespace Scripts.Hotfix
{
    public static class PinyinDictionary
    {
        public static Dictionary<string, List<string>> Data = new Dictionary<string, List<string>>();
        
        /// <summary>
        /// Callers of this async void method cannot await it, so GetPinYin returns null until
        /// loading finishes.
        /// </summary>
        public static async void InitData()
        {
            // Once the table is non-empty, repeat calls do nothing.
            if (Data.Count > 0)
                return;

            var task = AssetLoader.StartLoad("json/pinyin.json");

            var textAsset = await task.WaitForCompletion() as UnityEngine.TextAsset;

            if (textAsset == null)
            {
                UnityEngine.Debug.LogError("pinyin.json is not found");
                return;
            }
            
            Data = JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(textAsset.text);
        }

        public static string[] GetPinYin(string key)
        {
            // Keys are lowercased before lookup. The result is a fresh array copy of the stored
            // list.
            key = key.ToLower();

            if (Data.ContainsKey(key))
            {
                return Data[key].ToArray();
            }

            return null;
        }
    }
}
