// Stand-in for the block IDE's material shop data (the block IDE is not here): the products of the
// shop, read from the server's JSON.
using System.Collections.Generic;
using System.Threading.Tasks;
using Config;
using LitJson;

namespace IDEGUI.Data
{
    /// <summary>The products of the IDE's shop.</summary>
    public class DataMaterials
    {
        /// <summary>The products, in the server's order.</summary>
        public readonly List<ProductInfo> ProductList = new List<ProductInfo>();

        private readonly Dictionary<RoleType, List<RoleInfo>> mRoles = new Dictionary<RoleType, List<RoleInfo>>();
        private readonly Dictionary<RoleType, List<string>> mTags = new Dictionary<RoleType, List<string>>();

        /// <summary>The role library materials of <paramref name="type"/> (none until set).</summary>
        public Task<RoleInfos> GetMaterialsByType(RoleType type)
        {
            return Task.FromResult(new RoleInfos(mRoles.TryGetValue(type, out var list) ? list.ToArray() : new RoleInfo[0]));
        }

        /// <summary>The tags of <paramref name="type"/>'s materials (none until set).</summary>
        public Task<List<string>> GetTagsByType(RoleType type)
        {
            return Task.FromResult(mTags.TryGetValue(type, out var list) ? new List<string>(list) : new List<string>());
        }

        /// <summary>Forgets every product.</summary>
        public void Reset()
        {
            ProductList.Clear();
        }

        /// <summary>The product for material <paramref name="materialId"/>, or null.</summary>
        public ProductInfo GetProductByMaterialId(string materialId)
        {
            return ProductList.Find(p => p.materialId == materialId);
        }

        /// <summary>
        /// Replaces the products with those of <paramref name="data"/>: an array of objects, or
        /// an object holding one under "list" (keys productId, materialId, name, desc, md5,
        /// price, buyNum, isHad).
        /// </summary>
        public void ParseProduct(JsonData data)
        {
            ProductList.Clear();
            UpdateProducts(data);
        }

        /// <summary>Adds the products of <paramref name="data"/>, replacing those with the same productId.</summary>
        public void UpdateProducts(JsonData data)
        {
            if (data == null)
            {
                return;
            }
            if (data.IsObject && data.ContainsKey("list"))
            {
                data = data["list"];
            }
            if (data == null || !data.IsArray)
            {
                return;
            }
            for (int i = 0; i < data.Count; i++)
            {
                var o = data[i];
                if (o == null || !o.IsObject)
                {
                    continue;
                }
                var p = new ProductInfo
                {
                    productId = ReadLong(o, "productId"),
                    materialId = ReadString(o, "materialId"),
                    name = ReadString(o, "name"),
                    desc = ReadString(o, "desc"),
                    md5 = ReadString(o, "md5"),
                    price = (int)ReadLong(o, "price"),
                    buyNum = (int)ReadLong(o, "buyNum"),
                    isHad = o.ContainsKey("isHad") && o["isHad"] != null && o["isHad"].IsBoolean && (bool)o["isHad"],
                };
                ProductList.RemoveAll(x => x.productId == p.productId);
                ProductList.Add(p);
            }
        }

        private static string ReadString(JsonData o, string key)
        {
            return o.ContainsKey(key) && o[key] != null ? o[key].ToString() : string.Empty;
        }

        private static long ReadLong(JsonData o, string key)
        {
            if (!o.ContainsKey(key) || o[key] == null)
            {
                return 0;
            }
            long.TryParse(o[key].ToString(), out var v);
            return v;
        }
    }
}
