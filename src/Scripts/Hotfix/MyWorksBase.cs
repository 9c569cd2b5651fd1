/*
 * Builds the shared "my works" screen that both MyWorksMediator and PopupMyWorksMediator extend.
 * Per-chapter homework data becomes a combo of at most five works. One work is pre-selected: the
 * one holding the target homework, or else the most recent one waiting for correction. Its list is
 * passed to ClickWorkItem. The screen also drives a unit list with an animated selection marker
 * and scroll masks, and analyze tabs with a sliding bar and new-work badges. It sizes remark
 * bubbles, fills a five-star row, and routes both edit buttons into the overridable
 * HandleEditHomework. lastSelectedUnit and lastAnalyzeTab are reset on register and re-render, so
 * the first selection afterwards snaps instead of animating.
 */
using VeryFS.Framework.Runtime;
using Newtonsoft.Json.Linq;
using FairyGUI;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using SensorsAnalyticsSDK;

namespace Scripts.Hotfix
{
    public class MyWorksBase : PopupMyWorksBase
    {
        /// <summary>
        /// One combo entry. waitCorrectedCommitTime ranks entries awaiting correction and stays 0
        /// when the first work is not waiting or when a target homework is set.
        /// </summary>
        class WorkData
        {
            public int chapterId;
            public string name;
            public List<MyWorkShowData> works;
            public long waitCorrectedCommitTime;
        }
        /// <summary>
        /// Kept index-aligned with myWorksCombo.items: combo position i always describes
        /// myworks[i], because both are built from this list in UpdateWorkList.
        /// </summary>
        private List<WorkData> myworks = new List<WorkData>();
        private GComboBox myWorksCombo;
        private ListWithAnimationFromTo unitListAnim;
        private HomepageTabBarAnim analyzeBarAnim;
        private GObject unitListTopMask;
        private GObject unitListBottomMask;
        private GList remarkScoreList;
        private LessonSubject currentSubject;
        private GObject unitListCom;
        private GObject lastAnalyzeTab;
        protected GObject content;
        /// <summary>
        /// -1 means no previous unit selection, so the next marker animation has no start position.
        /// </summary>
        private int lastSelectedUnit;
        protected override string RemarkPrefix => "ui://Universal/remark";
        protected override int StartLoadState => 2;
        /// <summary>
        /// Only the x value (24) is read in this class: it is the top offset of the message inside
        /// a multi-line chat bubble in RenderText.
        /// </summary>
        protected override Vector2Int ChatBgBottomGap => new Vector2Int(24, 30);

        public override void OnCreate()
        {
            base.OnCreate();

            myWorksCombo = myWorkContent.GetChild("myworksCombo").asComboBox;
            myWorksCombo.visibleItemCount = 9;
            myWorksCombo.onChanged.Add(OnWorksComboChanged);

            unitListCom = Root.GetChild("unit_list");
            content = Root.GetChild("content");

            gQRCom.GetTransition("left2right").invalidateBatchingEveryFrame = true;
            gQRCom.GetChild("right").asCom.GetController("dir").SetSelectedIndex(1);
            sb3window.GetChild("btn_edithomework").onClick.Add(OnEditHomeworkButtonClicked);
            sb3window.GetChild("btn_modify").onClick.Add(OnEditHomeworkButtonClicked);

            analyzeBarAnim = new HomepageTabBarAnim(myWorkContent.GetChild("analyzeBarAnim").asCom.GetChild("barAnim").asCom, true, true);
        }

        public override void OnRegister(object[] args)
        {
            // Cleared before base.OnRegister, so whatever the base registration runs already sees
            // no previous unit or analyze tab.
            lastSelectedUnit = -1;
            lastAnalyzeTab = null;
            base.OnRegister(args);
        }

        protected override bool SpecialProcessOneUnit(List<UnitItemMoton> unitsData)
        {
            return false;
        }

        protected override void UpdateWorkList(Dictionary<int, List<MyWorkShowData>> dataDic)
        {
            // Rebuilt from scratch on every call so stale entries never stay behind while the
            // combo items are replaced.
            myworks.Clear();
            var comboBoxSelectedIndex = 0;
            var index = 0;
            foreach (var item in dataDic)
            {
                var waitCorrectedCommitTime = 0L;

                // With a target homework this position in dictionary order is replaced after the
                // sort by the position of the entry that holds the target.
                if (targetHomeworkId > 0)
                {
                    foreach (var data in item.Value)
                    {
                        if (data.id == targetHomeworkId)
                        {
                            comboBoxSelectedIndex = index;
                            break;
                        }
                    }
                }
                else
                {
                    var works = item.Value;
                    if (works is { Count: > 0 })
                    {
                        var firstData = works[0];
                        // An entry counts as waiting for correction when its first work has a
                        // nonzero homeworkCorrectStatus and a score under 5; that work's
                        // commitTime then ranks the entry.
                        if (firstData != null && firstData.homeworkCorrectStatus != 0 && firstData.score < 5)
                        {
                            waitCorrectedCommitTime = firstData.commitTime;
                        }
                    }
                }

                index++;
                myworks.Add(new WorkData() { chapterId = item.Key, works = item.Value, waitCorrectedCommitTime = waitCorrectedCommitTime });

                // The cap is applied in dictionary enumeration order, before sorting, so the five
                // kept entries are the first five enumerated, not the five lowest chapter ids.
                if (myworks.Count >= 5)
                {
                    break;
                }
            }

            // Orders entries by ascending chapterId; keys 7, 3, 5 become 3, 5, 7, and the display
            // names below follow this order.
            myworks.Sort((a, b) => a.chapterId < b.chapterId ? -1 : 1);

            // Starts below any commit time, so some entry is always chosen; for times 0, 500, 200
            // the selection ends on index 1.
            long waitTime = -1;
            for (int i = 0; i < myworks.Count; i++)
            {
                var myworkData = myworks[i];
                // The name comes from the sorted position, so "作品1" is the entry with the lowest
                // chapterId.
                myworkData.name = String.Format("作品{0}", i + 1);
                // Strictly greater, so the earliest entry wins a tie and entry 0 is chosen when
                // all times are 0; with a target homework the entry holding it is chosen instead.
                if (targetHomeworkId > 0)
                {
                    if (myworkData.works != null && myworkData.works.Any(x => x.id == targetHomeworkId))
                    {
                        comboBoxSelectedIndex = i;
                    }
                }
                else if (myworkData.waitCorrectedCommitTime > waitTime)
                {
                    comboBoxSelectedIndex = i;
                    waitTime = myworkData.waitCorrectedCommitTime;
                }
            }
            // 显示下拉列表
            myWorksCombo.items = myworks.Select(x => x.name).ToArray();
            // Controller page 1 marks that more than one work exists; the combo width is only
            // recomputed in that case.
            myWorkContent.GetController("isMultiWork").selectedIndex = myworks.Count > 1 ? 1 : 0;
            if (myworks.Count > 1)
            {
                myWorksCombo.width = UniversalUtils.CalculateTextWidth(myWorksCombo.items,
                    myWorksCombo.GetChild("title").asTextField, 95, 0);
            }

            if (myWorksCombo.selectedIndex != comboBoxSelectedIndex)
            {
                myWorksCombo.selectedIndex = comboBoxSelectedIndex;
            }

            // Called directly so the selected work's list is shown even when the selected index
            // did not change.
            OnWorksComboChanged();
        }

        /// <summary>
        /// The title falls back to the level name, or an empty string without a level. With a
        /// subject model, a level, a learning subject and a matching LessonSubject, it becomes
        /// "bigSubjectName-L" plus the level number, for example "name-L3".
        /// </summary>
        protected override void UpdateLevelTitle()
        {
            LessonLevel level = _appProxy.GetLessonLevel(_appProxy.GetLearingLevelId());
            LessonProxy lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
            SubjectsModel subjectsModel = lessonProxy.model.Get<SubjectsModel>();
            string levelName = level?.name ?? "";
            string title = levelName;
            if (subjectsModel != null && level != null)
            {
                var subject = _appProxy.GetLearningSubject();
                if (subject != null)
                {
                    LessonSubject lessonSubject = subjectsModel.GetLessonSubject(subject.SubjectId);
                    if (lessonSubject != null)
                    {
                        title = $"{lessonSubject.bigSubjectName}-L{level.level}";
                    }

                    // Assigned even when the lookup returns null; ShowSelectLevel passes this
                    // value on as its only argument.
                    currentSubject = lessonSubject;
                }
            }

            var titleTextField = _btnChangeLevel.GetChild("title").asTextField;
            titleTextField.text = title;
        }

        protected override void InitUnitList()
        {
            var unitListCom = Root.GetChild("unit_list").asCom;
            unit_list = unitListCom.GetChild("unit_list").asList;
            unitListTopMask = unitListCom.GetChild("topmask");
            unitListBottomMask = unitListCom.GetChild("bottommask");
            // Animates the marker from the previous selection to the clicked one and runs
            // ClickItem when the animation calls back. lastSelectedUnit is updated right after
            // starting, so the next click animates from this item.
            unit_list.onClickItem.Add(ctx =>
            {
                GButton item = (GButton)ctx.data;
                unitListAnim.FromTo(lastSelectedUnit, unit_list.selectedIndex, async () => { await ClickItem(item); });
                lastSelectedUnit = unit_list.selectedIndex;
            });

            // Re-evaluates the top and bottom fade masks on every scroll step.
            unit_list.scrollPane.onScroll.Add(UpdateUnitListMask);

            unitListAnim = new ListWithAnimationFromTo(unitListCom, unit_list, "goto", "pt");
            unitListAnim.SetHideOnComplete("pt", "pt");
        }

        protected override void ShowSelectLevel()
        {
            Facade.ShowWindowAsync("PopupMyWorksSelectLevel.Universal", new object[] { currentSubject }, true);
        }

        protected override async FSTask UpdateUnitList()
        {
            List<UnitItemMoton> unitsData = _appProxy.GetUnitsData();

            lastSelectedUnit = -1;
            // Shown or hidden before the base refresh so an empty unit list leaves the whole unit
            // panel hidden.
            unitListCom.visible = unitsData.Count > 0;
            await base.UpdateUnitList();
            unit_list.visible = unitsData.Count > 0;
            // Drag scrolling is enabled only when the content is taller than the viewport.
            unit_list.scrollPane.touchEffect = unit_list.scrollPane.contentHeight > unit_list.scrollPane.viewHeight;
            UpdateUnitListMask();
        }

        protected override void UpdateUnitName(GObject target, string text)
        {
            target.text = UniversalUtils.GetConstrainedString(text, 9);
        }

        protected override void OnBindAnalyzeItem(GObject obj, MyWorkShowData data)
        {
            base.OnBindAnalyzeItem(obj, data);
            GComponent com = obj.asCom;
            // isNew page 2 marks a low-score work waiting for correction, page 1 a new work with
            // score 5 or more, and page 0 neither.
            if (data.score < 5)
            {
                com.GetController("isNew").SetSelectedIndex(data.correctedStatus == CorrectedStatus.WaitCorrected ? 2 : 0);
            }
            else
            {
                com.GetController("isNew").SetSelectedIndex(_appProxy.IsHomeworkNew(data.id) ? 1 : 0);
            }

            com.GetChild("stars").text = $"{data.score}星作品";
            // Page 1 for scores of 4 and 5, page 0 otherwise.
            com.GetController("scorestate").selectedIndex = data.score > 3 ? 1 : 0;
            com.GetController("barState").SetSelectedPage("hide");
            // Cleared after binding, so the new badge is decided by the state read above and is
            // not shown again on a later bind.
            _appProxy.MarkHomeworkNew(data.id, false);
        }

        protected override void RenderAnalyzeList(List<MyWorkShowData> data)
        {
            // Tabs are rebuilt, so the old reference is dropped and the next click snaps the bar
            // instead of animating from a removed tab.
            lastAnalyzeTab = null;
            base.RenderAnalyzeList(data);
            // Horizontal drag is enabled only when the tabs are wider than the viewport.
            analyze_list.scrollPane.touchEffect = analyze_list.scrollPane.contentWidth > analyze_list.scrollPane.viewWidth;
        }

        protected override void RenderText(GObject obj, MyWorkRemarkData data)
        {
            GComponent cell = (GComponent)obj;
            var chatBg = cell.GetChild("chat_bg").asImage;
            var msg = cell.GetChild("msg").asRichTextField;

            /*目标宽度 小于此宽度不足一行*/
            chatBg.maxWidth = (int)(obj.width - chatBg.x - 70f);
            // Rounds the text width up to a whole number of glyphs. For chatBg.maxWidth 600 and
            // font size 24: (600 - 48 - 11) / 24 = 22.54, ceiling 23, giving 552.
            msg.maxWidth = Mathf.CeilToInt((chatBg.maxWidth - 48 - 11f) / msg.textFormat.size) *
                           msg.textFormat.size;

            base.RenderText(obj, data);
            // A bubble still at its minimum height holds one line, so the message is centred
            // vertically; taller bubbles pin the text at a fixed top offset.
            if (chatBg.height == chatBg.minHeight)
            {
                msg.y = chatBg.y + (chatBg.height - msg.height) / 2f;
            }
            else
            {
                msg.y = chatBg.y + ChatBgBottomGap.x;
            }
        }

        protected override void InitRemarkWindow()
        {
            base.InitRemarkWindow();
            GComponent com = myWorkContent.GetChild("remark_com").asCom;
            remarkScoreList = com.GetChild("scores").asList;
            remarkScoreList.itemRenderer = OnFillStarItem;
            remarkScoreList.touchable = false;
        }

        protected override void ClickAnalyzeItem(EventContext context)
        {
            base.ClickAnalyzeItem(context);
            var selectedTab = analyze_list.GetChildAt(analyze_list.selectedIndex);
            // The first click after a render snaps the bar to the tab's state child, because there
            // is no previous tab to animate from.
            if (lastAnalyzeTab == null)
            {
                analyzeBarAnim.SetTo(selectedTab.asCom.GetChild("state"));
            }
            else
            {
                if (selectedTab != lastAnalyzeTab)
                {
                    // Leaving a tab clears only the page-1 "new" badge; the page-2
                    // waiting-for-correction badge stays.
                    if (lastAnalyzeTab.asCom.GetController("isNew").selectedIndex == 1)
                    {
                        lastAnalyzeTab.asCom.GetController("isNew").SetSelectedIndex(0);
                    }
                }

                analyzeBarAnim.FromTo(lastAnalyzeTab.asCom.GetChild("state"), selectedTab.asCom.GetChild("state"));
            }

            lastAnalyzeTab = selectedTab;
            // Setting five items re-renders every star through OnFillStarItem for the newly
            // selected work, then shrinks the list to fit.
            remarkScoreList.numItems = 5;
            remarkScoreList.ResizeToFit();
        }

        protected override void OnFocusIn()
        {
            base.OnFocusIn();
            gQRCom.GetTransition("left2right").Play();
        }

        private void OnWorksComboChanged()
        {
            // Indexes myworks with the combo position, relying on UpdateWorkList having built both
            // from the same list.
            ClickWorkItem(myWorksCombo.selectedIndex, myworks[myWorksCombo.selectedIndex].works);
        }

        private void OnFillStarItem(int index, GObject item)
        {
            // Star index is zero-based; for score 3 stars 0 to 2 are filled and 3 and 4 are empty,
            // and with no selected work all are empty.
            item.asCom.GetController("filled").selectedIndex = myWorkShowData != null && index < myWorkShowData.score ? 1 : 0;
        }

        // 更新列表滚动条
        private void UpdateUnitListMask()
        {
            // percY is 0 at the top and 1 at the bottom, so the top mask is hidden at the top, the
            // bottom mask at the bottom, and both are shown in between.
            if (unit_list.scrollPane.contentHeight > unit_list.scrollPane.viewHeight)
            {
                var percY = unit_list.scrollPane.percY;
                unitListTopMask.visible = percY > 0f;
                unitListBottomMask.visible = percY < 1f;
            }
            else
            {
                unitListTopMask.visible = false;
                unitListBottomMask.visible = false;
            }
        }

        protected void OnEditHomeworkButtonClicked()
        {
            // Both the edit and modify buttons land here; with no selected work nothing happens,
            // and 3D work only shows a hint.
            if (myWorkShowData != null)
            {
                if (myWorkShowData.questionType == "SCRATCH3D")
                {
                    Facade.ShowHint("不支持3D课的作业编辑", false);
                }
                else
                {
                    HandleEditHomework();
                }
            }
        }

        /// <summary>
        /// Sends the current unit and work, with the work id as target, in a CMD_VIEW_HOMEWORK
        /// notification; subclasses add their own steps before calling this.
        /// </summary>
        protected virtual void HandleEditHomework()
        {
            MyWorkEditContext context = new MyWorkEditContext()
            {
                unitInfo = curUnitData,
                homeworkInfo = myWorkShowData,
                targetHomeworkId = myWorkShowData.id
            };
            Facade.SendNotification("CMD_VIEW_HOMEWORK", context, null);
        }
    }
}
