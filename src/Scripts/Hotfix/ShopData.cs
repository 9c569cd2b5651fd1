/*
 * Parses one shop product record from JSON into product, costume and price fields. Null JSON
 * leaves every field at 0.
 */
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    [HotClass]
    public class ShopData
    {
        /// <summary>
        /// 产品 ID，
        /// </summary>
        public int productId;

        /// <summary>
        /// 装备 ID，
        /// </summary>
        public int equipId;

        /// <summary>
        /// 装备类型
        /// </summary>
        public int costumeType;

        public int price;


        /// <summary>
        /// Parsing only runs for non-null JSON.
        /// </summary>
        public ShopData(JsonData json)
        {
            if (json != null)
            {
                Parse(json);
            }
        }

        /// <summary>
        /// Errors are logged, not thrown, and fields already assigned keep their values.
        /// </summary>
        private void Parse(JsonData json)
        {
            try
            {
                productId = json.ReadInt("id");
                var costumeIdString = json.ReadString("costumeId", "");
                // Strips brackets and quotes, so ["12"] becomes 12. When the remaining text is not
                // a single integer, for example 1,2, TryParse leaves equipId at 0.
                costumeIdString = costumeIdString.Replace("[", "");
                costumeIdString = costumeIdString.Replace("\"", "");
                costumeIdString = costumeIdString.Replace("]", "");
                costumeType = json.ReadInt("costumeType");
                int.TryParse(costumeIdString, out equipId);
                price = json.ReadInt("price");
            }
            catch (System.Exception e)
            {
                HotLog.Error("TryParse ShopData Exception: " + e);
            }

        }
    }
}
