/*
 * Turns the in-app ad configuration JSON into a tree of objects: a root with the resource host and
 * a list of ad entries, each holding sticker image paths and the names of scene models to replace.
 * Calling FromJson on the root fills the whole tree, because each level calls FromJson on its
 * children. Whenever a list key is missing, the result is an empty array, not null.
 */
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 程序内广告地址的配置
    /// </summary>
    public class IngameAdsConfigs
    {
        /// <summary>
        /// 资源服务器
        /// </summary>
        public string host;
        
        /// <summary>
        /// 配置列表
        /// </summary>
        public IngameAdsConfig[] adsConfigs;
        
        public void FromJson(JsonData json)
        {
            host = json.ReadString("host");
            var configList = new List<IngameAdsConfig>();

            // If "list" is missing, adsConfigs becomes an empty array, so callers can loop over it
            // without a null check.
            if (json.ContainsKey("list"))
            {
                var list = json["list"];
                for (var i = 0; i < list.Count; i++)
                {
                    var config = new IngameAdsConfig();
                    config.FromJson(list[i]);
                    configList.Add(config);
                }
            }
                   
            adsConfigs = configList.ToArray();
        }
    }

    /// <summary>
    /// 单个广告配置
    /// </summary>
    public class IngameAdsConfig
    {
        public const string TAG = "[IngameAds]";

        /// <summary>
        /// 配置 ID
        /// </summary>
        public int id;

        /// <summary>
        /// 图片
        /// </summary>
        public AdsSticker[] stickers;

        /// <summary>
        /// 对应需要替换的目标 Model
        /// </summary>
        public AdsModel[] targets;

        /// <summary>
        /// 展示时间
        /// </summary>
        public float duration;

        /// <summary>
        /// 是否开启
        /// </summary>
        public bool active;

        public override string ToString()
        {
            // The null checks let this run before FromJson. For example, targets named a and b
            // with two stickers give "targets=[a,b], textures=2".
            var targetsString = targets != null ? $"[{string.Join(",", targets.Select(t => t.name))}]" : "[]";
            return
                $"{TAG} id={id}, targets={targetsString}, textures={stickers?.Length ?? 0}, duration={duration}, active={active}";
        }

        public void FromJson(JsonData json)
        {
            id = json.ReadInt("id");
            // The display time comes from the "rate" key, not a key named duration.
            duration = json.ReadInt("rate");
            // Any status above zero counts as on; zero or a negative value means off.
            active = json.ReadInt("status") > 0;

            var stickerList = new List<AdsSticker>();
            if (json.ContainsKey("stickers"))
            {
                var stickerJson = json["stickers"];
                for (var i = 0; i < stickerJson.Count; i++)
                {
                    var sticker = new AdsSticker();
                    sticker.FromJson(stickerJson[i]);
                    stickerList.Add(sticker);
                }
            }
            
            stickers = stickerList.ToArray();
            
            var targetList = new List<AdsModel>();
            if (json.ContainsKey("models"))
            {
                var list = json["models"];
                for (var i = 0; i < list.Count; i++)
                {
                    var target = new AdsModel();
                    target.FromJson(list[i]);
                    targetList.Add(target);
                }
            }
            
            targets = targetList.ToArray();
        }
    }

    /// <summary>
    /// 广告图片配置
    /// </summary>
    public class AdsSticker
    {
        /// <summary>
        /// 图片地址，不包含Host
        /// </summary>
        public string url;

        public void FromJson(JsonData json)
        {
            // The path is resource, then storages, then all, then url. If any level is missing,
            // url stays null.
            if (json.ContainsKey("resource"))
            {
                var res = json["resource"];
                
                if (res.ContainsKey("storages"))
                {
                    var sto = res["storages"];
                    
                    if (sto.ContainsKey("all"))
                    {
                        url = sto["all"].ReadString("url");
                    }
                }
            }
        }
    }

    /// <summary>
    /// 程序内广告替换场景中的 Model 广告模型
    /// </summary>
    public class AdsModel
    {
        /// <summary>
        /// 场景中 Model 的名字
        /// </summary>
        public string name;
        
        public void FromJson(JsonData json)
        {
            // The name is meant to match a model in the scene, as its doc comment says; nothing
            // here checks that.
            name = json.ReadString("name");
        }
    }
}
