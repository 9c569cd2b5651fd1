/*
 * Holds one subject record read from JSON. The JsonData constructor runs TryParse and fills only
 * the keys present, so absent ones stay null or 0.
 */
using LitJson;

namespace Scripts.Hotfix
{
    public class SubjectItem
    {
        public int id;
        public string name;
        public string description;
        public string type;
        public string shortName;
        public int courseCategoryId;
        public long latestUnlockTime;
        public string showName;
        public string courseCategoryName;
        public SubjectItem()
        {
        }
        
        public SubjectItem(JsonData json)
        {
            TryParse(json);            
        }
        
        /// <summary>
        /// Casts each present key in turn, and the first cast that throws ends parsing with false
        /// while keeping the fields already set. The constructor drops that result, so SubjectsData
        /// gets a partly filled item rather than an error.
        /// </summary>
        public bool TryParse(JsonData json)
        {
            try
            {
                if (json.ContainsKey("id")) {
					id =(int) json["id"];
				}
				if (json.ContainsKey("name")) {
					name =(string) json["name"];
				}
				if (json.ContainsKey("description")) {
					description =(string) json["description"];
				}
				if (json.ContainsKey("type")) {
					type =(string) json["type"];
				}
				if (json.ContainsKey("shortName")) {
					shortName =(string) json["shortName"];
				}
				if (json.ContainsKey("courseCategoryId")) {
					courseCategoryId =(int) json["courseCategoryId"];
				}
				if (json.ContainsKey("latestUnlockTime")) {
					latestUnlockTime =(long) json["latestUnlockTime"];
				}
				if (json.ContainsKey("showName")) {
					showName =(string) json["showName"];
				}
				if (json.ContainsKey("courseCategoryName")) {
					courseCategoryName =(string) json["courseCategoryName"];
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
