/*
 * Plain field holder for one sticker entry: id, name, odds, SDK resource key and URL, with no
 * logic.
 */
using LitJson;
using VeryFS.Framework.Runtime.MVC;
using Newtonsoft.Json;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class LiveStickerStudentConfig
    {
        public int Id;
        public string Name;
        public float Odds;
        public string SdkResKey;
        
        public string Url; //平台数据

    }
    
}
