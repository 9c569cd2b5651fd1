// Stand-in for the block IDE's IDEGUI.Data.ProductInfo (the block IDE is not here): one material
// (costume, sound, background) sold in the IDE's shop.
namespace IDEGUI.Data
{
    /// <summary>A material sold in the IDE's shop.</summary>
    public class ProductInfo
    {
        public long productId;
        public string materialId = string.Empty;
        public string name = string.Empty;
        public string desc = string.Empty;
        public string md5 = string.Empty;
        public int price;
        public int buyNum;

        /// <summary>Whether the learner owns it.</summary>
        public bool isHad;
    }
}
