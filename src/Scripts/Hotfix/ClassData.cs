/*
 * Turns a JSON array of class records into ClassItem objects and looks one up by classId.
 * ClassData.TryParse walks the array and builds a ClassItem for each element through its JsonData
 * constructor. That constructor fills only the fields whose keys are present and leaves the rest
 * at their defaults.
 */
using System.Collections.Generic;
using LitJson;

namespace Scripts.Hotfix
{
    public class ClassItem
    {
        public int classId;

        public string className;

        public int counselorId;

        public string status;

        public int termId;

        public int userCount;

        public int courseType;

        public int courseGroup;

        public int test;

        public ClassItem()
        {
            
        }
        
        public ClassItem(JsonData json)
        {
            TryParse(json);            
        }

        /// <summary>
        /// Copies each present key in the order listed. If a cast throws, fields set before it keep
        /// their new values, later fields keep their old ones, and false is returned. The JsonData
        /// constructor ignores that result, so a partly filled item is still produced.
        /// </summary>
        public bool TryParse(JsonData json)
        {
            try
            {
                if (json.ContainsKey("classId"))
                {
                    classId = (int)json["classId"];
                }

                if (json.ContainsKey("className"))
                {
                    className = (string)json["className"];
                }

                if (json.ContainsKey("counselorId"))
                {
                    counselorId = (int)json["counselorId"];
                }

                if (json.ContainsKey("status"))
                {
                    status = (string)json["status"];
                }

                if (json.ContainsKey("termId"))
                {
                    termId = (int)json["termId"];
                }
                
                if (json.ContainsKey("userCount"))
                {
                    userCount = (int)json["userCount"];
                }
                
                if (json.ContainsKey("courseType"))
                {
                    courseType = (int)json["courseType"];
                }
                
                if (json.ContainsKey("courseGroup"))
                {
                    courseGroup = (int)json["courseGroup"];
                }
                
                if (json.ContainsKey("test"))
                {
                    test = (int)json["test"];
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
    }

    public class ClassData
    {
        public List<ClassItem> data = new List<ClassItem>();

        public bool TryParse(JsonData json)
        {
            // The list is replaced before parsing. After a failure it holds only the items added
            // before the exception, and a null json gives an empty list and false.
            data = new List<ClassItem>();

            try
            {
                for(int i=0; i<json.Count; i++)
                {
                    data.Add(new ClassItem(json[i]));
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
        
        /// <summary>
        /// Linear scan that returns the first item with a matching classId. It returns null when
        /// nothing matches, including when data is empty.
        /// </summary>
        public ClassItem GetClassItem(int id)
        {
            foreach(ClassItem classItem in data)
            {
                if(classItem.classId == id)
                {
                    return classItem;
                }
            }

            return null;
        }
    }
}
