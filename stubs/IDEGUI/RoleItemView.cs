// Stand-in for the block IDE's IDEGUI.RoleItemView (the block IDE is not here): one role of the
// IDE's role picker, with the shop entry that unlocks it. The IDE's shop is not here, so a
// purchase never goes through: the role stays locked.
using System.Threading.Tasks;
using IDEGUI.Data;

namespace IDEGUI
{
    /// <summary>One role of the IDE's role picker and the shop entry that unlocks it.</summary>
    public class RoleItemView
    {
        /// <summary>The shop entry of the role (its price, whether it is owned).</summary>
        public ProductInfo ProductInfo { get; }

        public RoleItemView(ProductInfo productInfo)
        {
            ProductInfo = productInfo ?? new ProductInfo();
        }

        /// <summary>
        /// Buys the role. With no shop here the purchase is refused: false, and the role stays
        /// locked (ProductInfo.isHad is left as it is).
        /// </summary>
        public Task<bool> PurchaseAsync()
        {
            return Task.FromResult(false);
        }
    }
}
