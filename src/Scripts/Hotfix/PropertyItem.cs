/*
 * Builds the rows of a property inspector, one row per bound Property. Each PropertyItem subclass
 * wraps a FairyGUI component created from the "Hetu" package, shows the value of the Property
 * passed to SetProperty, and writes user edits back through that property's Value.Assign. A caller
 * constructs an item, calls SetProperty to bind it, and then hands it to a PropertyItemGroup,
 * which parents the item, stacks it below the previous one and grows the group's height. Per-field
 * settings such as read-only, ranges, asset type and option lists are read by reflection from
 * attributes on the owner's backing field named "m" plus the property name.
 */
using VeryFS.Creation.Runtime;
using UIObject = VeryFS.Creation.Runtime.UIObject;
using FairyGUI;
using System;
using UnityEngine;
using System.Reflection;
using Hetu.Block.Instructions;
using VeryFS.Framework.Runtime;
using Hetu.IDE;
using NativePlatformPlugin;
using System.Collections.Generic;
using System.Linq;
using VeryFS.Utilities;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Base row that holds the bound property, the FairyGUI object showing it, and an optional
    /// "readonly" controller; subclasses override SetProperty, call the base first, then bind their
    /// own widgets.
    /// </summary>
    public class PropertyItem
    {
        /// <summary>
        /// Null until SetProperty runs, so Group and every subclass event handler depend on
        /// SetProperty having been called first.
        /// </summary>
        protected Property mProperty;
        protected GObject mObject;
        /// <summary>
        /// Null when the component defines no controller named "readonly"; SetReadonly checks for
        /// this.
        /// </summary>
        protected Controller mReadonlyCtrl;

        /// <summary>
        /// String interpolation turns a null group into an empty string rather than null.
        /// </summary>
        public string Group => $"{mProperty.group}";

        /// <summary>
        /// Forwards to the wrapped object; PropertyItemGroup reads and writes this to stack items
        /// vertically.
        /// </summary>
        public Vector2 xy
        {
            set
            {
                mObject.xy = value;
            }
            get
            {
                return mObject.xy;
            }
        }

        public Vector2 size => mObject.size;

        public PropertyItem(GObject obj)
        {
            mObject = obj;
            // The controller is looked up once here and reused on every later SetProperty call.
            mReadonlyCtrl = obj.asCom.GetController("readonly");
        }

        public virtual void SetProperty(Property property)
        {
            mProperty = property;
            // The object's own text becomes the row label, showing the property name.
            mObject.text = property.Name;
            // Without a ReadOnlyAttribute the row is set editable, which clears any read-only
            // state left from an earlier binding of the same item.
            var ro = GetAttribute(property, typeof(ReadOnlyAttribute));
            SetReadonly(ro != null);
        }

        /// <summary>
        /// Only parents the object; its position is set afterwards by
        /// PropertyItemGroup.AddPropertyItem.
        /// </summary>
        public virtual void AddTo(PropertyItemGroup group)
        {
            group.Content.AddChild(mObject);
        }

        public virtual void RemoveFrom(PropertyItemGroup group)
        {
            // The group argument is not used; the object is detached from whatever parent it
            // currently has.
            mObject.RemoveFromParent();
        }

        protected virtual void SetReadonly(bool isReadonly)
        {
            // Turning off touch blocks all input to the row; controller page 1 shows the read-only
            // look and page 0 the editable one.
            mObject.touchable = !isReadonly;
            if (mReadonlyCtrl != null)
            {
                mReadonlyCtrl.selectedIndex = isReadonly ? 1 : 0;
            }
        }

        /// <summary>
        /// 获取property的对应字段定义上是否有特定类型的attribute定义，Attribute定义规则为property.Name基础上加m，如属性叫Color则字段为mColor。
        /// 找到返回true，否则返回false。
        /// </summary>
        /// <param name="property"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool HasAttribute(Property property, Type type)
        {
            // Discards the found attribute and reports only whether one exists.
            return TryGetAttribute(property, type, out _);
        }

        /// <summary>
        /// 获取property的对应字段定义上是否有特定类型的attribute定义，Attribute定义规则为property.Name基础上加m，如属性叫Color则字段为mColor。
        /// 找到返回true，否则返回false，找到的Attribute会输出给out参数。
        /// </summary>
        /// <param name="property"></param>
        /// <param name="type"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool TryGetAttribute(Property property, Type type, out Attribute result)
        {
            // Cleared first so that a missing field and a field without the attribute both end
            // with false and a null result.
            result = null;
            // Searches the owner's runtime type for a public or non-public instance field, for
            // example mColor for a property named Color; private fields declared on a base class
            // are not returned by this lookup.
            var field = property.owner.GetType().GetField($"m{property.Name}", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            if (null != field)
            {
                // With inherit set to false only attributes placed directly on the field count,
                // and if several match, the first in the returned array is used.
                var attributes = field.GetCustomAttributes(type, false);
                result = attributes.Length > 0 ? attributes[0] as Attribute : null;
            }
            return result != null;
        }

        /// <summary>
        /// 获取指定类型的Attribute定义，若无定义则返回null，规则为property.Name基础上加m，如属性叫Color则字段为mColor。
        /// </summary>
        /// <param name="property"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static Attribute GetAttribute(Property property, Type type)
        {
            // Same lookup as TryGetAttribute, but reports a miss as null instead of false.
            if (TryGetAttribute(property, type, out var result))
            {
                return result;
            }
            return null;
        }
    }

    /// <summary>
    /// 字符串类型的属性。
    /// </summary>
    public class StringPropertyItem : PropertyItem
    {
        /// <summary>
        /// Both this field and the input receive the same text on binding; only the input writes
        /// back.
        /// </summary>
        private GTextField mValue;
        private GTextInput mInputValue;
        private StringProperty mStringProperty;

        public StringPropertyItem() : base(UIPackage.CreateObject("Hetu", "PropertyString"))
        {
            mValue = mObject.asCom.GetChild("value").asTextField;
            mInputValue = mObject.asCom.GetChild("input").asTextInput;

            mInputValue.singleLine = true;
            // The string is committed when the input loses focus, not on each keystroke.
            mInputValue.onFocusOut.Add(OnInputChanged);
        }

        public override void SetProperty(Property property)
        {
            base.SetProperty(property);
            mStringProperty = property as StringProperty;
            mValue.text = mStringProperty.Value;
            mInputValue.text = mStringProperty.Value;
        }

        private void OnInputChanged()
        {
            // Whatever text the input holds, empty included, is written without any checks.
            mStringProperty.Value.Assign(mInputValue.text);
        }
    }

    /// <summary>
    /// 资源类型的属性
    /// </summary>
    public class AssetPropertyItem : PropertyItem
    {
        private GLoader mIcon;
        private GTextField mStringValue;
        private StringProperty mStringProperty;
        /// <summary>
        /// Page 0 shows the value as an icon and page 1 shows it as text.
        /// </summary>
        private Controller mTypeCtrl;
        /// <summary>
        /// Kept so the click handler can pass the asset type to the asset library popup.
        /// </summary>
        private int mAssetTypeId;

        public AssetPropertyItem() : base(UIPackage.CreateObject("Hetu", "PropertyAsset"))
        {
            mIcon = mObject.asCom.GetChild("icon").asLoader;
            mStringValue = mObject.asCom.GetChild("value").asTextField;
            mTypeCtrl = mObject.asCom.GetController("type");

            mObject.asCom.AddListener("click", OnBtnClicked, true);
        }

        public override void SetProperty(Property property)
        {
            base.SetProperty(property);
            var attr = GetAttribute(property, typeof(AssetItemAttribute)) as AssetItemAttribute;
            // The page is first chosen by name from the id; the two ids handled below then
            // override it by index, while any other id keeps the named page and fills no value.
            mTypeCtrl.SetSelectedPage($"{attr.id}");
            mStringProperty = property as StringProperty;
            mAssetTypeId = attr.id;
            var assetType = attr.id;
            if (assetType == 100008)
            {
                mStringValue.text = mStringProperty.Value;
                mTypeCtrl.selectedIndex = 1;
            }
            else if (assetType == 100009)
            {
                mIcon.url = UIView.GetItemUrl(mStringProperty.Value);
                mTypeCtrl.selectedIndex = 0;
            }
        }

        /// <summary>
        /// Nothing happens when no sprite is found for the property's owner object.
        /// </summary>
        private async void OnBtnClicked()
        {
            var so = ProjectRunner.Instance.Project.SpriteManager.FindSpriteFromObject(mProperty.owner);
            if (so != null)
            {
                // Awaits the popup's result, passing the asset type id, the sprite and two flags;
                // a result of 0 is treated as no selection.
                var ret = await VeryFacade.Instance.ShowWindowAsync("PopupAssetLibrary.Hetu", new object[] { mAssetTypeId, so, true, false }, true);
                if (ret != 0)
                {
                    var proxy = VeryFacade.Instance.RetrieveProxy("ProjectProxy") as ProjectProxy;
                    var asset = proxy.AssetLibrary.GetAsset(ret);
                    // An icon asset stores its name and refreshes the icon; a view asset stores
                    // the full package item URL and shows it as text; any other asset type changes
                    // nothing.
                    if (asset is UIIconAsset icon)
                    {
                        mStringProperty.Value.Assign(icon.Name);
                        mIcon.url = UIView.GetItemUrl(mStringProperty.Value);
                    }
                    else if (asset is UIViewAsset view)
                    {
                        var url = UIPackage.GetItemURL(view.package.Name, view.packageItem.name);
                        mStringProperty.Value.Assign(url);
                        mStringValue.text = url;
                    }
                }
            }
        }
    }

    /// <summary>
    /// 布尔类型的属性。
    /// </summary>
    public class BoolPropertyItem : PropertyItem
    {
        private GButton mCheckbox;
        private BoolProperty mBoolProperty;

        public BoolPropertyItem() : base(UIPackage.CreateObject("Hetu", "PropertyBool"))
        {
            // The whole row object is the checkbox button, and its onChanged event writes the
            // selected state back.
            mCheckbox = mObject.asButton;
            mCheckbox.onChanged.Add(OnCheckboxStateChanged);
        }

        public override void SetProperty(Property property)
        {
            base.SetProperty(property);
            mBoolProperty = property as BoolProperty;
            mCheckbox.selected = mBoolProperty.Value;
        }

        private void OnCheckboxStateChanged()
        {
            mBoolProperty.Value.Assign(mCheckbox.selected);
        }
    }

    /// <summary>
    /// 浮点型属性。
    /// </summary>
    public class FloatPropertyItem : PropertyItem
    {
        private GTextInput mInput;
        private FloatProperty mFloatProperty;

        public FloatPropertyItem() : base(UIPackage.CreateObject("Hetu", "PropertyFloat"))
        {
            mInput = mObject.asCom.GetChild("input").asTextInput;

            mInput.singleLine = true;
            mInput.onFocusOut.Add(OnInputChanged);
        }

        public override void SetProperty(Property property)
        {
            base.SetProperty(property);
            mFloatProperty = property as FloatProperty;
            mInput.text = $"{mFloatProperty.Value}";
        }

        private void OnInputChanged()
        {
            // The old value is captured first so an entry that fails to parse can be reverted; for
            // example, with 1.5 stored, typing "abc" puts "1.5" back. Parsing uses the current
            // culture's number format.
            float lastValue = mFloatProperty.Value;
            if (float.TryParse(mInput.text, out float result))
            {
                mFloatProperty.Value.Assign(result);
            }
            else
            {
                mInput.text = $"{lastValue}";
            }
        }
    }

    /// <summary>
    /// Slider row bound to either an IntProperty or a FloatProperty; the text input and the slider
    /// both edit the value and are kept in step through UpdateControlValue.
    /// </summary>
    public class SliderPropertyItem : PropertyItem
    {
        private GTextInput mInput;
        private GSlider mSlider;
        private FloatProperty mFloatProperty;
        private IntProperty mIntProperty;

        public SliderPropertyItem() : base(UIPackage.CreateObject("Hetu", "PropertySlider"))
        {
            mInput = mObject.asCom.GetChild("input").asTextInput;
            mSlider = mObject.asCom.GetChild("slider").asSlider;
            mInput.singleLine = true;

            mInput.onFocusOut.Add(OnInputChanged);

            mSlider.onChanged.Add(OnSliderChanged);
        }

        public override void SetProperty(Property property)
        {
            base.SetProperty(property);
            mIntProperty = property as IntProperty;
            // Both casts are tried; for any other property type both fields stay null and the
            // handlers and UpdateControlValue do nothing.
            mFloatProperty = property as FloatProperty;
            UpdateControlValue();

            // The int range is checked first, so a field carrying both attributes uses it; with
            // neither, the slider keeps the min and max from the component template.
            if (TryGetAttribute(property, typeof(IntRangeAttribute), out var attribute))
            {
                var range = attribute as IntRangeAttribute;
                mSlider.min = range.min;
                mSlider.max = range.max;
            }
            else if (TryGetAttribute(property, typeof(FloatRangeAttribute), out attribute))
            {
                var range = attribute as FloatRangeAttribute;
                mSlider.min = range.min;
                mSlider.max = range.max;
            }
        }

        private void OnInputChanged()
        {
            if (mIntProperty != null)
            {
                // Stored before parsing so invalid text can be replaced by the previous integer.
                float lastValue = (int)mIntProperty.Value;
                if (int.TryParse(mInput.text, out int result))
                {
                    mIntProperty.Value.Assign(result);
                }
                else
                {
                    mInput.text = $"{lastValue}";
                }
            }
            else if (mFloatProperty != null)
            {
                float lastValue = mFloatProperty.Value;
                if (float.TryParse(mInput.text, out float result))
                {
                    mFloatProperty.Value.Assign(result);
                }
                else
                {
                    mInput.text = $"{lastValue}";
                }
            }
            // Runs after either branch so the slider follows typed text and float text is
            // re-rounded for display.
            UpdateControlValue();
        }

        private void OnSliderChanged()
        {
            // Only one of the two fields is non-null, so the order of these checks has no effect.
            if (mFloatProperty != null)
            {
                mFloatProperty.Value.Assign((float)mSlider.value);
            }
            else if (mIntProperty != null)
            {
                // The cast truncates toward zero; a slider at 3.7 stores 3, and UpdateControlValue
                // then moves the slider back to 3.
                mIntProperty.Value.Assign((int)mSlider.value);
            }
            UpdateControlValue();
        }

        private void UpdateControlValue()
        {
            if (mIntProperty != null)
            {
                mInput.text = $"{mIntProperty.Value}";
                mSlider.value = mIntProperty.Value;
            }
            else if (mFloatProperty != null)
            {
                // The text is limited to three decimal places, while the slider gets the full
                // float value.
                mInput.text = KeepNDecimalPlaces.SafeRoundToString(mFloatProperty.Value.Value, 3, false);
                mSlider.value = mFloatProperty.Value;
            }
        }
    }

    /// <summary>
    /// 二维向量属性
    /// </summary>
    public class Vector2PropertyItem : PropertyItem
    {
        private GTextInput mXInput;
        private GTextInput mYInput;
        private Vector2Property mVector2Property;

        public Vector2PropertyItem() : base(UIPackage.CreateObject("Hetu", "PropertyVector2"))
        {
            mXInput = mObject.asCom.GetChild("inputX").asTextInput;
            mYInput = mObject.asCom.GetChild("inputY").asTextInput;

            mXInput.singleLine = true;
            mYInput.singleLine = true;

            mXInput.onFocusOut.Add(OnInputChanged);
            mYInput.onFocusOut.Add(OnInputChanged);
        }

        public override void SetProperty(Property property)
        {
            base.SetProperty(property);
            mVector2Property = property as Vector2Property;
            // The inner Value is the Vector2 itself; each component gets its own input.
            mXInput.text = $"{mVector2Property.Value.Value.x}";
            mYInput.text = $"{mVector2Property.Value.Value.y}";
        }

        /// <summary>
        /// Both inputs share this handler; the event sender decides which component is updated.
        /// </summary>
        private void OnInputChanged(EventContext context)
        {
            if (context.sender == mXInput)
            {
                ProcessInputValue(mXInput, true);
            }
            if (context.sender == mYInput)
            {
                ProcessInputValue(mYInput, false);
            }
        }

        private void ProcessInputValue(GTextInput input, bool x)
        {
            // Vector2 is a struct, so v is a copy, and the edited copy must be assigned back to
            // change the property.
            var v = mVector2Property.Value.Value;
            if (float.TryParse(input.text, out float result))
            {
                // Only the edited axis changes; with (1, 2) stored, typing 5 in the X input stores
                // (5, 2).
                v.x = x ? result : v.x;
                v.y = x ? v.y : result;
                mVector2Property.Value.Assign(v);
            }
            else
            {
                // On a parse failure only the edited input reverts, to its axis of the stored
                // vector.
                input.text = x ? $"{v.x}" : $"{v.y}";
            }
        }
    }

    /// <summary>
    /// 两个字符串描述，一个用于界面显示，一个作为mStringProperty.Value的值
    /// </summary>
    public class OptionPropertyItem : PropertyItem
    {
        /// <summary>
        /// The combo's items hold the displayed labels and its values hold the strings that are
        /// stored, aligned by index.
        /// </summary>
        private GComboBox mCombo;
        private StringProperty mStringProperty;

        /// <summary>
        /// Uses the same "PropertyObject" component as ObjectPropertyItem.
        /// </summary>
        public OptionPropertyItem() : base(UIPackage.CreateObject("Hetu", "PropertyObject"))
        {
            mCombo = mObject.asCom.GetChild("combo").asComboBox;

            mCombo.onChanged.Add(OnComboChanged);
        }

        /// <summary>
        /// 注意这里的property不是object.property。
        /// </summary>
        /// <param name="property"></param>
        public override void SetProperty(Property property)
        {
            base.SetProperty(property);
            mStringProperty = property as StringProperty;

            if (TryGetAttribute(property, typeof(StringOptionsAttribute), out var attribute))
            {
                var range = attribute as StringOptionsAttribute;
                // Labels are localized through I18NEx.Str while the values remain the raw option
                // strings.
                mCombo.items = range.options.Select(x => I18NEx.Str(x).Value).ToArray();
                mCombo.values = range.options;
            }
            else if (TryGetAttribute(property, typeof(DynamicOptionsAttribute), out var attribute2))
            {
                // 计算键值对。
                var project = ProjectRunner.Instance.Project as CreativeProject;
                // Options are built by the sprite that owns the property's owner object; its keys
                // become labels and its values become stored strings.
                var sprite = project.SpriteManager.FindSpriteFromObject(property.owner);
                var range = sprite.BuildOptions(property);
                mCombo.items = range.keys;
                mCombo.values = range.values;
            }

            // A stored value that matches no option is replaced by the first option, so binding
            // can change the property; with no options the value is left as it is.
            if (!mCombo.values.Contains(mStringProperty.Value.Value))
            {
                if (mCombo.values.Length > 0)
                {
                    mStringProperty.Value.Assign(mCombo.values[0]);
                }
            }

            mCombo.value = mStringProperty.Value;
        }

        private void OnComboChanged()
        {
            // The selected index picks the stored string from values, not the displayed label.
            var v = mCombo.values[mCombo.selectedIndex];
            mStringProperty.Value.Assign(v);
        }
    }

    /// <summary>
    /// Combo row that lets an object property reference another UIObject in the scene, or none.
    /// </summary>
    public class ObjectPropertyItem : PropertyItem
    {
        private GComboBox mCombo;
        private ObjectProperty mObjectProperty;

        public ObjectPropertyItem() : base(UIPackage.CreateObject("Hetu", "PropertyObject"))
        {
            mCombo = mObject.asCom.GetChild("combo").asComboBox;

            mCombo.onChanged.Add(OnComboChanged);
        }

        public override void SetProperty(Property property)
        {
            base.SetProperty(property);
            mObjectProperty = property as ObjectProperty;

            List<VeryFS.Creation.Runtime.Object> objects = new List<VeryFS.Creation.Runtime.Object>();
            // Walks every object under the global root, skipping the owner so an object cannot
            // pick itself and keeping only UIObject instances.
            VeryFS.Creation.Runtime.Object.context.global.root.Traverse<VeryFS.Creation.Runtime.Object>(x =>
            {
                if (ReferenceEquals(x, property.owner))
                {
                    return;
                }

                if (x is UIObject)
                {
                    objects.Add(x);
                }
            });

            var names = objects.Select(x => x.Name).ToList();
            var ids = objects.Select(x => x.Id).ToList();
            // "None" with an empty id sits at index 0, keeping names and ids aligned; objects A
            // with id "a1" and B with id "b2" give items [None, A, B] and values ["", "a1", "b2"].
            names.Insert(0, "None");
            ids.Insert(0, "");
            mCombo.items = names.ToArray();
            mCombo.values = ids.ToArray();

            var o = mObjectProperty.Value.Value;
            // A null reference selects the "None" entry through its empty id.
            if (o == null)
            {
                mCombo.value = "";
            }
            else
            {
                mCombo.value = o.Id;
            }
        }

        private void OnComboChanged()
        {
            var id = mCombo.values[mCombo.selectedIndex];
            // The empty id of "None" clears the reference; any other id is looked up under the
            // global root by matching Id.
            if (string.IsNullOrEmpty(id))
            {
                mObjectProperty.Value.Assign(null);
            }
            else
            {
                var o = VeryFS.Creation.Runtime.Object.context.global.root.Select(x => x.Id == id);
                mObjectProperty.Value.Assign(o);
            }
        }
    }

    /// <summary>
    /// Color row with a swatch, an alpha bar, an eyedropper button and a popup color picker.
    /// </summary>
    public class ColorPropertyItem : PropertyItem
    {
        private FairyGUI.GGraph mColorGraph;
        private FairyGUI.GProgressBar mColorAlpha;
        private VeryFS.Creation.Runtime.ColorProperty mColorProperty;
        private VeryFS.Creation.Editor.Painter.UIColorPicker mColorPicker;

        public ColorPropertyItem() : base(FairyGUI.UIPackage.CreateObject("Hetu", "PropertyColor"))
        {
            // One picker is created per row and reused for every popup.
            mColorPicker = new VeryFS.Creation.Editor.Painter.UIColorPicker("Hetu", "ColorPicker");
            mColorPicker.RegisterValueChanged(OnColorPickerValueChanged);

            var item = mObject.asCom.GetChild("colorItem").asCom;
            mColorGraph = item.GetChild("color").asGraph;
            mColorAlpha = item.GetChild("alpha").asProgress;
            // A maximum of 255 lets the bar show alpha on the byte scale.
            mColorAlpha.max = 255;
            item.AddListener("sucker", OnSuckerClicked, true);
            item.AddListener("color", OnColorClicked, true);
        }

        public override void SetProperty(Property property)
        {
            base.SetProperty(property);
            // A direct cast, so binding any other property type throws InvalidCastException.
            mColorProperty = (ColorProperty)property;
            UpdateUI();
        }

        private async void OnSuckerClicked()
        {
            // The eyedropper is awaited, and the picked color is stored through SetColor.
            var suckProgram = new VeryFS.Creation.Editor.Painter.UIColorSucker();
            var color = await suckProgram.StartSuckColor();
            SetColor(color);
        }

        private void OnColorClicked()
        {
            // The picker is seeded with the stored color before it pops up anchored to this row.
            mColorPicker.SetColor(mColorProperty.Value.Value);
            GRoot.inst.ShowPopup(mColorPicker.Object, mObject);
        }

        private void SetColor(UnityEngine.Color color)
        {
            // Both the eyedropper and the picker go through here, so the UI is refreshed after
            // every store.
            mColorProperty.Value.Assign(color);
            UpdateUI();
        }

        private void UpdateUI()
        {
            var color = mColorProperty.Value.Value;
            // The swatch is drawn fully opaque, so transparency appears only in the alpha bar.
            mColorGraph.color = new Color32(color.r, color.g, color.b, 255);
            mColorAlpha.value = color.a;
        }

        private void OnColorPickerValueChanged(VeryFS.Creation.Editor.Painter.UIControl control)
        {
            var color = mColorPicker.Color;
            SetColor(color);
        }
    }

    /// <summary>
    /// Titled panel whose content component holds property items stacked top to bottom, growing its
    /// own height as items are added.
    /// </summary>
    public class PropertyItemGroup
    {
        /// <summary>
        /// Static, so it is shared by every group; the gap is added above each item, the first
        /// included.
        /// </summary>
        public static float ItemGap = 4;

        private GComponent mComponent;
        private GComponent mContent;
        private GTextField mTitle;
        /// <summary>
        /// Space below contentHost in the template, kept each time the group is resized.
        /// </summary>
        private float mBottomGap;

        public GComponent Content => mContent;

        public string Title { set => mTitle.text = value; }

        private List<PropertyItem> mItems = new List<PropertyItem>();

        public PropertyItemGroup(GComponent component)
        {
            mComponent = component;
            mTitle = mComponent.GetChild("title").asTextField;
            // A fresh empty component placed over contentHost's bounds that follows its width
            // through a relation.
            mContent = UIObjectFactory.NewObject(FairyGUI.ObjectType.Component).asCom;
            mComponent.AddChild(mContent);

            var contentHost = mComponent.GetChild("contentHost");
            mContent.size = contentHost.size;
            mContent.xy = contentHost.xy;
            mContent.AddRelation(contentHost, RelationType.Width);
            // For example, with a group height of 100 and contentHost at y 30 with height 50, the
            // gap is 20.
            mBottomGap = mComponent.height - contentHost.y - contentHost.height;
        }

        public void AddPropertyItem(PropertyItem item)
        {
            item.AddTo(this);
            // The previous item is read before the new one is added to the list.
            var previous = mItems.Count > 0 ? mItems[mItems.Count - 1] : null;
            mItems.Add(item);

            float y = 0;
            if (previous != null)
            {
                // The new item starts below the previous one; a previous item at y 4 with height
                // 30 puts the next at 34 + 4 = 38, while the first item sits at 4.
                y = previous.xy.y + previous.size.y;
            }

            item.xy = new Vector2(0, y + ItemGap);
            // The height is the content offset plus the new item's bottom plus the bottom gap;
            // with content at y 30, the item at 38 with height 30 and a gap of 20, it becomes 118.
            mComponent.height = mContent.y + item.xy.y + item.size.y + mBottomGap;
        }

        /// <summary>
        /// Detaches every item and empties the list but leaves the group's height as it was; the
        /// next item added starts again at y equal to ItemGap.
        /// </summary>
        public void Clear()
        {
            foreach (var item in mItems)
            {
                item.RemoveFrom(this);
            }
            mItems.Clear();
        }
    }
}
