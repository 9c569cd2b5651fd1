/*
 * Lists past submissions of an exam paper in a virtual list. Each row shows the submit time, time
 * used and correct rate, and the row whose id equals selectId is highlighted. Clicking a row
 * reports its id and index to the constructor callback, stores it as the selection and redraws the
 * rows. While scrolling, a mask shows as the content moves up. Reaching the bottom sends a
 * notification for more records, held back for one second by a tween-cleared flag; a pull-up
 * release sends the same notification without that check.
 */
using FairyGUI;
using System;
using Spine.Unity;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using UnityEngine;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    public class ExamPaperSubmitRecordList
    {
        public GObject go;
        ExamPaperSubmitRecordListInfo data;

        GTextField mTitle;
        GTextField mTitleEx;

        GList mList;
        GImage mMark;
        GImage mMask;
        GTextField mHighScore;
        Controller mbgStyleController;

        int selectId;
        Action<int, int> onSelectChange;

        /// <summary>
        /// Last seen container y, compared on each scroll event to tell which way the content
        /// moved.
        /// </summary>
        float curScrollPosY;

        /// <summary>
        /// Stays true for one second after a bottom-reached request, so continued scrolling at the
        /// bottom does not send repeated requests.
        /// </summary>
        bool isReqNewRecording = false;

        public ExamPaperSubmitRecordList(GObject t, Action<int, int> callback)
        {
            this.go = t;
            this.onSelectChange = callback;
            Init();
        }
        public void SetData(ExamPaperSubmitRecordListInfo info, int selectId)
        {
            this.data = info;
            this.selectId = selectId;
            RefreshUI();
        }

        public void SetScollPosY(float y)
        {
            mList.scrollPane.percY = y;
        }

        public int GetCurrentSelect()
        {
            return this.selectId;
        }

        public void ResetCurrentSelect()
        {
            this.selectId = 0;
        }

        public void SetTitle(string name)
        {
            mTitle.text = name;
            mTitleEx.text = name;
        }

        void Init()
        {
            mTitle = go.asCom.GetChild("Title").asTextField;
            mTitleEx = go.asCom.GetChild("TitleEx").asTextField;
            mList = go.asCom.GetChild("List").asList;
            mMark = go.asCom.GetChild("Mark").asImage;
            mMask = go.asCom.GetChild("Mask").asImage;
            mHighScore = go.asCom.GetChild("HighScore").asCom.GetChild("title").asTextField;
            mbgStyleController = go.asCom.GetController("score_style");
            mMask.visible = false;
            mList.SetVirtual();
            mList.itemRenderer = ItemRenderer;
            curScrollPosY = mList.scrollPane.scrollingPosY;
            mList.scrollPane.onScroll.Add(() =>
            {
                // A falling container y below zero means the content is moving up, toward later
                // records.
                if (mList.container.y < curScrollPosY && mList.container.y < 0)
                {
                    mMask.visible = true;
                }
                else
                {
                    mMask.visible = false;
                }

                curScrollPosY = mList.container.y;
                // percY reaches 1 when the list is scrolled to its bottom.
                if (mList.scrollPane.percY >= 1f && !isReqNewRecording)
                {
                    float timer = 0f;
                    VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotification("CMD_SUBMIT_RECORD_GET_NEW");

                    isReqNewRecording = true;

                    // Tweens a local value from 0 to 1 over one second only to get a completion
                    // callback that clears the flag.
                    DOTween.To(() => timer, x => timer = x, 1, 1).onComplete = () =>
                    {
                        isReqNewRecording = false;
                    };
                }
            });
            mList.scrollPane.onScrollEnd.Add(() =>
            {
                mMask.visible = false;
            });
            mList.scrollPane.onPullUpRelease.Add(() =>
            {
                VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotification("CMD_SUBMIT_RECORD_GET_NEW");
            });
        }

        public void SetBestScore(int s)
        {
            mHighScore.text = $"最高正确率：{s}%";
        }

        void RefreshUI()
        {
            mList.numItems = data.Count();
        }

        /// <summary>
        /// costTime is in milliseconds; integer division drops the fraction of a second. Minutes
        /// are rounded up only above 60 s: 150000 ms gives 150 s, then ceil(2.5) = 3 minutes. At
        /// 60000 ms or less, minutes stay 0 and "1分钟" is returned. 7800000 ms gives 130 minutes,
        /// then 2 hours 10 minutes.
        /// </summary>
        string GetTimeStr(int costTime)
        {
            int hour = 0;
            int min = 0;
            float second = 0;
            second = costTime / 1000;
            if (second > 60)
            {
                min = Mathf.CeilToInt((second / 60));
                second = second % 60;
            }

            if (min > 60)
            {
                hour = Mathf.FloorToInt(min / 60);
                min = min % 60;
            }

            if (hour > 0)
                return $"{hour}小时{min}分钟";
            else if (min > 0)
                return $"{min}分钟";
            else return "1分钟";
        }

        static readonly Color[] scoreColors = new Color[]{
            new Color(104f/255f, 100f/255f, 0, 1),
            new Color(134f/255f, 73f/255f, 0, 1),
            new Color(180f/255f, 56f/255f, 0, 1),
        };

        void ItemRenderer(int index, GObject obj)
        {
            GTextField mTitle = obj.asCom.GetChild("Title").asTextField;
            GTextField mCostTime = obj.asCom.GetChild("CostTime").asTextField;
            GTextField mCorrectValue = obj.asCom.GetChild("CorrectValue").asTextField;
            GLoader bg = obj.asCom.GetChild("Bg").asLoader;
            GImage mLine = obj.asCom.GetChild("Line").asImage;
            Controller mSelectController = obj.asCom.GetController("selected");
            // A row past the end of data.list keeps whatever it showed before and gets no new
            // click handler.
            if (index >= data.list.Count) return;
            ExamPaperSubmitRecordItem info = data.list[index];
            mSelectController.SetSelectedIndex(info.id == selectId ? 1 : 0);
            // The separator line is hidden on the last row as counted by GetTotalCount.
            mLine.visible = index < data.GetTotalCount() - 1;


            // Set replaces the previous handler, so a recycled row only reports the record it
            // currently shows.
            bg.onClick.Set(() =>
            {
                onSelectChange?.Invoke(info.id, index);
                selectId = info.id;
                // Redraws the visible rows so the highlight moves to the new selection.
                mList.RefreshVirtualList();
            });

            // If formatting or the timestamp conversion throws, the error is logged and the fields
            // not yet set keep their old text.
            try
            {
                string timeText = GetTimeStr((int)info.costTime);

                mCostTime.text = "用时：" + timeText;
                mCorrectValue.text = $"正确率：{info.score}%";
                DateTime d = TimeUtil.TimeStampMillisecondsToDateTime(info.clientTime);
                string tstr = d.ToString("yyyy/MM/dd HH:mm");
                mTitle.text = tstr + " 提交";
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError(ex);
            }
        }
    }
}
