/*
 * Plain container holding a gold amount, highlight items, practice chapters and a weekly coin
 * amount, with no behaviour.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using FairyGUI;
using Spine;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using Random = UnityEngine.Random;

namespace Scripts.Hotfix
{
    public class UnitFinishData
    {
        public int goldNum;
        /// <summary>
        /// Both lists start empty, so callers can add items or read Count without a null check.
        /// </summary>
        public List<HighLightItemData> highLightItemDatas = new List<HighLightItemData>();
        public List<MortonUnitChapter> practiceDatas = new List<MortonUnitChapter>();
        public int weeklyFinishCoin = 0;
    }
}
