/*
 * Parses homework results from LitJson data into plain fields. Each item reads an id, a correction
 * status, an answer url and remarks. The homework reads an item array plus an optional teacher
 * name and avatar. Parse errors are logged and returned as false rather than thrown, and
 * HasValidHomework tells whether any parsed item has a positive id.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Dravilix.Morton3D.Player
{
    public class MortonHomeworkItem
    {
        public int homeworkId;
        public int homeworkCorrectStatus;
        public string userAnswer;
        public string remarks;

        public MortonHomeworkItem() { }

        public MortonHomeworkItem(JsonData json)
        {
            // The TryParse result is dropped, so a malformed item is still created, keeping any
            // fields set before the failure and defaults for the rest.
            TryParse(json);
        }

        public bool TryParse(JsonData json)
        {
            try
            {
                // Every key is required: a missing key or a value of another JSON type throws, and
                // the catch turns that into false.
                this.homeworkId = (int)json["id"];
                this.homeworkCorrectStatus = (int)json["homeworkCorrectStatus"];
                this.userAnswer = (string)json["url"];
                this.remarks = (string)json["remarks"];
                return true;
            }
            catch (System.Exception e)
            {
                Debug.LogErrorFormat("MortonHomeworkItem tryparse {1} exception {0}", e.ToString(), json?.ToJson());
                return false;
            }
        }
    }
    
    
    public class MortonHomework
    {
        /// <summary>The homework's paper (its layout), when the homework was read as a paper.</summary>
        public Scripts.Application.Proxies.Teach.PaperHomework paperData;
        /// <summary>The data group of the paper (the user data it is kept under).</summary>
        public string lType;
        public string teacherName;
        public string teacherAvatar;
        public List<MortonHomeworkItem> homeworkItems = new List<MortonHomeworkItem>();
        public bool TryParse(JsonData json)
        {
            try
            {
                if (json.ContainsKey("homeworkItems") && json["homeworkItems"] != null &&
                    json["homeworkItems"].IsArray)
                {
                    // The list is only replaced when the key holds an array; otherwise the
                    // existing items are kept.
                    homeworkItems = new List<MortonHomeworkItem>();
                    for (int i = 0; i < json["homeworkItems"].Count; i++)
                    {
                        homeworkItems.Add(new MortonHomeworkItem(json["homeworkItems"][i]));
                    }
                }

                if (json.ContainsKey("teacherName") && json["teacherName"] != null && json["teacherName"].IsString)
                {
                    teacherName = (string)json["teacherName"];
                }

                if (json.ContainsKey("teacherAvatar") && json["teacherAvatar"] != null && json["teacherAvatar"].IsString)
                {
                    teacherAvatar = (string)json["teacherAvatar"];
                }

                return true;
            }
            catch (System.Exception e)
            {
                Debug.LogErrorFormat("homework try parse get e {0}", e.Message);
                return false;
            }
        }
        public bool HasValidHomework()
        {
            if (homeworkItems != null && homeworkItems.Count > 0)
            {
                foreach (var homeworkItem in homeworkItems)
                {
                    // Items whose id never parsed keep homeworkId 0 and do not count; for ids [0,
                    // 12] the result is true, and for [0, 0] it is false.
                    if (homeworkItem.homeworkId > 0)
                        return true;
                }
            }
            
            return false;
        }
    }
}
