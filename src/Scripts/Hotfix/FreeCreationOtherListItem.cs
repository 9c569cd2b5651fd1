/*
 * Builds one list entry for another user's creation from a JSON object, reading its id, link,
 * name, subject, usage scene and category. The cover is then resolved through
 * FreeCreationProxy.GetCoverImg from the subject, the category and the raw "cover" string. The
 * parameterless constructor leaves every field at its default.
 */
using System;
using LitJson;
using VeryFS.Framework.App;
using Random = UnityEngine.Random;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 列表
    /// </summary>
    public class FreeCreationOtherListItem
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
        /// 使用场景
        /// </summary>
        public int CourseGroup;
        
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
        public FreeCreationOtherListItem(JsonData _json)
        {
            Id = _json.ReadInt("id");
            Url = _json.ReadString("url");
            if (!string.IsNullOrEmpty(Url) && !Url.StartsWith("http"))
            {
                Url = $"https:{Url}";
            }
            Name = _json.ReadString("name");
            SubjectId = _json.ReadInt("subjectId");
            CourseGroup = _json.ReadInt("courseGroup");
            Category = _json.ReadInt("category");
            // SubjectId and Category must be read before this call because both are passed into
            // it.
            Cover = FreeCreationProxy.GetCoverImg(SubjectId, Category, _json.ReadString("cover"));
        }

        public FreeCreationOtherListItem()
        {
            
        }
    }
}
