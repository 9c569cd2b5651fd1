/*
 * Builds a flat two-level dropdown for filtering mistakes: each top-level subject row is followed
 * by its sub-category rows. A sub-category value encodes level1Id * HighFactor plus a sub-item id.
 * OpenDefaultItem fills the lists and sizes the combo box from the combined names. RefreshTitle
 * shows the combined name for encoded values, and RenderDropdownList locks rows by category state
 * and highlights the current value.
 */
using System.Collections.Generic;
using FairyGUI;
using Scripts.Application;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class UniMistakeCombox : MistakeCombox
    {
        public UniMistakeCombox(GComboBox combox, MistakeSourceType sourceType) : base(combox, sourceType) { }

        /// <summary>
        /// Example: with HighFactor 1000 and subject 5 having sub-items with ids 1 and 2 from
        /// GetIDByIndex, the values are 5, 5001, 5002. The width is measured only from the combined
        /// "subject-sub" names, not from the subject rows.
        /// </summary>
        protected override void OpenDefaultItem(int currentId)
        {
            var itemText = new List<string>();
            var itemValue = new List<string>();
            var names = new List<string>();

            // 体系班
            for (var i = 0; i < level1Items.Count; i++)
            {
                // int.Parse throws on a value that is not numeric, which stops the whole build.
                var level1Id = int.Parse(level1Values[i]);
                {
                    itemText.Add(level1Items[i]);
                    itemValue.Add(level1Values[i]);
                }

                var level2Items = mSubCategories[level1Id];

                itemText.AddRange(level2Items);

                for (var level2 = 0; level2 < level2Items.Count; level2++)
                {
                    var itemId = level1Id * HighFactor + GetIDByIndex(level1Id, level2);

                    itemValue.Add(itemId.ToString());

                    names.Add($"{level1Items[i]}-{level2Items[level2]}");
                }
            }
            mCombox.width = UniversalUtils.CalculateTextWidth(names.ToArray(), mCombox.GetChild("title").asTextField, 98, 26);
            SetItems(itemText.ToArray(), itemValue.ToArray());
            RefreshTitle();
        }

        protected override void RefreshTitle()
        {
            // Only values above HighFactor are decoded; for a top-level value the title is left
            // unchanged.
            if (currentValue > HighFactor)
            {
                var data = GetSubjectId_Level2Index(currentValue);

                var level1Id = data.Key;
                var level2Index = data.Value;

                var level2Items = mSubCategories[level1Id];

                mCombox.title = $"{GetSubjectNameById(level1Id)}-{level2Items[level2Index]}";
            }
        }
        protected override void RenderDropdownList()
        {
            base.RenderDropdownList();
            // Row 0 is the fallback when no row matches currentValue.
            selectedIndex = 0;
            for (var i = 0; i < mList.numChildren; i++)
            {
                var item = mList.GetChildAt(i);
                var categoryCtrl = item.asCom.GetController("category");

                var colorCtrl = item.asCom.GetController("color");

                var itemValue = int.Parse(mCombox.values[i]);
                var selected = itemValue == currentValue;

                item.touchable = true;
                // Rows whose category controller is on page 0 become untouchable; all others are
                // made touchable again, because rows may be reused.
                if(categoryCtrl.selectedIndex == 0)
                {
                    item.touchable = false;
                }
                
                colorCtrl.selectedIndex = selected ? 1 : 0;
                // If several rows match, the last matching row is selected.
                selectedIndex = selected ? i : selectedIndex;
            }
            mList.ScrollToView(selectedIndex);
            mCombox.selectedIndex = selectedIndex;
            RefreshTitle();
        }
    }
}
