/*
 * Shows the result panel for one submitted answer: the correct rate and its style, time used,
 * answered/total counts, and a virtual list of ExamPaperQuestionListItem sections, one per
 * question group. Init binds the children and controllers, starts a loading spinner and enters the
 * Loading state. Callers switch state with SetLoadingState and supply the again-button action
 * through SetRetryRequest. SetData fills the texts, rebuilds the sections and then, a few frames
 * later, shrinks the list to the measured section heights, clamped between MinListHeight and
 * MaxListHeight. Section wrappers are cached per row object, so a recycled row keeps its single
 * wrapper.
 */
using FairyGUI;
using System;
using System.Collections.Generic;
using UnityEngine;
using Cysharp.Threading.Tasks;

namespace Scripts.Hotfix
{
    public class ExamPaperSubmitDetail
    {
        /// <summary>
        /// The values map by position onto the loading_state controller pages: Normal 0, Loading 1,
        /// Fail 2.
        /// </summary>
        public enum DetailLoadingState
        {
            Normal,
            Loading,
            Fail
        }
        public GObject go;
        public ExamAnswerInfo data;
        /// <summary>
        /// Sets the list height before measuring, and is the upper clamp for the final height.
        /// </summary>
        private const int MaxListHeight = 596;

        private const int MinListHeight = 120;

        private GTextField mCorrectValue;
        private GTextField mRetryAnswerBtn;
        private GTextField mUseTime;
        private GTextField mQuestionCount;
        private GButton mLookAnalysisBtn;
        private GButton mExitBtn1;
        private GList mList1;
        private GLoader mClose;
        protected VeryFS.Framework.Utility.UISpineLoader mEFfectSpine;
        private Controller mPanelStyleController;
        private Controller mCorrectStyleController;
        private Controller mMarkStyleController;
        private Controller mLoadingStateController;

        public ExamPaperSubmitDetail(GObject obj, Action closeCallBack, Action<int> clickQuestionCallback = null)
        {
            this.go = obj;
            this.onCloseCallBack = closeCallBack;
            this.mClickQuestionCallback = clickQuestionCallback;
            Init();
        }

        List<List<ExamQuestionDetailInfo>> listData;
        List<string> names;

        Action onCloseCallBack;
        Action<int> mClickQuestionCallback;
        Action onRetryRequest;
        List<ExamPaperQuestionListItem> listItemData = new List<ExamPaperQuestionListItem>();
        /// <summary>
        /// Keyed by row object because the virtual list recycles rows; each object gets one wrapper
        /// and one click handler.
        /// </summary>
        Dictionary<GObject, ExamPaperQuestionListItem> mItemByObj = new Dictionary<GObject, ExamPaperQuestionListItem>();
        GButton mAgainBtn;
        GLoader3D mEffectLoader;

        public void SetData(ExamAnswerInfo info)
        {
            this.data = info;
            RefreshUI();
            // Scrolls back to the top so a new result does not open at the previous scroll offset.
            mList1.scrollPane.percY = 0f;
        }

        public void SetBgStyle(int i)
        {
            mPanelStyleController.SetSelectedIndex(i);
        }

        void Init()
        {
            mClose = go.asCom.GetChild("Close").asLoader;
            mUseTime = go.asCom.GetChild("UseTime").asTextField;
            mQuestionCount = go.asCom.GetChild("QuestionCount").asTextField;
            mCorrectValue = go.asCom.GetChild("CorrectValue").asTextField;
            mList1 = go.asCom.GetChild("List1").asList;
            mAgainBtn = go.asCom.GetChild("AgainBtn").asButton;
            mEffectLoader = go.asCom.GetChild("EffectLoader").asLoader3D;
            this.mPanelStyleController = go.asCom.GetController("bg_style");
            this.mCorrectStyleController = go.asCom.GetController("correctStyle");
            this.mMarkStyleController = go.asCom.GetController("mark_style");
            this.mLoadingStateController = go.asCom.GetController("loading_state");

            mEFfectSpine = VeryFS.Framework.Utility.UISpineLoader.LoadSpine(mEffectLoader, "prefab/eff_loading_common.prefab", 0.65f);

            mClose.onClick.Set(() =>
            {
                if (onCloseCallBack != null)
                {
                    onCloseCallBack();
                }
            });

            mList1.SetVirtual();
            mList1.itemRenderer = RenderListItem;

            mAgainBtn.onClick.Set(OnAgainBtnClick);
            // The panel shows the loading page until a caller picks another state.
            SetLoadingState(DetailLoadingState.Loading);
        }

        private void OnAgainBtnClick()
        {
            onRetryRequest?.Invoke();
        }   
        
        public void SetLoadingState(DetailLoadingState s)
        {
            mLoadingStateController.SetSelectedIndex((int)s);
        }

        public void SetRetryRequest(Action c)
        {
            onRetryRequest = c;
        }
        void RefreshUI()
        {
            var rate = data.GetCorrectRate();
            // The int cast truncates, so 87.6 is shown as "87", with the percent sign in a smaller
            // font through the size tag.
            mCorrectValue.text = $"{(int)rate}[size=40]%[/size]";
            // Style 1 is used only when the rate reaches 100.
            mCorrectStyleController.SetSelectedIndex(rate < 100 ? 0 : 1);
            mMarkStyleController.SetSelectedIndex( data.IsHasProgramming() ? 0 : 1);
            mUseTime.text = "答题用时：" + data.GetCostTimeStr();
            mQuestionCount.text = $"答题数量：{data.GetReplyNum()}/{data.GetTotalNum()}";
            RefreshList();
        }

        void RefreshList()
        {
            // The rendered-section list is rebuilt from scratch for each result so stale sections
            // are not measured.
            listItemData.Clear();
            // names is filled through the out parameter. RenderListItem pairs names[index] with
            // listData[index], so the two lists must have the same length.
            listData = data.GetQuestionList(out names);
            mList1.numItems = listData.Count;
             // Not awaited, so the final height is applied some frames after SetData returns.
             SizeToFit();
        }

        async UniTask SizeToFit()
        {
            // Growing the list to the maximum first lets the virtual list create and render as
            // many rows as can fit, which registers their wrappers in listItemData before they are
            // measured.
            mList1.SetSize(mList1.width, MaxListHeight);

            // Waits a few frames so the virtual list can lay out items before heights are summed
            // and content height is compared.
            await UniTask.DelayFrame(5,PlayerLoopTiming.Update);

            // Only rendered sections are in listItemData. Sections of 146, 80 and 212 give 438,
            // which is kept. A total of 700 is clamped to 596, and 50 is raised to 120.
            int h = 0;
            foreach (var item in listItemData)
            {
                var size = item.GetSize();
                h += (int)size.y;
            }

            h = Mathf.Min(Mathf.Max(h, MinListHeight), MaxListHeight);

            mList1.SetSize(mList1.width, h);

            // Bounce-back is turned on only when the content is taller than the visible area.
            if (mList1.viewHeight >= mList1.scrollPane.contentHeight)
            {
                mList1.scrollPane.bouncebackEffect = false;
            }
            else
            {
                mList1.scrollPane.bouncebackEffect = true;
            }
        }

         void RenderListItem(int index, GObject obj)
        {
            if (!mItemByObj.TryGetValue(obj, out var item))
            {
                item = new ExamPaperQuestionListItem(obj, (id) =>
                {
                    mClickQuestionCallback?.Invoke(id);
                });
                mItemByObj.Add(obj, item);
            }
            // A wrapper is rendered again whenever its row is recycled; this check keeps it listed
            // once, so its height is not summed twice.
            if (!listItemData.Contains(item))
            {
                listItemData.Add(item);
            }
            item.SetData(listData[index], names[index]);
        }
    }
}
