/*
 * Parses a JSON array of course records into CourseItem objects held in CoursesData.data. Each
 * element goes through the CourseItem constructor, which copies only the keys it finds and leaves
 * missing ones at their defaults of false, 0 or null.
 */
using System.Collections.Generic;
using LitJson;

namespace Scripts.Hotfix
{
    public class CourseItem
    {
        public string avatar;
        public string description;
        public int grade;
        public int id;
        public int level;
        public bool location;
        public bool locked;
        public string name;
        public bool paid;
        public bool complete;
        public long openTime;
        public int courseCategoryId;

        public CourseItem()
        {
        }
        
        public CourseItem(JsonData json)
        {
            TryParse(json);            
        }
        
        /// <summary>
        /// Present keys are cast one after another. A cast that throws stops the parse, keeps the
        /// fields already set and returns false, and the JsonData constructor does not check that
        /// result.
        /// </summary>
        public bool TryParse(JsonData json)
        {
            try
            {
                if (json.ContainsKey("avatar")) {
					avatar =(string) json["avatar"];
				}
				if (json.ContainsKey("description")) {
					description =(string) json["description"];
				}
				if (json.ContainsKey("grade")) {
					grade =(int) json["grade"];
				}
				if (json.ContainsKey("id")) {
					id =(int) json["id"];
				}
				if (json.ContainsKey("level")) {
					level =(int) json["level"];
				}
				if (json.ContainsKey("location")) {
					location =(bool) json["location"];
				}
				if (json.ContainsKey("locked")) {
					locked =(bool) json["locked"];
				}
				if (json.ContainsKey("name")) {
					name =(string) json["name"];
				}
				if (json.ContainsKey("paid")) {
					paid =(bool) json["paid"];
				}
				if (json.ContainsKey("complete")) {
					complete =(bool) json["complete"];
				}
				if (json.ContainsKey("openTime")) {
					openTime =(long) json["openTime"];
				}
				if (json.ContainsKey("courseCategoryId")) {
					courseCategoryId =(int) json["courseCategoryId"];
				}

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
    
    public class CoursesData
    {
        /// <summary>
        /// Null until TryParse runs; each call replaces it with a new list.
        /// </summary>
        public List<CourseItem> data;

        public bool TryParse(JsonData json)
        {
            // A failure at json.Count or json[i] leaves the items added so far in place and
            // returns false.
            data = new List<CourseItem>();

            try
            {
                for(int i=0; i<json.Count; i++)
                {
                    data.Add(new CourseItem(json[i]));
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
