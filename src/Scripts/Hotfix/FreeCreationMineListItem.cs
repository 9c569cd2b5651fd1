using System;
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 列表
    /// </summary>
    public class FreeCreationMineListItem
    {
        /// <summary>
        /// id
        /// </summary>
        public int Id;

        /// <summary>
        /// url
        /// </summary>
        public string Url;

        /// <summary>
        /// 名称
        /// </summary>
        public string Name;

        /// <summary>
        /// 封面
        /// </summary>
        public string Cover;

        /// <summary>
        /// 日期
        /// </summary>
        public string Date;

        /// <summary>
        /// mpurl
        /// </summary>
        public string MpUrl;

        /// <summary>
        /// 作品类型
        /// </summary>
        public int Category;
        
        /// <summary>
        /// 学科
        /// </summary>
        public int SubjectId;

        /// <summary>
        /// 解析json
        /// </summary>
        /// <param name="_json"></param>
        public FreeCreationMineListItem(JsonData _json)
        {
            Id = _json.ReadInt("id");
            Url = _json.ReadString("url");
            // Protocol-relative URLs get an https: prefix. An empty URL stays empty.
            if (!string.IsNullOrEmpty(Url) && !Url.StartsWith("http"))
            {
                Url = $"https:{Url}";
            }
            // In this list the name comes from the "title" key.
            Name = _json.ReadString("title");
            // commitTime is in milliseconds. A missing value reads as 0, which gives the epoch
            // date converted by TimeUtil.
            DateTime commitTime = TimeUtil.TimeStampMillisecondsToDateTime(_json.ReadLong("commitTime"));
            // Hours, minutes and seconds are unpadded with two spaces before them, such as
            // "2020.01.02  9时5分3秒".
            Date = commitTime.ToString("yyyy.MM.dd  H时m分s秒");
            MpUrl = _json.ReadString("mpurl");
            SubjectId = _json.ReadInt("subjectId");
            Category = _json.ReadInt("category");
            // The cover is taken from "videoCover" and passed through GetCoverImg, unlike the
            // "cover" key used in the other list.
            Cover = FreeCreationProxy.GetCoverImg(SubjectId, Category, _json.ReadString("videoCover"));
        }

        /// <summary>
        /// 默认创建
        /// </summary>
        public FreeCreationMineListItem()
        {
        }
    }
}
