/*
 * Rebuilds mAllCategories from a JSON collection. The list is replaced on each call, each element
 * is parsed into a CategoryData in order, and a null argument leaves the new list empty.
 */
using System.Collections.Generic;
using VeryFS.Framework.App;
using LitJson;


namespace Scripts.Hotfix
{
    public class ExtendedCategoryModel : Model
    {
        public List<CategoryData> mAllCategories = new List<CategoryData>();

        public void FromJson(JsonData data)
        {
            mAllCategories = new List<CategoryData>();
            if (data != null)
            {
                foreach (JsonData jsonData in data)
                {
                    CategoryData category;
                    category = new CategoryData();
                    category.Parse(jsonData);
                    mAllCategories.Add(category);
                }
            }
        }
    }
}
