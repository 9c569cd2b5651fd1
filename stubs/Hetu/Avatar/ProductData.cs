// Stand-in for the avatar shop's Hetu.Avatar.ProductData (the avatar module is not here): the
// goods the avatar can wear or stand before, as the goods table lists them.
using System.Collections.Generic;

namespace Hetu.Avatar
{
    /// <summary>One good of the avatar shop.</summary>
    public class ProductData
    {
        /// <summary>
        /// Every good of the goods table, in table order. The table is not here, so the list
        /// starts empty; whoever reads a goods table adds its rows.
        /// </summary>
        public static readonly List<ProductData> ProductList = new List<ProductData>();

        /// <summary>The good's id (its equip id).</summary>
        public int ID;

        /// <summary>The good's shown name.</summary>
        public string Name = string.Empty;

        /// <summary>The good's resource name (icon in the 3DPlayer package, prefab under its kind's folder).</summary>
        public string Res = string.Empty;

        /// <summary>The kind of good.</summary>
        public GoodsType Type;
    }
}
