/*
 * Builds SubjectItem objects from a JSON array into a new list on every call. A failure while
 * indexing returns false, with the items added so far kept.
 */
using System.Collections.Generic;
using LitJson;

namespace Scripts.Hotfix
{
    public class SubjectsData
    {
        public List<SubjectItem> data;

        public bool TryParse(JsonData json)
        {
            data = new List<SubjectItem>();

            try
            {
                for(int i=0; i<json.Count; i++)
                {
                    data.Add(new SubjectItem(json[i]));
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
