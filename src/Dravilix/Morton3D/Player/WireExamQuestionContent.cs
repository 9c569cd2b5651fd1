/*
 * Implements a matching question in FairyGUI. Options from both template lists go on an options
 * layer that sits above a lines layer. The player links two options by clicking them in turn, and
 * each link is a line whose name joins the two option names with an underscore. These line names
 * are the shared state: grading, colouring, restoring an earlier answer and exporting a variable
 * all read them. Grading walks the first option list and compares each option's outgoing lines
 * with its expected names. OnRender must run first, because it sets the template, the layers and
 * the expected-answer table that the other methods read.
 */
using System;
using System.Collections.Generic;
using Dravilix.Morton3D.Utilities;

using UnityEngine;

using FairyGUI;
using static Dravilix.Morton3D.Player.Config.Question;
using Scripts.Hotfix;
using UnityEngine.Events;
using VeryFS.Utilities.Async;
namespace Dravilix.Morton3D.Player {
    /// <summary>
    /// 连线题
    /// </summary>
    public class WireExamQuestionContent : ExamQuestionContent {

        /// <summary>
        /// Added to content before the options layer, so lines drawn here by OnClick sit beneath
        /// the options.
        /// </summary>
        private GComponent _linesLayer; //连线图层
        
        private GComponent _optionsLayer;
        
        /// <summary>
        /// Set in OnRender only when the question's template is a WireQuestionTemplate. The grading
        /// methods skip scoring when it is null, while BeginCheckAnswer and OnSetAnswer expect it
        /// to be set.
        /// </summary>
        private WireQuestionTemplate questionTemplate;

        public override string NoAnswerHintText {
            get {
                return "请先作答";
            }
        }

        /// <summary>
        /// Holds the first option of a pair while the second click is awaited. It is reset to null
        /// once a line is drawn, removed or the pair is rejected.
        /// </summary>
        private GObject firstClickedElement = null;
        /// <summary>
        /// Every current link. Each name has the form "start_end" built from two option names, e.g.
        /// "A-1_B-2", and the grading and display code depend on that form.
        /// </summary>
        private List<GGraph> connectLines = new List<GGraph>();
        /// <summary>
        /// Filled during grading with lines that match or miss an option's expected names. Both
        /// lists are cleared at each grading and by ClearAllConnectLines.
        /// </summary>
        private List<GGraph> rightConnects = new List<GGraph>();
        private List<GGraph> wrongConnects = new List<GGraph>();
        private List<GObject> optionElements = new List<GObject>();
        /// <summary>
        /// Expected line names for each entry of options1, at the same index. An option without
        /// answer strings still gets an empty list, so the indexes stay aligned.
        /// </summary>
        private List<List<string>> _answer = new List<List<string>>();

        /// <summary>
        /// Numbers the helper child created for each option. It is not reset in OnRender, so
        /// numbering continues across renders.
        /// </summary>
        private int optionIndex;
        
        public WireExamQuestionContent(GComponent root, Question question, EQuestionContentMode mode) : base(root, question, mode) {
            
        }
        /// <summary>
        /// Shows the reset button only outside answer mode. onClick.Set replaces any earlier
        /// handler, so repeated refreshes do not stack handlers.
        /// </summary>
        public override void RefreshResetButton(GButton btnReset) {
            if (btnReset != null) {
                if (!isAnswerMode) {
                    btnReset.visible = true;
                    btnReset.onClick.Set(() => {
                        ClearAllConnectLines();
                        // ClearAllConnectLines leaves IsAnswerReady alone, so it is reset here.
                        IsAnswerReady = false;
                    });
                } else {
                    btnReset.visible = false;
                }
            }
        }
        
        /// <summary>
        /// Builds one option from its definition and adds it to the options layer and to
        /// optionElements. Its name, e.g. "A-1" for group "A" with idx 0, is what later lines and
        /// answers refer to.
        /// </summary>
        protected void CreateOption(GComponent parent, WireQuestionTemplate.WireOption optionDefine) {
            string optionName = _layOutType == LayOutType.Default ? "QConnectionOption" : "QConnectionOption_FunC";
            GComponent gObject = UIPackage.CreateObject("Morton", optionName).asCom;

            // An empty child that follows the option's size through a Size relation and carries a
            // numbered game-object name.
            GComponent temp = new GComponent();
            temp.width = gObject.width;
            temp.height = gObject.height;
            gObject.AddChild(temp);
            temp.AddRelation(gObject, RelationType.Size);
            temp.gameObjectName = $"ht_connectionOption_{++optionIndex}";
            
            if (optionDefine.image != null) {
                var iconLoader = gObject.GetChild("icon").asLoader;
                float scale = optionDefine.scale;
                iconLoader.url = optionDefine.image.GetResourcePath();
                iconLoader.SetScale(scale,scale);
                
                // The loader size can change after the image loads, so the option is resized on
                // every change to the loader size times the scale. For example, a 200x100 image at
                // scale 0.5 gives a 100x50 option.
                iconLoader.onSizeChanged.Set(() =>{
                    ResizeObject(gObject, iconLoader.size.x * scale, iconLoader.size.y * scale);
                });
                
                ResizeObject(gObject, iconLoader.size.x * scale, iconLoader.size.y * scale);
                
            }
            if (!string.IsNullOrEmpty(optionDefine.text)) {
                var textField = gObject.GetChild("title").asTextField;
                textField.textFormat.size = optionDefine.fontSize;
                // Makes the option follow the text field's size.
                gObject.AddRelation(textField, RelationType.Size);
                textField.text = optionDefine.text;
                textField.color = optionDefine.textColor;
            }
            gObject.x = optionDefine.pos.x;
            gObject.y = optionDefine.pos.y;
            parent.AddChild(gObject);

            // OnClick treats only the first character of this name as the group, so groups are
            // told apart by their first character.
            gObject.name = $"{optionDefine.group}-{optionDefine.idx + 1}";
            gObject.onClick.Set(OnClick);
            optionElements.Add(gObject);

            // In answer mode options take no clicks, so lines come only from restored or expected
            // answers.
            gObject.touchable = !isAnswerMode;
        }

        /// <summary>
        /// The first click remembers the option. The second click either removes an existing line
        /// between the two, rejects the pair, or draws a new line from centre to centre.
        /// </summary>
        void OnClick(EventContext context) {
            GObject gButton = context.sender as GObject;
            //点选到同一个按钮
            if (gButton == firstClickedElement) {
                return;
            }
           
            if (firstClickedElement != null) {
                // The first option is deselected at once, whatever happens to the pair.
                RestoreNormalState(firstClickedElement, 0);
                // In this mode two options whose names start with the same character count as one
                // group and cannot be linked, so the pair is dropped.
                if (questionTemplate.groupMode == WireQuestionTemplate.GroupMode.SAME_GROUP_NOT_CONNECT) {
                    RestoreNormalState(gButton, 10);
                    
                    if (gButton.name[0] == firstClickedElement.name[0]) {
                        firstClickedElement = null;
                        return;
                    }
                }
                // The option whose name has the lower first character goes first, so clicking B-2
                // then A-1 still gives "A-1_B-2". On a tie the first-clicked option stays first.
                string lineName = $"{firstClickedElement.name}_{gButton.name}";
                if (gButton.name[0] < firstClickedElement.name[0]) {
                    lineName = $"{gButton.name}_{firstClickedElement.name}";
                }

                // Clicking an already linked pair in either order removes that line. Returning
                // right after Remove stops the foreach from going on over the changed list.
                foreach (var line in connectLines) {
                    if (line.name == $"{firstClickedElement.name}_{gButton.name}" || 
                        line.name == $"{gButton.name}_{firstClickedElement.name}") {
                        connectLines.Remove(line);
                        line.Dispose();
                        firstClickedElement = null;
                        // Removing the last line leaves nothing to submit.
                        if (connectLines.Count == 0) IsAnswerReady = false;
                        RestoreNormalState(gButton, 10);
                        return;
                    }
                }
                
                // Both ends are option centres, found as the top-left position plus half the size.
                // For example, an option at (100,40) sized 80x20 gives (140,50).
                Vector2 p1 = firstClickedElement.xy + firstClickedElement.size / 2;
                Vector2 p2 = gButton.xy + gButton.size / 2;
                GGraph line1 = GGraphLineHelper.DrawLine(_linesLayer,
                    p1.x, p1.y, p2.x, p2.y,
                    questionTemplate.lineColor, questionTemplate.lineWidth);
                line1.name = lineName;
                connectLines.Add(line1);
                IsAnswerReady = true;
                firstClickedElement = null;
                //restore to normal
                RestoreNormalState(gButton, 100);
            } else {
                firstClickedElement = gButton;
            }
        }
        /// <summary>
        /// async void lets the deselection run later without the caller waiting. With a delay of 0
        /// it deselects straight away. The object must be a GButton, because the cast result is
        /// used directly.
        /// </summary>
        private async void RestoreNormalState(GObject btn, int delayTime) {
            if (delayTime > 0) {
                await FSTask.Delay(delayTime);
            }
            (btn as GButton).selected = false;
        }

        /// <summary>
        /// Disposes every line, empties all line lists, drops a pending first click and deselects
        /// every option. IsAnswerReady is left to the caller.
        /// </summary>
        private void ClearAllConnectLines() {
            foreach (var line in connectLines) {
                line.Dispose();
            }
            connectLines.Clear();
            rightConnects.Clear();
            wrongConnects.Clear();
            firstClickedElement = null;
            foreach (var option in optionElements) {
                (option as GButton).selected = false;
            }
        }

        /// <summary>
        /// Takes the given lines off the display and out of connectLines. It does not dispose them
        /// or clear the passed list.
        /// </summary>
        private void RemoveConnectLines(List<GGraph> connects) {
            foreach (var line in connects) {
                line.RemoveFromParent();
                connectLines.Remove(line);
            }
        }
        
        /// <summary>
        /// Rebuilds the whole question: clears old state, creates both layers and all options,
        /// fills the expected-answer table, redraws lines from an earlier answer and, in answer
        /// mode, colours them at once.
        /// </summary>
        protected override void OnRender() {
            optionElements.Clear();
            ClearAllConnectLines();
            _answer.Clear();

            var wireTemplate = question.template as WireQuestionTemplate;
            if (wireTemplate != null) {
                questionTemplate = question.template as WireQuestionTemplate;
                // The lines layer is added first so that the options cover the lines.
                _linesLayer = UIObjectFactory.NewObject(ObjectType.Component).asCom;
                content.AddChild(_linesLayer);

                _optionsLayer = UIObjectFactory.NewObject(ObjectType.Component).asCom;
                content.AddChild(_optionsLayer);

                foreach (var optionDefine in wireTemplate.options1) {
                    CreateOption(_optionsLayer, optionDefine);
                }

                foreach (var optionDefine in wireTemplate.options2) {
                    CreateOption(_optionsLayer, optionDefine);
                }

                // For example, an option with group "A", idx 0 and answer strings "B-2" and "B-3"
                // yields "A-1_B-2" and "A-1_B-3".
                var answerOptions = questionTemplate.options1;
                for (int i = 0; i < answerOptions.Length; i++) {
                    var option = answerOptions[i];
                    _answer.Add(new List<string>());
                    if (option.answerStrings == null || option.answerStrings.Length == 0) {
                        continue;
                    }
                    foreach (var param in option.answerStrings) {
                        string v = $"{option.group}-{option.idx + 1}_{param}";
                        _answer[i].Add(v);
                    }
                }
                
            }

            // An earlier answer stores, for each options1 index, the end names linked from that
            // option. Each pair whose two options exist is redrawn as a straight line named
            // "start_end" at child index 1 of content, and a pair with a missing option is
            // skipped.
            WireQuestionAnswer wireLastAnswer = null;
            if (question.LastAnswer != null) {
                wireLastAnswer = question.LastAnswer as WireQuestionAnswer;
            }

            if (wireLastAnswer != null) {
                var lastOptions = questionTemplate.options1;
                for (int i = 0; i < lastOptions.Length; i++) {
                    var option = lastOptions[i];
                    string parentname = $"{option.group}-{option.idx + 1}";
                    
                    // Answer must hold at least one list per options1 entry, because it is indexed
                    // by the same i.
                    foreach (var param in wireLastAnswer.Answer[i]) {
                        GObject parent = null;
                        GObject target = null;
                        foreach (var opt in optionElements) {
                            if (opt.name == parentname) {
                                parent = opt;
                            }
                            else if (opt.name == param) {
                                target = opt;
                            }
                        }

                        if (parent != null && target != null) {
                            GGraph line = new GGraph();
                            line.name = $"{parentname}_{param}";
                            content.AddChildAt(line,1);
                            connectLines.Add(line);
                            IsAnswerReady = true;


                            // Gives the line the same look as lines drawn by clicks: template
                            // colour and width, with rounded ends.
                            line.color = questionTemplate.lineColor;
                            LineMesh lineMesh = line.shape.graphics.GetMeshFactory<LineMesh>();
                            lineMesh.lineWidth = questionTemplate.lineWidth;
                            lineMesh.roundEdge = true;

                            Vector2 p1 = parent.xy + parent.size / 2;
                            Vector2 p2 = target.xy + target.size / 2;
                            lineMesh.path.Create(new GPathPoint(p1, GPathPoint.CurveType.Straight), new GPathPoint(p2, GPathPoint.CurveType.Straight));
                            
                            // Marks the mesh dirty so that the new path is rebuilt.
                            line.shape.graphics.SetMeshDirty();
                        }
                    }
                }
            }

            if (isAnswerMode) {
                //开始做判断
                BeginCheckAnswer();
            }
        }

        /// <summary>
        /// Grades the current lines, counts the attempt and commits the result. It scores exactly
        /// as GetAnswerEx does, but it also increments _answerCount and logs whether every option
        /// was right.
        /// </summary>
        public override void OnAnswer(EventBuilder.EventType eventType) {
            
            bool isRight = false;
            List<List<string>> optionAnswer = new List<List<string>>();
            List<int> answerResults = new List<int>();
            rightConnects.Clear();
            wrongConnects.Clear();
            if (questionTemplate != null) {
                int optIndex = 0;
                int rightOptionCount = 0;
                var options = questionTemplate.options1;
                bool[] isRights = new bool[options.Length];
                List<GGraph> tempRights = new List<GGraph>();
                List<GGraph> tempWrong = new List<GGraph>();
                 
                ///逐个选项判断其答案是是否正确 (应连接到wire多X snip1_item_03,snip3_hole_02)
                for (optIndex = 0; optIndex < options.Length; optIndex++) {
                    // optionAnswer gets one list per options1 entry, holding the end names of all
                    // lines that start at that option, right or wrong. OnRender later reads this
                    // back as Answer[i].
                    optionAnswer.Add(new List<string>());
                    var opt = options[optIndex];
                    //针对每个选项
                    tempRights.Clear();
                    tempWrong.Clear();
                     
                    // With expected names, an option is wrong if any of its lines is unexpected.
                    // With isAnd it also needs every expected line; otherwise one expected line is
                    // enough. For example, with "A-1_B-2" and "A-1_B-3" expected and only
                    // "A-1_B-2" drawn, the option is right without isAnd and wrong with it.
                    if (opt.answerStrings != null && opt.answerStrings.Length != 0) {
                        List<string> resultNames = new List<string>();
                        foreach (var param in opt.answerStrings) {
                            string v = $"{opt.group}-{opt.idx + 1}_{param}";
                            resultNames.Add(v);
                        }
                       
                        //计算此题所有线的终点是否有正确名
                        foreach (var line in connectLines) {
                            // The start option is the text before the first underscore, so option
                            // names must not contain underscores for this split to work.
                            string localParentName = line.name.Split("_")[0];
                            if (localParentName == $"{opt.group}-{opt.idx + 1}") {
                                if (resultNames.Contains(line.name)) {
                                    rightConnects.Add(line);
                                    tempRights.Add(line);
                                }
                                else {
                                    wrongConnects.Add(line);
                                    tempWrong.Add(line);
                                }
                                optionAnswer[optIndex].Add(line.name.Split("_")[1]);
                            }
                        }
                        if (tempWrong.Count > 0) {
                            isRights[optIndex] = false;
                        }
                        else if (opt.isAnd) {
                            if (tempRights.Count == resultNames.Count) {
                                isRights[optIndex] = true;
                            }
                            else {
                                isRights[optIndex] = false;
                            }
                        }
                        else {
                            if (tempRights.Count > 0) {
                                isRights[optIndex] = true;
                            }
                            else {
                                isRights[optIndex] = false;
                            }
                        }
                    }
                    else {
                        // An option with no expected names is right only when no line name
                        // contains its name, whether as start or end. Every such line is counted
                        // as wrong.
                        int connectCount = 0;
                        //计数和此组相关而且由出线(选项是正确的)
                        foreach (var line in connectLines) {
                            if (line.name.Contains($"{opt.group}-{opt.idx + 1}")) {
                                connectCount++;
                                wrongConnects.Add(line);
                            }
                            string localParentName = line.name.Split("_")[0];
                            if (localParentName == $"{opt.group}-{opt.idx + 1}") {
                                optionAnswer[optIndex].Add(line.name.Split("_")[1]);
                            }
                        }

                        isRights[optIndex] = connectCount == 0;
                    }
                    // answerResults records 1 or 0 for each option, in options1 order.
                    answerResults.Add(isRights[optIndex] ? 1 : 0);
                } // end (calc each options)

                ///是否所有选项是都正确
                rightOptionCount = 0;
                foreach (var b in isRights) {
                    if (b) rightOptionCount++;
                }
                Debug.Log(rightOptionCount == isRights.Length);
                // The whole question is right only when every option is right. With an empty
                // options1 both counts are 0, so it is right.
                isRight = (rightOptionCount == isRights.Length);
            }

            // _answerCount counts commits and is carried inside the committed answer.
            _answerCount++;
            question.CommitAnswer(
                new WireQuestionAnswer(isRight, optionAnswer, answerResults, _answerCount), eventType);
        }

        //开始校验答案阶段没有选择答案立刻显示，在【校验阶段】开始的时候显示答案
        public override void BeginCheckAnswer() {
            // Colours each line that starts at an options1 option: the first colour if its name is
            // in that option's expected list, the second colour otherwise. Lines starting at other
            // options keep their colour.
            var options = questionTemplate.options1;
            for (int i = 0; i < options.Length; i++) {
                WireQuestionTemplate.WireOption option = options[i];
                foreach (var line in connectLines) {
                    string localParentName = line.name.Split("_")[0];
                    //不是同一组连线，略过
                    if (localParentName != $"{option.group}-{option.idx + 1}") {
                        continue;
                    }

                    if (_answer[i].Contains(line.name)) {
                        Color color;
                        ColorUtility.TryParseHtmlString("#04B100", out color);
                        line.color = color;
                    }
                    else {
                        Color color;
                        ColorUtility.TryParseHtmlString("#FF531D", out color);
                        line.color = color;
                    }
                }
            }
        }

        public override void EndCheckAnswer() {
            // After checking, lines are kept only when the question was graded right (IsRight
            // equals 1); otherwise the board is emptied.
            if (question.IsRight != 1) {
                ClearAllConnectLines();
            }
            
            // The ready state follows whatever lines remain.
            IsAnswerReady = connectLines.Count > 0;
            
        }

        /// <summary>
        /// Scores the same way as OnAnswer, but does not count the attempt or commit it. It returns
        /// the answer built from the current lines and the current _answerCount, and it also
        /// refills rightConnects and wrongConnects.
        /// </summary>
        public override BaseQuestionAnswer GetAnswerEx() {
            bool isRight = false;
            List<List<string>> optionAnswer = new List<List<string>>();
            List<int> answerResults = new List<int>();
            rightConnects.Clear();
            wrongConnects.Clear();

            if (questionTemplate != null) {
                int optIndex = 0;
                int rightOptionCount = 0;
                var options = questionTemplate.options1;
                bool[] isRights = new bool[options.Length];
                List<GGraph> tempRights = new List<GGraph>();
                List<GGraph> tempWrong = new List<GGraph>();
                
                ///逐个选项判断其答案是是否正确 (应连接到wire多X snip1_item_03,snip3_hole_02)
                for (optIndex = 0; optIndex < options.Length; optIndex++) {
                    optionAnswer.Add(new List<string>());
                    var opt = options[optIndex];
                    //针对每个选项
                    tempRights.Clear();
                    tempWrong.Clear();
                      
                    if (opt.answerStrings != null && opt.answerStrings.Length != 0) {
                        List<string> resultNames = new List<string>();
                        foreach (var param in opt.answerStrings) {
                            string v = $"{opt.group}-{opt.idx + 1}_{param}";
                            resultNames.Add(v);
                        }
                        
                        
                        //计算此题所有线的终点是否有正确名
                        foreach (var line in connectLines) {
                            string localParentName = line.name.Split("_")[0];
                            if (localParentName == $"{opt.group}-{opt.idx + 1}") {
                                if (resultNames.Contains(line.name)) {
                                    rightConnects.Add(line);
                                    tempRights.Add(line);
                                }
                                else {
                                    wrongConnects.Add(line);
                                    tempWrong.Add(line);
                                }
                                optionAnswer[optIndex].Add(line.name.Split("_")[1]);
                            }
                        }
                        if (tempWrong.Count > 0) {
                            isRights[optIndex] = false;
                        }
                        else if (opt.isAnd) {
                            if (tempRights.Count == resultNames.Count) {
                                isRights[optIndex] = true;
                            }
                            else {
                                isRights[optIndex] = false;
                            }
                        }
                        else {
                            if (tempRights.Count > 0) {
                                isRights[optIndex] = true;
                            }
                            else {
                                isRights[optIndex] = false;
                            }
                        }
                    }
                    else {
                        //计数和此组相关而且由出线(选项是正确的)
                        int connectCount = 0;
                        foreach (var line in connectLines) {
                            if (line.name.Contains($"{opt.group}-{opt.idx + 1}")) {
                                connectCount++;
                                wrongConnects.Add(line);
                            }
                            string localParentName = line.name.Split("_")[0];
                            if (localParentName == $"{opt.group}-{opt.idx + 1}") {
                                optionAnswer[optIndex].Add(line.name.Split("_")[1]);
                            }
                        }

                        isRights[optIndex] = connectCount == 0;
                    }
                    answerResults.Add(isRights[optIndex] ? 1 : 0);
                } // end (calc each options)

                ///是否所有选项是都正确
                rightOptionCount = 0;
                foreach (var b in isRights) {
                    if (b) rightOptionCount++;
                }
                isRight = (rightOptionCount == isRights.Length);
            }

            WireQuestionAnswer wireAnswer =
                new WireQuestionAnswer(isRight, optionAnswer, answerResults, _answerCount);
            return wireAnswer;

        }

        /// <summary>
        /// Draws the expected answer. For each options1 entry, every name in _answer is split into
        /// start and end, and a line is made when both options exist, in the same way as restoring
        /// an earlier answer. Existing lines are not cleared first, so they stay alongside the new
        /// ones.
        /// </summary>
        protected override void OnSetAnswer() {
            var options = questionTemplate.options1;

            for (int i = 0; i < options.Length; i++) {
                WireQuestionTemplate.WireOption option = options[i];
                string localParentName = $"{option.group}-{option.idx + 1}";
                foreach (var param in _answer[i]) {
                    GObject parent = null;
                    GObject target = null;
                    // The end name is the text after the first underscore, e.g. "B-2" from
                    // "A-1_B-2".
                    string localTarentName = param.Split("_")[1];
                    foreach (var opt in optionElements) {
                        if (opt.name == localParentName) {
                            parent = opt;
                        }
                        else if (opt.name == localTarentName) {
                            target = opt;
                        }
                    }
                    if (parent != null && target != null) {
                        GGraph line = new GGraph();
                        line.name = param;
                        content.AddChildAt(line,1);
                        connectLines.Add(line);
                        IsAnswerReady = true;


                        line.color = questionTemplate.lineColor;
                        LineMesh lineMesh = line.shape.graphics.GetMeshFactory<LineMesh>();
                        lineMesh.lineWidth = questionTemplate.lineWidth;
                        lineMesh.roundEdge = true;

                        Vector2 p1 = parent.xy + parent.size / 2;
                        Vector2 p2 = target.xy + target.size / 2;
                        lineMesh.path.Create(new GPathPoint(p1, GPathPoint.CurveType.Straight), new GPathPoint(p2, GPathPoint.CurveType.Straight));
                            
                        line.shape.graphics.SetMeshDirty();
                    }
                }
            }
        }

        /// <summary>
        /// Exports the current links as the variable var_out_&lt;id&gt;_ConnectItem. Line names are
        /// joined with "#" and each underscore becomes a comma, so lines "A-1_B-2" and "A-2_B-1"
        /// give "A-1,B-2#A-2,B-1".
        /// </summary>
        public override void SetVarValues() {
            string varName = $"var_out_{question.id}_ConnectItem";
            string value = "";

            for (int i = 0;i < connectLines.Count; i++) {
                if (i > 0) {
                    value += "#";
                }
                value += connectLines[i].name.Replace("_",",");
            }
            SetVarValue(varName, value);
        }

        /// <summary>
        /// Sets width and height directly. CreateOption uses it to fit an option to its scaled
        /// image.
        /// </summary>
        internal static void ResizeObject(GObject gObj,float width, float height) {
            gObj.width = width;
            gObj.height = height;
        }

    }
}
