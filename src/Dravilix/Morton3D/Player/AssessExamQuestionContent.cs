/*
 * Renders a rating grid in which each row is a template option and each column is a score label.
 * The selection for each row is kept in optionData as a list of column indices. That data is
 * restored from the last answer, auto-saved on every cell click, and committed again with a new
 * count by OnAnswer. Audio icons for the stem, the shared column header and each row play through
 * the base PlayAudio, and hover effects are suppressed on the icon whose audio is playing. After
 * rendering and after each click, the row list scrolls toward the first unanswered row. A hand
 * hint appears when the list overflows and rows are still open.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using Dravilix.Morton3D.Player.Config;
using UnityEngine;
using VeryFS.Utilities.Async;

namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// Wraps an icon component that has a "state" controller and a "play" transition. Page 0 is
    /// idle, page 1 is hover and page 2 is playing. The callback reports whether this icon's root
    /// is the one currently playing, so hover and roll-out never overwrite page 2.
    /// </summary>
    internal class AudioIconItem
    {
        private GComponent root;
        private Controller stateController;
        private Transition transition;
        public float height => root.height;
        public bool isPlaying = false;
        public Action onClickAction;
        private OnAudioPlaying onAudioPlaying;

        public AudioIconItem(GComponent root, OnAudioPlaying c)
        {
            this.root = root;
            onAudioPlaying = c;
            stateController = root.GetController("state");
            transition = root.GetTransition("play");
            root.onRollOver.Add(() =>
            {
                // Hover switches to page 1 only when this icon is not the playing one; otherwise
                // the page set by Play stays.
                if (!onAudioPlaying(root))
                    stateController.selectedIndex = 1;
            });
            root.onRollOut.Add(() =>
            {
                if (!onAudioPlaying(root))
                    stateController.selectedIndex = 0;
            });
            // onClickAction is read at click time, so callers can assign it after construction, as
            // OnRender does.
            root.onClick.Add(() => { onClickAction?.Invoke(); });
        }

        public void Play()
        {
            stateController.selectedIndex = 2;
            // A times value of -1 loops the transition until Stop is called.
            transition.Play(-1, 0f, null);
        }

        public void Stop()
        {
            stateController.selectedIndex = 0;
            transition.Stop();
        }

        public void SetPosition(float x, float y)
        {
            root.xy = new Vector2(x, y);
        }

        public void SetVisible(bool b)
        {
            root.visible = b;
        }

        public GButton AsButton()
        {
            // Yields null when the root component is not a button.
            return root as GButton;
        }
    }


    public class AssessExamQuestionContent : ExamQuestionContent
    {
        /// <summary>
        /// Holds one list per template option (row) with the selected column indices. A row counts
        /// as answered when its list has any entry &gt;= 0. The lists are built empty in the
        /// constructor, replaced wholesale by the last answer in OnRender, and indexed by row in
        /// every renderer and check.
        /// </summary>
        private List<List<int>> optionData;
        private AssessQuestionTemplate assessQuestionTemplate;
        private AudioIconItem curPlayingAuidoItem = null;
        /// <summary>
        /// Holds the hand scroll hint while it plays; it is cleared by the hint transition's
        /// completion callback or by Dispose.
        /// </summary>
        private GComponent handScollAnimCom = null;
        private GList optionList = null;

        public AssessExamQuestionContent(GComponent root, Question question, EQuestionContentMode mode) : base(root,
            question, mode)
        {
            // When the template is of another type, both fields stay null and OnRender draws
            // nothing.
            var tCfg = question.template as AssessQuestionTemplate;
            if (tCfg != null)
            {
                assessQuestionTemplate = tCfg;
                optionData = new List<List<int>>();
                for (int i = 0; i < tCfg.options.Length; i++)
                {
                    optionData.Add(new List<int>());
                }
            }
        }


        public override void Dispose(bool sendEnd = true)
        {
            base.Dispose(sendEnd);
            // The hint lives under content's grandparent rather than inside this content, so it is
            // disposed here explicitly.
            if (handScollAnimCom != null)
            {
                handScollAnimCom.Dispose();
                handScollAnimCom = null;
            }
        }

        private bool IsAudioPlaying(GComponent root)
        {
            // Serves as the OnAudioPlaying callback: true only when the base class's current audio
            // is playing and was started from this very component.
            return curAudio != null && curAudio.IsPlaying && curAudio.Button == root;
        }

        private async void AdjustAudioIconPosition(AudioIconItem audioIcon, GTextField titleField,
            GComponent optionTitle)
        {
            // The short delay lets the title field be laid out before its position and height are
            // read; a null icon returns after the wait.
            await FSTask.Delay(10);
            if (audioIcon == null)
                return;

            // Converts the field's origin to global space and then into the icon's parent space,
            // so the icon can be placed 45 px left of the title.
            var titleFiledPos_GlobalSpace = titleField.LocalToGlobal(Vector2.zero);
            var audioIconPos_AssessSpace = optionTitle.GlobalToLocal(titleFiledPos_GlobalSpace);
            // For example, a field 40 high and an icon 30 high put the icon 5 px below the field's
            // top.
            audioIcon.SetPosition(audioIconPos_AssessSpace.x - 45,
                audioIconPos_AssessSpace.y + titleField.height / 2 - audioIcon.height / 2); //让音频图标在标题垂直方向的中间
        }

        /// <summary>
        /// Walks children from the bottom up and returns the row index stored in item.data of the
        /// first in-view child whose bottom edge lies inside the viewport; returns -1 when no child
        /// qualifies.
        /// </summary>
        private int GetLastVisibleIndex(GList list)
        {
            var index = -1;
            var curPos = list.scrollPane.posY;
            var viewHeight = list.scrollPane.viewHeight;
            GObject visibleObj = null;
            for (var i = list.numChildren - 1; i >= 0; i--)
            {
                var child = list.GetChildAt(i);
                if (!list.scrollPane.IsChildInView(child))
                    continue;

                if (child.y + child.height <= curPos + viewHeight) //找到列表中最后一个可见的child
                {
                    visibleObj = child;
                    break;
                }
            }

            if (visibleObj != null)
            {
                index = (int)visibleObj.data;
            }

            return index;
        }

        private async void CheckHandScrollAnim(GList optionList)
        {
            await FSTask.Delay(100);//等待列表刷新
            // The hint is shown only when the content is taller than the viewport and at least one
            // row is unanswered.
            if (optionList.scrollPane.contentHeight > optionList.scrollPane.viewHeight && hasUnSelectedOptions(optionList))
            {
                // The null check keeps repeated calls from stacking a second hint while one is
                // still playing.
                if (handScollAnimCom == null)
                {
                    handScollAnimCom = UIPackage.CreateObject("Exam", "handScrollAnim").asCom;
                    content.parent.parent.AddChild(handScollAnimCom);
                    // Centres the hint horizontally, 50 px above the bottom of content's
                    // grandparent.
                    handScollAnimCom.SetXY(content.parent.parent.width / 2, content.parent.parent.height - 50);
                    var handAnim = handScollAnimCom.GetTransition("start");

                    // Plays three times, then disposes itself and clears the field so a later
                    // check can create a new hint.
                    handAnim.Play(3, 0f, () =>
                    {
                        handScollAnimCom.Dispose();
                        handScollAnimCom = null;
                    });
                }
            }
        }
        /// <summary>
        /// Returns true at the first row, among the list's numItems, whose selection list has no
        /// value &gt;= 0; an empty list counts as unanswered.
        /// </summary>
        private bool hasUnSelectedOptions(GList optionList)
        {
            bool unSelected = false;

            for (int i = 0; i < optionList.numItems; i++)
            {
                List<int> option = optionData[i]; //每一组选项
                bool optionSelected = false;
                foreach (var sel in option)
                {
                    if (sel >= 0)
                    {
                        optionSelected = true;
                        break;
                    }
                }

                if (!optionSelected)
                {
                    unSelected = true;
                    break;
                }

            }

            return unSelected;
        }

        protected override void OnRender()
        {
            var template = question.template;
            if (template is AssessQuestionTemplate tCfg)
            {
                // Replaces the empty per-row lists built in the constructor with the stored
                // selections.
                if (question.LastAnswer != null)
                {
                    var answer = question.LastAnswer as AssessQuestionAnswer;
                    optionData = answer.GetOptions();
                }

                GComponent main = UIPackage.CreateObject("Exam", "AssessmentQuestionContent").asCom;
                main.scale = Vector2.one * 0.975f;
                content.AddChild(main);
                main.position = Vector3.zero;
                content.GetChildByPath("btnOnlyVoice").asButton.visible = false;
                GComponent title = main.GetChild("title").asCom;
                GTextField titleTxt = main.GetChildByPath("title.txtStem").asTextField;
                GButton btnVoice = main.GetChildByPath("title.btnVoice").asButton;
                var stemAudio = (template as AssessQuestionTemplate).markAudio;
                var haveStemAudio = stemAudio != null;
                btnVoice.visible = haveStemAudio;
                titleTxt.text = (string.IsNullOrEmpty(tCfg.titleContent) ? "请听题" : tCfg.titleContent);
                title.visible = true;
                // For example, text 40 high gives 70, so 96 is used; text 80 high gives 110.
                title.height = Mathf.Max(titleTxt.height + 30, 96);//有语音了的情况让文字在语音图标垂直方向上居中
                title.GetController("haveVoice").SetSelectedPage(btnVoice.visible ? "true" : "false");
                // Taller text starts higher: y is 19 when the height exceeds 40, otherwise 33.
                titleTxt.y = titleTxt.height > 40 ? 19 : 33;
                if (haveStemAudio)
                {
                    btnVoice.onClick.Add(() =>
                    {
                        PlayAudio(btnVoice, stemAudio.GetResourcePath());
                    });

                    // Auto-play of the stem audio is registered only outside answer mode and only
                    // when the template enables it.
                    if (!isAnswerMode && (template as AssessQuestionTemplate).autoPlay)
                    {
                        AddAutoAudio(btnVoice, stemAudio.GetResourcePath());
                    }
                }

                // Sets the gap between score cells by option count; counts outside 2 to 6 keep the
                // initial 101.
                var optionListColumnGap = 101;//2选项为238gap，向上呈反比关系，6选项最低为101gap，3选项为171，选项间最大249
                switch (tCfg.optionCount)
                {
                    case 6:
                        optionListColumnGap = 101;
                        break;
                    case 5:
                        optionListColumnGap = 103;
                        break;
                    case 4:
                        optionListColumnGap = 130;
                        break;
                    case 3:
                        optionListColumnGap = 171;
                        break;
                    case 2:
                        optionListColumnGap = 238;
                        break;
                    default:
                        break;
                }

                // The header row uses a gap 89 smaller; for example, 4 options give 130 - 89 = 41.
                var modifyCellGap = optionListColumnGap - 89;

                GComponent optionTitle = main.GetChild("option_title").asCom;
                GComponent audio = optionTitle.GetChild("audio").asCom;
                // A single header audio icon serves all rows, and its audio comes from the first
                // option's optionMarkAudio.
                AudioIconItem optionAudioIcon = new AudioIconItem(audio, IsAudioPlaying);

                //目前单个试题所有选项的音频都是一样的，在logic组件里一样。
                if (tCfg.options.Length > 0 && tCfg.options[0].optionMarkAudio != null)
                {
                    optionAudioIcon.SetVisible(true);
                }
                else
                {
                    optionAudioIcon.SetVisible(false);
                }

                optionAudioIcon.onClickAction = () =>
                {
                    var tOption = tCfg.options[0];
                    if (tOption.optionMarkAudio != null)
                    {
                        var url = tOption.optionMarkAudio.GetResourcePath();
                        PlayAudio(optionAudioIcon.AsButton(), url);
                    }
                };

                GList title_list = optionTitle.GetChild("title_list").asList;
                title_list.columnGap = modifyCellGap;
                // Header cells show the first option's scoreArray labels, one per column, so all
                // options are displayed with those labels. Cell 0 also positions the header audio
                // icon.
                title_list.itemRenderer = (index, item) =>
                {
                    if (tCfg.options.Length <= 0)
                        return;

                    var titleField = item.asCom.GetChild("title").asTextField;
                    titleField.text = tCfg.options[0].scoreArray[index].label;

                    if (index == 0)
                    {
                        AdjustAudioIconPosition(optionAudioIcon, titleField, optionTitle);
                    }
                };

                // The column count comes from optionCount, not from the length of scoreArray.
                title_list.numItems = tCfg.optionCount;

                GList choice_list = main.GetChild("option_list").asList;
                optionList = choice_list;


                // The row list takes whatever height of content remains after the title and the
                // header.
                choice_list.height = main.parent.height - optionTitle.height - title.height;
                choice_list.itemRenderer = (int lineIndex, GObject item) =>
                {
                    // This row index is read back by GetLastVisibleIndex and CheckAutoScroll; the
                    // nested list stores the same index for OnOptionClick.
                    item.data = lineIndex;
                    var titleField = item.asCom.GetChild("title").asTextField;
                    AdjustAudioIconPosition(curPlayingAuidoItem, titleField, item.asCom);
                    item.asCom.GetChild("title").asTextField.text = $"{lineIndex + 1}、" + tCfg.options[lineIndex].title;
                    GList choice_list = item.asCom.GetChild("choice_list").asList;
                    choice_list.columnGap = optionListColumnGap;
                    choice_list.data = lineIndex;
                    choice_list.onClickItem.Add(OnOptionClick);
                    choice_list.itemRenderer = (int columnIndex, GObject obj) =>
                    {
                        // A cell is selected when its column index is in the row's stored list;
                        // for example, row data [2] selects only the third cell.
                        obj.asButton.selected = optionData[lineIndex].Contains(columnIndex);
                    };

                    choice_list.numItems = tCfg.optionCount;

                    GComponent audio = item.asCom.GetChild("audio").asCom;
                    // A new AudioIconItem is created each time a row is rendered, wrapping that
                    // row's audio component.
                    AudioIconItem audioIcon = new AudioIconItem(audio, IsAudioPlaying);
                    if (tCfg.options[lineIndex].markAudio != null)
                    {
                        audioIcon.SetVisible(true);
                    }
                    else
                    {
                        audioIcon.SetVisible(false);
                    }

                    audioIcon.onClickAction = () =>
                    {
                        var tOption = tCfg.options[lineIndex];
                        if (tOption.markAudio != null)
                        {
                            var url = tOption.markAudio.GetResourcePath();
                            PlayAudio(audioIcon.AsButton(), url);
                        }
                    };
                };

                // Setting numItems runs the row renderer above once per template option.
                choice_list.numItems = tCfg.options.Length;
                CheckHandScrollAnim(choice_list);
                // An offset of 1 leaves one row visible above the first unanswered row.
                ScrollToUnSelected(choice_list, 1);
            }
        }

        /// <summary>
        /// Scrolls, with animation, so that the row offset places before the first unanswered row
        /// sits at the top. For example, a first unanswered row of 4 with offset 1 scrolls to row
        /// 3, and rows 0 and 1 clamp to 0. Nothing moves when every row is answered.
        /// </summary>
        private void ScrollToUnSelected(GList list, int offset = 2)
        {
            for (int i = 0; i < list.numItems; i++)
            {
                List<int> option = optionData[i]; //每一组选项
                bool optionSelected = false;
                foreach (var sel in option)
                {
                    if (sel >= 0)
                    {
                        optionSelected = true;
                        break;
                    }
                }

                if (!optionSelected)
                {
                    list.ScrollToView(Math.Max(i - offset, 0), true, true);
                    break;
                }
            }
        }

        private void CheckAutoScroll(GList list)
        {
            var index = -1;
            var curPos = list.scrollPane.posY;
            var viewHeight = list.scrollPane.viewHeight;
            bool allSelected = true;
            // The loop breaks only on an unanswered row, so every child lying fully inside the
            // viewport, top and bottom, is checked, not only the last one.
            for (var i = list.numChildren - 1; i >= 0; i--)
            {
                var child = list.GetChildAt(i);
                if (child.y + child.height <= curPos + viewHeight && child.y >= curPos) //找到最后一个可见的child,且child的顶端不能超出视口上端
                {
                    int optionIndex = (int)child.data;

                    List<int> option = optionData[optionIndex]; //每一组选项
                    bool optionSelected = false;
                    foreach (var sel in option)
                    {
                        if (sel >= 0)
                        {
                            optionSelected = true;
                            break;
                        }
                    }

                    if (!optionSelected)
                    {
                        allSelected = false;
                        break;
                    }
                }
            }

            // Also true when no child is fully visible, in which case the list scrolls as well.
            if (allSelected)
            {
                ScrollToUnSelected(list, 1);
            }
        }

        private async void OnOptionClick(EventContext context)
        {
            GList choiceList = context.sender as GList;
            List<int> selections = choiceList.GetSelection();
            // The clicked nested list carries its row index in data, set by the row renderer.
            int optionIndex = (int)choiceList.data;

            // The row's list is replaced by the nested list's current selection indices.
            optionData[optionIndex] = selections;
            // The previous answer is reset before an auto-save commit that carries the current
            // count; only OnAnswer increments _answerCount.
            question.ResetAnswer();
            question.CommitAnswer(new AssessQuestionAnswer(_answerCount, optionData), EventBuilder.EventType.AutoSave);
            IsAnswerReady = true;
            // Waits briefly before CheckAutoScroll reads positions from the row list.
            await FSTask.Delay(20);
            CheckAutoScroll(optionList);
        }

        public override BaseQuestionAnswer GetAnswerEx()
        {
            // Returns null; answers are built directly from optionData in OnOptionClick and
            // OnAnswer.
            return null;
        }

        public override void OnAnswer(EventBuilder.EventType eventType)
        {
            // Each explicit submission increments the count before committing the same optionData.
            _answerCount++;
            question.CommitAnswer(new AssessQuestionAnswer(_answerCount, optionData), eventType);
        }

        public override void BeginCheckAnswer()
        {
        }

        public override void EndCheckAnswer()
        {
        }

        protected override void OnSetAnswer()
        {
        }

        public override void SetVarValues()
        {

        }
    }
}
