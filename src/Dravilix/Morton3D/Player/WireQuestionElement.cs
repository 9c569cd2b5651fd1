/*
 * Renders a wire-matching question: the player links options by clicking two of them, and the
 * links are graded on submit. OnRender creates one button per option, named "{group}-{idx+1}", and
 * wires a reset button. OnClick turns a first and second click into a line graph whose name joins
 * the two option names with '_', or removes that line if it already exists. OnAnswer checks those
 * line names against each first-column option's expected answers, colours the lines, commits a
 * WireQuestionAnswer and, when the answer is wrong, clears the board after a second. Line names
 * are the shared key between drawing and grading.
 */
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;
using VeryFS.Utilities.Async;
using static Dravilix.Morton3D.Player.WireQuestionTemplate;

namespace Dravilix.Morton3D.Player
{
    public class WireQuestionElement : QuestionElement
    {
        private WireQuestionTemplate questionTemplate;
        /// <summary>
        /// The option picked by the first click of a pair, or null when no pair is in progress.
        /// </summary>
        private GObject firstClickedElement =null;
        /// <summary>
        /// Every drawn line; rightConnects and wrongConnects are rebuilt from it on each OnAnswer
        /// and used for colouring and removal.
        /// </summary>
        private List<GGraph> connectLines = new List<GGraph>();
        private List<GGraph> rightConnects = new List<GGraph>();
        private List<GGraph> wrongConnects = new List<GGraph>();
        private List<GObject> optionElements = new List<GObject>();
        public WireQuestionElement():base("WireQuestionElement")
        { }


        /// <summary>
        /// Grades each option of options1 in turn. The whole answer is right only when every option
        /// is right, and answerCheck records a 1 or 0 per option in the same order.
        /// </summary>
        protected override bool OnAnswer()
        {
            bool isRight = false;
            var userAnswer = new List<List<string>>();
            var answerCheck = new List<int>();
            rightConnects.Clear();
            wrongConnects.Clear();
            if (questionTemplate != null)
            {
                var options1 = questionTemplate.options1;

                var isRights = new bool[options1.Length];
                int i = 0;

                var red = new List<GGraph>();
                var green = new List<GGraph>();
                for (i = 0; i < options1.Length; i++)
                {
                    userAnswer.Add(new List<string>());
                    var option = options1[i];
                    red.Clear();
                    green.Clear();
                    if (option.answerStrings != null && option.answerStrings.Length > 0)
                    {
                        // 带答案条件
                        var answerItems = new List<string>();
                        foreach (var answer in option.answerStrings)
                        {
                            // Expected line names for this option. For example, group A, idx 0 and
                            // answers "B-2" and "B-3" give "A-1_B-2" and "A-1_B-3".
                            string item = $"{option.group}-{option.idx + 1}_{answer}";
                            answerItems.Add(item);
                        }

                        foreach (var connect in connectLines)
                        {
                            // Only lines whose part before '_' names this option are considered
                            // here.
                            string idx = connect.name.Split('_')[0];
                            if (idx == $"{option.group}-{option.idx + 1}")
                            {
                                if (answerItems.Contains(connect.name))
                                {
                                    rightConnects.Add(connect);
                                    green.Add(connect);
                                }
                                else
                                {
                                    wrongConnects.Add(connect);
                                    red.Add(connect);
                                }

                                // The recorded answer is the other endpoint's name, the part after
                                // '_'.
                                userAnswer[i].Add(connect.name.Split('_')[1]);
                            }
                        }

                        // Any wrong line fails the option. With isAnd, every expected line must
                        // also be present, so 2 of 3 fails; without isAnd, one correct line is
                        // enough.
                        if (red.Count > 0)
                        {
                            isRights[i] = false;
                        }
                        else if (option.isAnd)
                        {
                            if (green.Count == answerItems.Count)
                            {
                                isRights[i] = true;
                            }
                            else
                            {
                                isRights[i] = false;
                            }
                        }
                        else
                        {
                            if (green.Count > 0)
                            {
                                isRights[i] = true;
                            }
                            else
                            {
                                isRights[i] = false;
                            }
                        }
                    }
                    else
                    {
                        // 不带答案条件
                        int t2 = 0;
                        // An option with no expected answers is right only when no line name
                        // contains its name.
                        foreach (var connect in connectLines)
                        {
                            if (connect.name.Contains($"{option.group}-{option.idx + 1}"))
                            {
                                t2++;
                                wrongConnects.Add(connect);
                            }
                            userAnswer[i].Add(connect.name.Split('_')[0]);
                        }

                        isRights[i] = t2 == 0;
                    }

                    answerCheck.Add(isRights[i] ? 1 : 0);
                }

                int sum = 0;
                foreach (var b in isRights)
                {
                    if(b)
                        sum ++;
                }
                Debug.Log(sum ==isRights.Length);
                
                // Wrong lines turn red and right ones green; any other lines keep their drawn
                // colour.
                foreach (var con in wrongConnects)
                {
                    con.color = Color.red;
                }
                foreach (var con in rightConnects)
                {
                    con.color = Color.green;
                }
                isRight =  sum == isRights.Length;
            }

            // The attempt count sent is _wrongTimes + 1, so the first submission reports 1.
            _question.CommitAnswer(new WireQuestionAnswer(isRight, userAnswer, answerCheck, _wrongTimes+1), EventBuilder.EventType.QuestionEnd);
            if (!isRight)
            {
                // Not awaited: OnAnswer returns at once, while the red lines stay visible for a
                // second before the board is cleared.
                WrongCallbackAsync();
               
            }
            SetBtnOkAvailable(false);

            return isRight;
        }

        protected override void OnRender(Question question)
        {
            optionElements.Clear();
            ClearAllConnectLines();
            var tp = question.template as WireQuestionTemplate;
            if (tp != null)
            {
                questionTemplate = question.template as WireQuestionTemplate;
                foreach (var opt in tp.options1)
                {
                    CreateOption(opt);
                }

                // Options from both lists become buttons, but OnAnswer grades only options1.
                foreach (var opt in tp.options2)
                {
                    CreateOption(opt);
                }
            }

            go.asCom.GetChild("btnReset").asCom.visible = true;
            // onClick.Set replaces any earlier handler, so rendering again does not stack resets.
            go.asCom.GetChild("btnReset").asButton.onClick.Set(() =>
            {
                ClearAllConnectLines();
            });
        }

        protected void CreateOption(WireQuestionTemplate.WireOption optionDefine)
        {
            var optionElement = UIPackage.CreateObject("Morton", "QConnectionOption").asCom;

            if (optionDefine.image != null)
            {
                var iconLoader = optionElement.GetChild("icon").asLoader;
                var rate = optionDefine.scale;
                iconLoader.url = optionDefine.image.GetResourcePath();
                iconLoader.image.SetScale(rate, rate);
                // Resizes the option to the scaled icon size whenever the loader's size changes.
                // For example, a 100×80 image at scale 1.5 gives a 150×120 option.
                iconLoader.onSizeChanged.Set(() =>
                {
                    ResizeObject(optionElement, iconLoader.size.x * rate, iconLoader.size.y * rate);
                });
            }

            if (!string.IsNullOrEmpty(optionDefine.text))
            {
                var textElement = optionElement.GetChild("title").asTextField;
                textElement.textFormat.size = optionDefine.fontSize;
                optionElement.AddRelation(textElement, RelationType.Size);
                textElement.text = optionDefine.text;
                textElement.color = optionDefine.textColor;
            }

            optionElement.x = optionDefine.pos.x;
            optionElement.y = optionDefine.pos.y;

            go.asCom.AddChild(optionElement);
            _children.Add(optionElement);
            // Line names and grading match against this name.
            optionElement.name = $"{optionDefine.group}-{optionDefine.idx + 1}";
            optionElement.onClick.Set(OnClick);
            optionElements.Add(optionElement);
        }

        private void OnClick(EventContext context)
        {
            var currentElement = context.sender as GObject;
            // Clicking the already-selected option again does nothing and leaves it selected.
            if (currentElement == firstClickedElement)
            {
                return;
            }

            if (firstClickedElement != null)
            {
                RestoreNormalState(firstClickedElement, 0);
                // The first option's highlight is cleared at once. In this mode the second
                // option's highlight is cleared after 10 ms, and two options whose names start
                // with the same character are not connected.
                if (questionTemplate.groupMode == WireQuestionTemplate.GroupMode.SAME_GROUP_NOT_CONNECT)
                {
                    RestoreNormalState(currentElement, 10);
                    if (currentElement.name[0] == firstClickedElement.name[0])
                    {
                        firstClickedElement = null;
                        return;
                    }
                }

                string targetName = firstClickedElement.name + '_' + currentElement.name;
                // The names are ordered by their first character, so a pair gets one name
                // whichever option is clicked first. For example, clicking "B-2" then "A-1" gives
                // "A-1_B-2".
                if (currentElement.name[0] < firstClickedElement.name[0])
                {
                    targetName = currentElement.name + '_' + firstClickedElement.name;
                }

                // Clicking a connected pair again removes its line instead of drawing a second
                // one. The method returns right after Remove, so enumeration of the changed list
                // stops there. The OK button is disabled once no line remains.
                foreach (var line in connectLines)
                {
                    if (line.name == targetName)
                    {
                        connectLines.Remove(line);
                        line.RemoveFromParent();
                        firstClickedElement = null;
                        if (connectLines.Count == 0)
                            SetBtnOkAvailable(false);
                        return;
                    }
                }

                var graph = new GGraph();
                graph.name = targetName;
                // The line is inserted just above _loader in the child order.
                int index = go.asCom.GetChildIndex(_loader);
                go.asCom.AddChildAt(graph, index + 1);
                connectLines.Add(graph);
                SetBtnOkAvailable(true);
                graph.color = questionTemplate.lineColor;
                var line_mesh = graph.shape.graphics.GetMeshFactory<LineMesh>();
                line_mesh.lineWidth = questionTemplate.lineWidth;
                line_mesh.roundEdge = true;
                // The line runs between the centres of the two options.
                var start = firstClickedElement.position;
                start += (Vector3)(firstClickedElement.size / 2);
                var end = currentElement.position;
                end += (Vector3)(currentElement.size / 2);
                line_mesh.path.Create(new GPathPoint(start, GPathPoint.CurveType.Straight), new GPathPoint(end, GPathPoint.CurveType.Straight));
                graph.shape.graphics.SetMeshDirty();
                firstClickedElement = null;
                // The second option stays highlighted for 100 ms before it is deselected, so the
                // click is visible.
                RestoreNormalState(currentElement, 100);
            }
            else
            {
                firstClickedElement = currentElement;
            }
        }

        /// <summary>
        /// Callers do not wait for it; the deselect happens after the delay.
        /// </summary>
        private async void RestoreNormalState(GObject btn, int delayTime)
        {
            if(delayTime>0)
                await FSTask.Delay(delayTime);
            (btn as GButton).selected = false;
        }

        private async void WrongCallbackAsync()
        {
            // Wrong lines are removed first and then the whole board is cleared, so the next try
            // starts with no lines.
            await FSTask.Delay(1000);
            RemoveConnectLines(wrongConnects);
            ClearAllConnectLines();
        }

        /// <summary>
        /// Also drops any pending first click and deselects every option button.
        /// </summary>
        private void ClearAllConnectLines()
        {
            foreach (var line in connectLines)
            {
                line.RemoveFromParent();
            }

            connectLines.Clear();
            rightConnects.Clear();
            wrongConnects.Clear();
            firstClickedElement = null;
            foreach (var element in optionElements)
            {
                (element as GButton).selected = false;
            }
        }

        private void RemoveConnectLines(List<GGraph> connects)
        {
            foreach (var line in connects)
            {
                line.RemoveFromParent();
                connectLines.Remove(line);
            }
        }

        internal static void ResizeObject(GObject gObj, float width, float height)
        {
            gObj.width = width;
            gObj.height = height;
        }
    }
}
