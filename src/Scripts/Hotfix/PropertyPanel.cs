/*
 * Shows a sprite's extended properties in a grouped, scrolling FairyGUI list and rebuilds it when
 * the sprite reports a relevant change. SetSprite moves the change subscription, returns the
 * in-use items to the pool and clears the groups and the list. For each property allowed on the
 * panel, GetOrCreate then picks a matching editor item (pooled or new), and AddPropertyItem files
 * it under its named group. Editor items are reused by class across rebuilds.
 */
using FairyGUI;
using System.Collections.Generic;
using VeryFS.Creation.Runtime;
namespace Scripts.Hotfix
{
    using Hetu.IDE;
    using ValueType = VeryFS.Creation.Runtime.ValueType;

    public class PropertyPanel
    {
        /// <summary>
        /// Each child is named after a group and carries a PropertyItemGroup in its data.
        /// </summary>
        GList mItemGroupList;
        /// <summary>
        /// Idle editor items kept for reuse; an item sits either here or in mUsedPropertyItems.
        /// </summary>
        List<PropertyItem> mPropertyPool = new List<PropertyItem>();
        /// <summary>
        /// Items bound to the current sprite; all of them go back to the pool at the start of each
        /// SetSprite.
        /// </summary>
        List<PropertyItem> mUsedPropertyItems = new List<PropertyItem>();
        List<PropertyItemGroup> mGroups = new List<PropertyItemGroup>();
        Sprite mSprite;
        GComponent mRoot;
        public PropertyPanel(GComponent panel)
        {
            mRoot = panel;
            mItemGroupList = panel.GetChild("itemGroups").asList;
        }

        /// <summary>
        /// Drops the reference only when the given sprite is the one shown, so deleting another
        /// object leaves the panel alone.
        /// </summary>
        public void ClearSprite(Sprite sprite)
        {
            if (ReferenceEquals(sprite, mSprite))
            {
                mSprite = null;
            }
        }


        public void SetSprite(Sprite sprite)
        {
            // Unsubscribe from the previous sprite first, so the panel listens only to the sprite
            // it shows.
            if (mSprite != null)
            {
                mSprite.GetObject().onPropertyChanged -= HandlePropertyChanged;
            }

            Object obj = sprite?.GetObject();
            mSprite = sprite;
            if (sprite != null)
            {
                // Removing before adding keeps a single subscription when the same sprite is set
                // again, as HandlePropertyChanged does.
                obj.onPropertyChanged -= HandlePropertyChanged;
                obj.onPropertyChanged += HandlePropertyChanged;
            }


            // Groups are cleared here because they live on as data of pooled list components,
            // which AddPropertyItem reuses.
            foreach (var group in mGroups)
            {
                group.Clear();
            }
            mGroups.Clear();

            //return all
            for(int i=0;i<mUsedPropertyItems.Count;i++)
            {
                mPropertyPool.Add(mUsedPropertyItems[i]);
            }
            mUsedPropertyItems.Clear();

            //reset group list
            mItemGroupList.RemoveChildrenToPool();
            if (sprite != null)
            {
                // Properties are added in ExtendProperties order, so groups appear in the order
                // their first property is met.
                Property[] properties = sprite.ExtendProperties;
                foreach (var prop in properties)
                {
                    //根据ShouldShowPropertyOnPanel确定是否显示
                    if(!mSprite.ShouldShowPropertyOnPanel(prop))
                    {
                        continue;
                    }
                    // GetOrCreate returns null for value types it has no editor for, and
                    // AddPropertyItem ignores null, so those properties are not shown.
                    PropertyItem property = GetOrCreate(prop);
                    AddPropertyItem(property);
                }
            }

            //Adjust touch enabled of group list
            mItemGroupList.scrollPane.touchEffect = mItemGroupList.scrollPane.contentHeight > mItemGroupList.scrollPane.viewHeight;
            // Drag and wheel scrolling are enabled only when the content is taller than the view;
            // for example, 600 px of rows in a 400 px view turns both on.
            mItemGroupList.scrollPane.mouseWheelEnabled = mItemGroupList.scrollPane.contentHeight > mItemGroupList.scrollPane.viewHeight;
        }
        void HandlePropertyChanged(Property property)
        {
            // Changes are ignored while no sprite is set or the panel is hidden.
            if (mSprite == null || !mRoot.visible)
            {
                return;
            }

            // A relevant change rebuilds the whole panel by setting the same sprite again, which
            // reruns the show filter, so rows can appear or vanish.
            if(mSprite.ShouldUpdatePropertyPanel(property))
            {
                SetSprite(mSprite);
            }
        }
        void AddPropertyItem(PropertyItem item)
        {
            if (item == null)
            {
                return;
            }

            // Groups are looked up by child name, so items with the same Group string share one
            // component.
            GObject group = mItemGroupList.GetChild(item.Group);
            if (group == null)
            {
                group = mItemGroupList.AddItemFromPool();
                group.name = item.Group;
                // Pooled components keep their PropertyItemGroup in data, so a group object is
                // created only once per component.
                if (group.data == null)
                {
                    group.data = new PropertyItemGroup(group.asCom);
                }
                mGroups.Add(group.data as PropertyItemGroup);
            }
            var data = group.data as PropertyItemGroup;
            data.Title = item.Group;
            data.AddPropertyItem(item);
        }
        PropertyItem GetOrCreate(Property property)
        {
            if (property == null)
            {
                return null;
            }
            PropertyItem result = null;
            bool isex = false;
            // Each case picks an editor class from the value type and the property's attributes
            // and prefers a pooled instance of that class. isex records that the item came from
            // the pool. Types not listed leave result null.
            switch (property.Type)
            {
                case ValueType.Link:
                    result = mPropertyPool.Find(x => x is ObjectPropertyItem);
                    isex = result != null;
                    if (result == null)
                    {
                        result = new ObjectPropertyItem();
                    }
                    break;
                case ValueType.Bool:
                    result = mPropertyPool.Find(x => x is BoolPropertyItem);
                    isex = result != null;
                    if (result == null)
                    {
                        result = new BoolPropertyItem();
                    }
                    break;
                case ValueType.Color:
                    result = mPropertyPool.Find(x => x is ColorPropertyItem);
                    isex = result != null;
                    if (result == null)
                    {
                        result = new ColorPropertyItem();
                    }
                    break;
                case ValueType.String:
                    // An asset attribute takes priority, so a string that also has an options
                    // attribute still gets an AssetPropertyItem.
                    if (PropertyItem.TryGetAttribute(property, typeof(AssetItemAttribute), out _))
                    {
                        result = mPropertyPool.Find(x => x is AssetPropertyItem);
                        isex = result != null;
                        if (result == null)
                        {
                            result = new AssetPropertyItem();
                        }
                    }
                    else if (PropertyItem.HasAttribute(property, typeof(StringOptionsAttribute)) || PropertyItem.HasAttribute(property, typeof(DynamicOptionsAttribute)))
                    {
                        result = mPropertyPool.Find(x => x is OptionPropertyItem);
                        isex = result != null;
                        if (result == null)
                        {
                            result = new OptionPropertyItem();
                        }
                    }
                    else
                    {
                        result = mPropertyPool.Find(x => x is StringPropertyItem);
                        isex = result != null;
                        if (result == null)
                        {
                            result = new StringPropertyItem();
                        }
                    }
                    break;
                case ValueType.Vector:
                    result = mPropertyPool.Find(x => x is Vector2PropertyItem);
                    isex = result != null;
                    if (result == null)
                    {
                        result = new Vector2PropertyItem();
                    }
                    break;
                case ValueType.Int:
                case ValueType.Float:
                    // Int and Float share editors: a range attribute gives a slider, and otherwise
                    // either type gets a FloatPropertyItem.
                    if (PropertyItem.HasAttribute(property, typeof(FloatRangeAttribute)) || PropertyItem.HasAttribute(property, typeof(IntRangeAttribute)))
                    {
                        result = mPropertyPool.Find(x => x is SliderPropertyItem);
                        isex = result != null;
                        if (result == null)
                        {
                            result = new SliderPropertyItem();
                        }
                    }
                    else
                    {
                        result = mPropertyPool.Find(x => x is FloatPropertyItem);
                        isex = result != null;
                        if (result == null)
                        {
                            result = new FloatPropertyItem();
                        }
                    }
                    break;
            }
            if (result != null)
            {
                if (isex)
                {
                    // Find returns the first pooled match, and removing it keeps that item from
                    // being handed out twice in one rebuild.
                    mPropertyPool.Remove(result);
                }
                mUsedPropertyItems.Add(result);
                result.SetProperty(property);
            }
            return result;
        }
    }

}
