/*
 * Pairs an ItemType tag with an untyped payload object, held in two public mutable fields.
 */
using LitJson;
using PureMVC.Interfaces;

namespace Scripts.Hotfix
{
    class ItemData
    {
        public ItemType itemType;
        public object data;

        public ItemData(ItemType itemType, object data)
        {
            this.itemType = itemType;
            this.data = data;
        }
    }
}
