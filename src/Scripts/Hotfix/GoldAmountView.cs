/*
 * Displays a gold amount and animates increases to it. SetGoldNum sets both the text and the
 * tracked count. SetHightLightData loads bonus items and rewinds to the first one.
 * ShowHighLightText then plays the addLight transition once per item and adds each item's gold at
 * the transition hook. ShowGoldAnimation counts the text from the tracked value to any target.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    public struct SpacingConfig
    {
        public float TopSpacing { get; set; }
        public float BottomSpacing { get; set; }

        public SpacingConfig(float topSpacing, float bottomSpacing)
        {
            TopSpacing = topSpacing;
            BottomSpacing = bottomSpacing;
        }
    }

    public class GoldAmountView
    {
        public GComponent View;
        
        private GTextField _goldTextField;
        private GTextField _highLightTextField;
        private GComponent _highLightTextCom;

        private List<HighLightItemData> _highLightItemDatas;
        /// <summary>
        /// Index of the next item to show. SetHightLightData sets it to 0, and it advances each
        /// time a transition finishes.
        /// </summary>
        private int _curHighLightIndex = 0;
        
        /// <summary>
        /// The value the text currently represents; every count animation starts from it, so it
        /// must stay in step with the display.
        /// </summary>
        private int _curGoldCount = 0;
        
        
        public GoldAmountView(GComponent view)
        {
            View = view;
            Init();
        }
        
        private void Init()
        {
            _goldTextField = View.GetChild("gold").asTextField;
            _highLightTextCom = View.GetChild("light").asCom;
            _highLightTextField = _highLightTextCom.GetChild("title").asTextField;
        }

        public void SetGoldNum(int goldNum)
        {
            _goldTextField.text = goldNum.ToString();
            _curGoldCount = goldNum;
        }

        private void SetHighLightText(string highLightText)
        {
            _highLightTextField.text = highLightText;
        }
        /// <summary>
        /// 展示金币高光增加动画
        /// </summary>
        /// <param name="onComplete"></param>
        public void ShowHighLightText(Action onComplete = null)
        {
            // Ends the chain and calls onComplete when the list is empty or every item has been
            // shown.
            if (_highLightItemDatas.Count <= 0 ||
                _curHighLightIndex >= _highLightItemDatas.Count)
            {
                onComplete?.Invoke();
                return;
            }

            HighLightItemData data = _highLightItemDatas[_curHighLightIndex];
            
            // The text has two lines: the item's title, then a plus sign with its gold amount and
            // a fixed suffix.
            string highLightText = $"{data.title}\n+{data.goldNum}金币";
            
            SetHighLightText(highLightText);

            var transition = View.GetTransition("addLight");
            // Each finished transition advances the index and recurses, so items play strictly in
            // order; the index is reset only when new data is set, so a second call without new
            // data shows nothing.
            transition.Play(() =>
            {
                _curHighLightIndex++;
                ShowHighLightText(onComplete);
            });

            // When the hook fires, the text counts up from the tracked value by this item's gold,
            // e.g. 100 to 120 for goldNum 20. _curGoldCount moves to 120 at once, so the next item
            // starts there.
            transition.SetHook("addLight", () =>
            {
                UIUtil.PlayNumberChangeAnim(_goldTextField, "{0}", _curGoldCount, data.goldNum + _curGoldCount, 30, null,
                    () =>
                    {
                    });
                _curGoldCount += data.goldNum;
                AudioUtil.PlaySound("audio/unitfinish/gold_hit.mp3");
            });
        }
        
        /// <summary>
        /// 展示金币数量变化动画
        /// </summary>
        /// <param name="target"></param>
        /// <param name="callback"></param>
        public void ShowGoldAnimation(int target, Action callback)
        {
            UIUtil.PlayNumberChangeAnim(_goldTextField, "{0}", _curGoldCount, target, 30,
                () =>
                {
                    // _curGoldCount keeps its old value until this callback stores target, so a
                    // call made before then still starts from the old count.
                    _curGoldCount = target;
                    callback?.Invoke();
                },
                () =>
                {
                    // Plays the hit sound only on frames where Time.frameCount is divisible by 5,
                    // so repeated calls give at most one sound per five frames.
                    if (Time.frameCount % 5 == 0)
                    {
                        AudioUtil.PlaySound("audio/unitfinish/gold_hit.mp3");
                    }
                });
        }

        public void SetHightLightData(List<HighLightItemData> hliDatas)
        {
            // The list is kept by reference, not copied, and must be set before ShowHighLightText,
            // which reads its Count.
            _highLightItemDatas = hliDatas;
            _curHighLightIndex = 0;
        }
    }
}
