/*
 * Shows one titled section of numbered question cells and sizes its inner list to fit the number
 * of rows. SetData stores the questions, sets the title and item count, and then resizes the list.
 * The list renderer wraps each cell in an ExamPaperQuestionItem the first time its index is
 * reached, and reuses that wrapper by index after that. It turns each question's answered and
 * right flags into a display state. Clicking a cell sends that question's id to the callback given
 * to the constructor.
 */
using FairyGUI;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Scripts.Hotfix
{
    public class ExamPaperQuestionListItem
    {
        public GObject go;
        private GTextField mTitle;
        private GList mItemList;
        private List<ExamPaperQuestionItem> mItemListContainer = new List<ExamPaperQuestionItem>();
        private Action<int> mClickCallback;

        private List<ExamQuestionDetailInfo> mQuestionList;

        public ExamPaperQuestionListItem(GObject g, Action<int> clickCallback = null)
        {
            this.go = g;
            mClickCallback = clickCallback;
            Init();
        }

        void Init()
        {
            mTitle = go.asCom.GetChild("Title").asTextField;
            mItemList = go.asCom.GetChild("List").asList;

            mItemList.itemRenderer = new ListItemRenderer(ItemRenderer);
        }

        public void SetData(List<ExamQuestionDetailInfo> questions, string title)
        {
            // Wrappers are added only when the index equals the container count, so after this
            // clear they are rebuilt as rows render from index 0 upward.
            mItemListContainer.Clear();
            mTitle.text = title;
            mQuestionList = questions;
            mItemList.numItems = mQuestionList.Count;
            SizeToFit();
        }

        void SizeToFit()
        {
            // Assumes seven cells per row. For 10 questions: row = ceil(10/7) = 2, offset = 30,
            // height = max(2*58+30, 80) = 146. For 0 questions the 80 floor applies.
            int row = Mathf.CeilToInt(mQuestionList.Count / 7f);
            int offset = row * 10 + 10;
            int height = Mathf.Max(row * 58 + offset, 80);
            mItemList.SetSize(mItemList.width, height);
        }

        public Vector2 GetSize()
        {
            return go.asCom.size;
        }

        void ItemRenderer(int index, GObject item)
        {
            if (index >= mItemListContainer.Count)
            {
                mItemListContainer.Add(new ExamPaperQuestionItem(item, () =>
                {
                    // Reads mQuestionList when the click happens, so a click uses whichever list
                    // SetData stored most recently.
                    var val = mQuestionList[index];
                    mClickCallback?.Invoke(val.id);
                }));
            }
            var data = mQuestionList[index];
            // Answered stays the result when a custom question has been answered, because the
            // Correct and UnCorrect branches both exclude custom questions.
            ExamPaperQuestionState state = ExamPaperQuestionState.Answered;
            if (data.isAnswered && data.isRight && !data.IsCustomeQuestion())
            {
                state = ExamPaperQuestionState.Correct;
            }
            else if (data.isAnswered && !data.isRight && !data.IsCustomeQuestion())
            {
                state = ExamPaperQuestionState.UnCorrect;
            }
            else if (!data.isAnswered)
            {
                state = ExamPaperQuestionState.UnAnswered;
            }
            mItemListContainer[index].SetState(state);
            // data.index is zero-based, so the first question shows the number 1.
            mItemListContainer[index].SetNum(data.index + 1);
        }
    }
}
