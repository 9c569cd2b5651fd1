/*
 * Collects category entries for the fixed subject ids in mSubjectIds. For each id whose string
 * form is a key in the JSON object, every element under that key is parsed into a CategoryData and
 * appended to mAllCategories, in id order.
 */
using System.Collections.Generic;
using VeryFS.Framework.App;
using LitJson;


namespace Scripts.Hotfix
{
	public class ActivityCategoryModel : Model
    {
        private int[] mSubjectIds = new int[] { 11, 17, 19, 21 };

        public List<CategoryData> mAllCategories = new List<CategoryData>();

        public void FromJson(JsonData data)
        {
			foreach (var item in mSubjectIds)
			{
                if(data.ContainsKey(item.ToString()))
				{
                    JsonData jsonData = data[item.ToString()];

                    foreach (JsonData data2 in jsonData)
                    {
                        CategoryData category;
                        category = new CategoryData();
                        category.Parse(data2);
                        mAllCategories.Add(category);
                    }
                }
			}
            
        }
    }
}
