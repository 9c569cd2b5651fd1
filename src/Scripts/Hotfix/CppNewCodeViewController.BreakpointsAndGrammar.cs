/*
 * Keeps the breakpoint lists of the C++ debug window in step with the embedded IDE page and with
 * the debugger, and sizes the task page, variable panel and stage area of this view. Student rows
 * are shifted up by 14 when sent out or merged into arrays, and shifted back down when a
 * valid-breakpoint array is read. The file also builds the JSON that the in-page parser receives,
 * maps the error-translation setting to a set of mode flags, and runs the external JS judging
 * flow. OJ results are turned into terminal output and error records here as well. Waits
 * throughout rely on TimeOutCheck, which polls a condition until it holds or a poll count runs
 * out.
 */
using Commands;
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
namespace Scripts.Hotfix
{
    public partial class CppNewCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        // OJ judging state kept by this part.
        private string allOJData;
        /// <summary>
        /// Set to false when external judging times out, so a later run does not take the
        /// clear-terminal path from the interrupted one.
        /// </summary>
        private bool isClearTerminal;
        /// <summary>
        /// Only read in this part by the timeout warning in TimeOutCheck, where it is logged for
        /// diagnosis.
        /// </summary>
        private bool isTickCheckFinish;

        #region CCDebugWindow
        /// <summary>
        /// Sends the flag to the page as the quoted string "true" or "false", not as a JS boolean,
        /// and ignores the reply. With no browser nothing is sent, but the log line is still
        /// written.
        /// </summary>
        private void CCDebugNotifyEnableCustomBreakPoints(bool enable)
        {
            string showTaskParam = enable ? "true" : "false";
            _ideBrowser?.EvaluateJavaScript($"window.SetCanCustomBreakpoints(\"{showTaskParam}\")", (res) =>
            {
            }, false);
            IL2Log.Log($"[CC Debug] window.SetCanCustomBreakpoints->{enable}", TAG);
        }
        /// <summary>
        /// The page reply is parsed into the teacher, student and disabled lists before onComplete
        /// runs, so the callback already sees the refreshed lists. With no browser, neither the
        /// parsing nor the callback happens.
        /// </summary>
        private void CCDebugGetBreakpoints(Action<string> onComplete)
        {
            _ideBrowser?.EvaluateJavaScript($"window.GetBreakpoints()", (data) =>
            {
                CCDebugParseBreakpoints(data, ccDebugTeacherBreakPoints, ccDebugStudentBreakPoints, ccDebugDisableBreakPoints);
                onComplete?.Invoke(data);
                IL2Log.Log("[CC Debug] window.GetBreakpoints->" + data, TAG);
            }, false);
        }
        /// <summary>
        /// The stage is shown only when visible is requested and an sb3Url is set that differs from
        /// the debug placeholder URL; that case uses the Max fold state. Every other case forces
        /// visible to false and uses None, so taskScratch.visible always matches the state passed
        /// on.
        /// </summary>
        private void CCDebugSetStageVisibleNoneStage(bool visible)
        {
            ScratchViewState state = visible ? ScratchViewState.Normal : ScratchViewState.None;
            if(visible)
            {
                if ( !string.IsNullOrEmpty(_cppCodeCommonInfo.sb3Url) && _cppCodeCommonInfo.sb3Url != CppCloudCompilationDef.ccDebugFakeSb3Url)
                {
                    state = ScratchViewState.Max;
                }
                else
                {
                    state = ScratchViewState.None;
                    visible = false;
                }
            }
            else
            {
                state = ScratchViewState.None;
                visible = false;
            }
            this.taskScratch.visible = visible;
            CppNewCodeCommonTerminal.FoldAnUnFoldScratchView(state, true);
        }
        /// <summary>
        /// 数据域新逻辑：调整Web的位置和宽高
        /// </summary>
        private async void UpdateTaskWebAndVarViewSize()
        {
            // Records the terminal's current fold state before the panels are resized.
            lastState = CppNewCodeCommonTerminal.currentScratchViewState;
            float VarViewWidth = 0;
            ccDebugVarsContent.DragHotArea.draggable = true;
            // Mode 0 hides the variable panel and turns off its drag handle. Mode 2 gives the
            // panel the whole task width and hides the task page. Mode 1 gives the panel half the
            // width, and any other value collapses the panel without touching page visibility.
            switch (VarDebugWindowsSizeMode)
            {
                case 0:
                    {
                        VarViewWidth = 0;
                        ccDebugVarsContent.DragHotArea.draggable = false;
                        this.CodeCommonMission?.missionContentWebBrowser?.SetVisible(true);
                        CallJsCode(this.CodeCommonMission?.missionContentWebBrowser, "window.SetExpandIconVisible", "0");
                    }
                    break;
                case 2:
                    {
                        VarViewWidth = this.taskArea.size.x;
                        CallJsCode(this.CodeCommonMission?.missionContentWebBrowser, "window.SetExpandIconVisible", "1");
                        this.CodeCommonMission?.missionContentWebBrowser?.SetVisible(false);
                    }
                    break;
                case 1:
                    {
                        VarViewWidth = this.taskArea.size.x / 2.0f;
                        // The fold flag is flipped, not set, so applying mode 1 twice in a row
                        // restores the earlier fold state.
                        this._cppNewCodeCommonTerminal.isScratchFold = !_cppNewCodeCommonTerminal.isScratchFold;
                        CallJsCode(this.CodeCommonMission?.missionContentWebBrowser, "window.SetExpandIconVisible", "1");
                        this.CodeCommonMission?.missionContentWebBrowser?.SetVisible(true);
                    }
                    break;
                default:
                    {
                        VarViewWidth = 0;
                        CallJsCode(this.CodeCommonMission?.missionContentWebBrowser, "window.SetExpandIconVisible", "0");
                    }
                    break;
            }
            // The panel width is floored to whole pixels. For example, a task area 801 wide in
            // mode 1 gives 400.5, which becomes 400.
            this.taskVarView.size = new Vector2(Mathf.FloorToInt(VarViewWidth), this.taskVarView.size.y);
            this.ccDebugVarsContent?.UpdateDragHotAreaXy();
            // The task page gets whatever width the panel leaves, minus one pixel, and never less
            // than 0. For example, 800 - 400 - 1 = 399 in mode 1, and max(0, 800 - 800 - 1) = 0 in
            // mode 2.
            var taskMissionWebViewActualWidth = Mathf.Max(0, this.taskArea.size.x - this.taskVarView.size.x - 1);
            float taskScratchHeight = (!string.IsNullOrEmpty(_cppCodeCommonInfo.sb3Url) && _cppCodeCommonInfo.sb3Url != CppCloudCompilationDef.ccDebugFakeSb3Url) ? CppNewCodeCommonTerminal.taskScratchUnFoldMinViewHeight : 0;
            // The height is the task area minus the title bar and the gold-task offset, clamped at
            // 0.
            var taskMissionWebViewActualHeight = Mathf.Max(0, this.taskArea.size.y - this.taskTitleBar.size.y - 0 - GoldTaskMissionHeightOffset);
            // When ignoreWeb is set and the stage is not locked, only the stage area is resized
            // and the method returns before the task page is resized.
            if (ignoreWeb && !_cppNewCodeCommonTerminal.ScratchViewLock) 
            {
                float s1 = this.taskMissionWebView.width;
                float w1 = (!string.IsNullOrEmpty(_cppCodeCommonInfo.sb3Url) && _cppCodeCommonInfo.sb3Url != CppCloudCompilationDef.ccDebugFakeSb3Url) ? s1 : 0;
                // The stage width follows the change in task-page width since creation. For
                // example, a created task width of 300, a created stage width of 200 and a current
                // page width of 350 give 200 + 50 = 250. Without a real sb3Url the page width
                // counts as 0, so the result usually clamps to 0.
                float d1 = w1 - this._cppNewCodeCommonTerminal.CreatetTaskAreaWidth;
                w1 = Mathf.Max(0, this._cppNewCodeCommonTerminal.CreatetTaskScratchAWidth + d1);
                // The stage height keeps the terminal's aspect ratio: target stage width divided
                // by the shared scale factor.
                taskScratchHeight = this._cppNewCodeCommonTerminal.GetTargetScratchWidth / CppNewCodeCommonTerminal.taskAndScratchScaleFactory;
                this.taskScratch.size = new Vector2(w1, taskScratchHeight);
                return;
            }
            this.taskMissionWebView.size = new Vector2(taskMissionWebViewActualWidth, taskMissionWebViewActualHeight);
            // The browser receives floored integer sizes, and the current fold state is passed in
            // as a tag for this resize.
            PythonSoftUtil.ResizeWeb(this.CodeCommonMission?.missionContentWebBrowser, Mathf.FloorToInt(taskMissionWebViewActualWidth), Mathf.FloorToInt(taskMissionWebViewActualHeight), WebViewType.TaskTarget, $"UpdateTaskWebAndVarViewSize-{this.currentScratchViewState}", true);
        }
        /// <summary>
        /// Turns an object of arrays into a dictionary of string lists, one entry per key, with
        /// each element converted through ToString. An empty object gives an empty dictionary.
        /// Every value is expected to be an array, because its Count and index are read.
        /// </summary>
        private Dictionary<string, List<string>> CCDebugParseVarBlackList(LitJson.JsonData varBlackList)
        {
           var dic = new Dictionary<string, List<string>>();
            foreach (var key in varBlackList.Keys)
            {
                var item = varBlackList[key];
                var list = new List<string>();
                for (int i = 0; i < item.Count; i++)
                {
                    list.Add(item[i].ToString());
                }
                dic[key] = list;
            }
            return dic;
        }
        public void OnBreakPointChange(LitJson.JsonData json)
        {
            // json may be:
            // 1. [ "{\"type\":\"delete\",\"row\":15}" ]
            // 2. {"type":"delete","row":15}
            // Normalize into JsonData object in jsonObj
            LitJson.JsonData jsonObj;
            if (json.IsArray && json.Count > 0)
                jsonObj = json[0];
            else
                jsonObj = json;

            // Unwrap nested JSON string
            if (jsonObj.IsString)
            {
                try
                {
                    jsonObj = LitJson.JsonMapper.ToObject(jsonObj.ToString());
                }
                catch (System.Exception ex)
                {
                    UnityEngine.Debug.LogError("OnBreakPointChange: nested JSON parse failed: " + ex.Message + ", raw: " + jsonObj.ToString());
                    return;
                }
            }

            string type = jsonObj.ReadString("type");
            int lineNumber = jsonObj.ReadInt("row");
            string UpdateType = "";
            switch (type)
            {
                case "break":
                    // A repeated break on the same row changes nothing and sends nothing.
                    if (!ccDebugStudentBreakPoints.Contains(lineNumber))
                    {
                        ccDebugStudentBreakPoints.Add(lineNumber);
                        UpdateType = "(gdb)break";
                    }
                    break;
                case "delete":
                    ccDebugStudentBreakPoints.Remove(lineNumber);
                    ccDebugValidBreakPoints.Remove(lineNumber);
                    UpdateType = $"(gdb)delete";
                    break;
                // A disabled row leaves the student and valid lists and enters the disabled list
                // once, even if disable arrives twice.
                case "disable":
                    ccDebugValidBreakPoints.Remove(lineNumber);
                    ccDebugStudentBreakPoints.Remove(lineNumber);
                    if (!ccDebugDisableBreakPoints.Contains(lineNumber))
                        ccDebugDisableBreakPoints.Add(lineNumber);
                    UpdateType = $"(gdb)disable";
                    break;
                // Enable acts only on rows that are in the disabled list; enabling any other row
                // sends nothing.
                case "enable":
                    if (ccDebugDisableBreakPoints.Contains(lineNumber))
                    {
                        ccDebugDisableBreakPoints.Remove(lineNumber);
                        ccDebugStudentBreakPoints.Add(lineNumber);
                        UpdateType = $"(gdb)enable";
                    }
                    break;
            }
            // 代表是有Bp的更新
            if (!string.IsNullOrEmpty(UpdateType))
            {
                // Rows are shifted up by 14 when sent; CCDebugFilterBreakpointsByValidArray
                // subtracts the same 14 on the way back.
                SendCCWsBreakPointChange(lineNumber + 14, UpdateType);
            }
        }

        /// <summary>
        /// 调用js解析,兼容前面的数据
        /// </summary>
        public void CCDebugParseBreakpoints(string json, List<int> teacherList, List<int> studentList, List<int> disableList)
        {
            // Any null list or an empty JSON string leaves all three lists untouched and logs
            // through CustomLogCC.
            if (string.IsNullOrEmpty(json) || teacherList == null || studentList == null|| disableList == null)
            {
                CustomLogCC($"ParseBreakpoints", "json or list is null", null, 2);
                return;
            }

            try
            {
                // The lists are cleared before parsing. If the JSON then fails to parse, they stay
                // empty and the error is only logged.
                teacherList.Clear();
                studentList.Clear();
                disableList.Clear();

                LitJson.JsonData jsonObject = LitJson.JsonMapper.ToObject(json);

                if (jsonObject.Keys.Contains("teacher"))
                {
                    foreach (LitJson.JsonData item in jsonObject["teacher"])
                    {
                        // Entries that do not parse as integers are skipped, so a value such as
                        // "x" is dropped silently.
                        if (int.TryParse(item.ToString(), out int breakpoint))
                        {
                            teacherList.Add(breakpoint);
                        }
                    }
                }

                if (jsonObject.Keys.Contains("student"))
                {
                    foreach (LitJson.JsonData item in jsonObject["student"])
                    {
                        if (int.TryParse(item.ToString(), out int breakpoint))
                        {
                            studentList.Add(breakpoint);
                        }
                    }
                }
                if (jsonObject.Keys.Contains("disable"))
                {
                    foreach (LitJson.JsonData item in jsonObject["disable"])
                    {
                        if (int.TryParse(item.ToString(), out int breakpoint))
                        {
                            disableList.Add(breakpoint);
                        }
                    }
                }
                // Rows under "invalid" are added back into the student list rather than into a
                // separate list, so they stay in the student breakpoints after a round trip
                // through CCDebugBuildBreakpointsJson.
                if (jsonObject.Keys.Contains("invalid"))
                {
                    foreach (LitJson.JsonData item in jsonObject["invalid"])
                    {
                        if (int.TryParse(item.ToString(), out int breakpoint))
                        {
                            studentList.Add(breakpoint);
                        }
                    }
                }

            }
            catch (System.Exception ex)
            {
                Debug.LogError($"[CC Debug] [ParseBreakpoints] Error: {ex.Message}");
            }
        }
        #region 试题断点1-14的清理方案

        /// <summary>
        /// 合并断点为JsonArray格式,使其满足新的断点要求
        /// </summary>
        public LitJson.JsonData CCDebugMergeBreakpointsToJsonArray(List<int> teacherList, List<int> studentList)
        {
            // Both lists are shifted up by 14 and written out as string elements. For example,
            // teacher [3] and student [5] give ["17","19"].
            LitJson.JsonData valid = null;
            try
            {
                // The shared temporary collection is cleared before and after use, so nothing
                // carries over between calls. An exception while filling it is logged, and
                // whatever was added so far is still emitted.
                ccDebugTempset.Clear();
                foreach (var item in teacherList)
                    ccDebugTempset.Add(item + 14);
                foreach (var item in studentList)
                    ccDebugTempset.Add(item + 14);
            }
            catch (System.Exception ex)
            {
                UnityEngine.Debug.LogError($"[CC Debug] [CCDebugMergeBreakpointsToJsonArray] Error: {ex.Message}");
            }
            valid = new LitJson.JsonData();
            valid.SetJsonType(LitJson.JsonType.Array);
            foreach (var item in ccDebugTempset)
                valid.Add(item.ToString());
            ccDebugTempset.Clear();
            return valid;
        }

        /// <summary>
        /// Builds the JSON shape that CCDebugParseBreakpoints reads, with integer rows and no
        /// offset. Each list is deduplicated. "invalid" holds the teacher and student rows missing
        /// from validList. For example, teacher [3,3], student [5] and valid [5] give teacher [3],
        /// student [5] and invalid [3]. validList must not be null whenever teacher or student rows
        /// are given.
        /// </summary>
        public string CCDebugBuildBreakpointsJson(List<int> teacherList, List<int> studentList, List<int> validList,List<int> disableList)
        {
            var root = new LitJson.JsonData();
            var teacherArray = new LitJson.JsonData();
            var studentArray = new LitJson.JsonData();
            var invalidArray = new LitJson.JsonData();
            var disableArray = new LitJson.JsonData();
            teacherArray.SetJsonType(LitJson.JsonType.Array);
            studentArray.SetJsonType(LitJson.JsonType.Array);
            invalidArray.SetJsonType(LitJson.JsonType.Array);
            disableArray.SetJsonType(LitJson.JsonType.Array);
            if (teacherList != null)
            {
                foreach (var item in teacherList.Distinct())
                    teacherArray.Add(item);
            }
            if (studentList != null)
            {
                foreach (var item in studentList.Distinct())
                    studentArray.Add(item);
            }
            if(disableList != null)
            {
                 foreach (var item in disableList.Distinct())
                    disableArray.Add(item);
            }
            if (teacherList != null)
            {
                // A row in both the teacher and student lists and missing from validList appears
                // twice in "invalid".
                foreach (var item in teacherList.Distinct())
                {
                    if (!validList.Contains(item))
                        invalidArray.Add(item);
                }
            }
            if (studentList != null)
            {
                foreach (var item in studentList.Distinct())
                {
                    if (!validList.Contains(item))
                        invalidArray.Add(item);
                }
            }
            root["teacher"] = teacherArray;
            root["student"] = studentArray;
            root["invalid"] = invalidArray;
            root["disable"] = disableArray;
            return root.ToJson();
        }

        //debugger返回 validBreakPoints 时，使用此方法分解数组，然后合并到pro和stu中
        public void CCDebugFilterBreakpointsByValidArray(LitJson.JsonData validJsonArray, List<int> teacherList, List<int> studentList)
        {
            try
            {
                ccDebugValidBreakPoints.Clear();
                ccDebugTempset.Clear();
                if (validJsonArray != null && validJsonArray.IsArray)
                {
                    foreach (var item in validJsonArray)
                    {
                        if (int.TryParse(item.ToString(), out int lineNumber))
                            ccDebugTempset.Add(lineNumber - 14);
                    }
                }
                // 合并到现有列表（去重）
                foreach (int lineNumber in ccDebugTempset)
                {
                    if (teacherList.Contains(lineNumber)) continue;
                    if (studentList.Contains(lineNumber)) continue;
                    studentList.Add(lineNumber);
                }
                ccDebugValidBreakPoints.AddRange(ccDebugTempset);
                ccDebugTempset.Clear();
            }
            catch (System.Exception ex)
            {
                UnityEngine.Debug.LogError($"[CC Debug] [FilterBreakpointsByValidArray] Error: {ex.Message}");
            }
        }
        /// <summary>
        /// Rebuilds the valid list from the debugger's current breakpoints. Null entries and lines
        /// at or below 0 are skipped. Disabled ones are added once to the disabled list without
        /// being removed from the other lists. Enabled lines not yet in the teacher or student list
        /// are appended to the student list. pointLine is used as given, with no 14 offset. Without
        /// debugger data, no list is touched.
        /// </summary>
        private void UpdateBreakpointsFromDebuggerData()
        {
            try
            {
                if (currentDebuggerData == null || currentDebuggerData.allBreakPoints == null) return;

                ccDebugValidBreakPoints.Clear();
                foreach (var bp in currentDebuggerData.allBreakPoints)
                {
                    if (bp == null)
                        continue;
                    int pointLine = bp.pointLine;
                    if (pointLine <= 0)
                        continue;
                    if (!bp.enabled)
                    {
                        if (!ccDebugDisableBreakPoints.Contains(pointLine))
                            ccDebugDisableBreakPoints.Add(pointLine);
                        continue;
                    }
                    else
                    {
                        if (!ccDebugValidBreakPoints.Contains(pointLine))
                            ccDebugValidBreakPoints.Add(pointLine);
                    }
                }
                foreach (int lineNumber in ccDebugValidBreakPoints)
                {
                    if (ccDebugTeacherBreakPoints.Contains(lineNumber)) continue;
                    if (ccDebugStudentBreakPoints.Contains(lineNumber)) continue;
                    ccDebugStudentBreakPoints.Add(lineNumber);
                }
            }
            catch (System.Exception ex)
            {
                UnityEngine.Debug.LogError($"[CC Debug] [UpdateBreakpointsFromDebuggerData] Error: {ex.Message}");
            }
        }
        public void CppNewCCShowHint(string hint)
        {
            Facade.ShowHint(hint, false);
        }
        #endregion
        #endregion

        #region Grammar


        #region GrammarConfig
        /// <summary>
        /// In segment mode each non-empty line triggers a parse of the whole code up to and
        /// including that line. Each result's "line" is rewritten to the 1-based index, and the
        /// array of results is returned directly; lineCount is then the raw line count. In whole
        /// mode one object with the indented code and optional forceParseContent is returned, and
        /// lineCount counts only the lines that map to a unit id of 0 or more.
        /// </summary>
        public async VeryFS.Utilities.Async.FSTask<LitJson.JsonData> GetGrammarJsonData()
        {
            LitJson.JsonData result = new LitJson.JsonData();
            result.SetJsonType(LitJson.JsonType.Object);
            int lineCount = 0;
            // 代码分行进行JS解析
            if (_cppCodeCommonInfo.useSegmentParsingJs)
            {
                var strs = _cppCodeCommonInfo.currentStudentCode.GetLines(_cppCodeCommonInfo.OJAnalysisMode);
                lineCount = strs.Length;
                _cppCodeCommonInfo.lineCount = lineCount;

                LitJson.JsonData allJsonData = new LitJson.JsonData();
                allJsonData.SetJsonType(LitJson.JsonType.Array);
                var codePrefix = "";
                var python = "";
                for (int i = 0; i < strs.Length; i++)
                {
                    var line = strs[i];
                    codePrefix = codePrefix + line + "\n";
                    if (line == "")
                        continue;
                    python = PythonSoftUtil.AddIndentation(codePrefix, _cppCodeCommonInfo.lineFeedMode, _cppCodeCommonInfo.spaceIndentCount);
                    result["code"] = python;
                    // The same result object is reused, so its "code" field is overwritten on each
                    // pass before the parser call.
                    string json = this._ideBrowser.loader.parser.RunFuncOnce(null, false, "GetFillCode", result);
                    LitJson.JsonData resultdata = default(LitJson.JsonData);
                    try
                    {
                        resultdata = LitJson.JsonMapper.ToObject(json);
                    }
                    catch
                    {
                        cppExJudging?.ExceptionResultReport("分行解析语法树JS引擎单行JS解析异常", json, i.ToString());
                        resultdata = null;
                    }
                    if (resultdata != null && resultdata.GetJsonType() == LitJson.JsonType.Object)
                    {
                        if (resultdata.HasInt("line"))
                        {
                            resultdata["line"] = i + 1;
                        }
                        else
                        {
                            cppExJudging?.ExceptionResultReport("分行解析语法树JS引擎单行JS未找到<line字段>", json, i.ToString());
                        }
                        // A result without an integer "line" field is still kept, with the
                        // parser's own value and a report; only unparseable or non-object results
                        // are dropped.
                        allJsonData.Add(resultdata);
                    }
                    else
                    {
                        cppExJudging?.ExceptionResultReport("分行解析语法树JS引擎单行JS未找到<有效json>", json, (i + 1).ToString());
                    }
                }
                return allJsonData;


            }
            else
            {
                // 整段解析的时候有缩进问题
                result["code"] = JSExcuteUtil.AddExtraIndent(PythonSoftUtil.AddIndentation(_cppCodeCommonInfo.currentStudentCode, _cppCodeCommonInfo.lineFeedMode, _cppCodeCommonInfo.spaceIndentCount), _cppCodeCommonInfo.studentExtraIndentCount);
                // The forced-parse content is attached only when it is not null; otherwise the
                // request carries just the code.
                LitJson.JsonData forceParseContent = await GetForceParseJSONData();
                if (forceParseContent != null)
                {
                    result["forceParseContent"] = forceParseContent;
                }
            }

            // 计算student行控制行的行数
            lineCount = 0;
            string student = _cppCodeCommonInfo.currentStudentCode;
            if (!String.IsNullOrEmpty(student))
            {
                string[] lines = student.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                for (int i = 0; i < lines.Length; i++)
                {
                    // Lines are split on any of the three line-ending styles, and only lines whose
                    // unit id is 0 or more are counted.
                    var unit = _cppCodeCommonInfo.GetUnitIdAndUnitType(i);
                    if (unit.unitId < 0) continue;
                    lineCount++;
                }
            }
            _cppCodeCommonInfo.lineCount = lineCount;
            return result;
        }
        public bool IsNotNeedTranslate(string info)
        {
            // Returns true, meaning "skip translation", for null, for empty text, and for text
            // that matches the strict pattern.
            if(string.IsNullOrEmpty(info)) return true;
            // 过滤纯数字或数字间带小数点/负号的情况
            if (StrictTranslationPattern.IsMatch(info))
                return true;
            return false;
        }
        /// <summary>
        /// These flags all read errorTranslateType and are all false when no common info exists.
        /// Translation runs in the three ORIGINAL_WITH_TRANSLATION variants and in ONLY_ERROR.
        /// Explain mode covers ONLY_ERROR and the EXPLAIN variant. Only FOLD leaves position info
        /// empty.
        /// </summary>
        public bool IsNeedPosError
        {
            get
            {
                if (_cppCodeCommonInfo != null)
                {
                    return _cppCodeCommonInfo.errorTranslateType == ErrorTranslateType.ORIGINAL_WITH_TRANSLATION 
                        ||_cppCodeCommonInfo.errorTranslateType == ErrorTranslateType.ONLY_ERROR;
                }
                return false;
            }
        }
        public bool IsEmptyPosInfo
        {
            get
            {
                if (_cppCodeCommonInfo != null)
                {
                    return _cppCodeCommonInfo.errorTranslateType == ErrorTranslateType.ORIGINAL_WITH_TRANSLATION_FOLD;
                }
                return false;
            }
        }
        public bool IsNeedPosExplain
        {
            get
            {
                if (_cppCodeCommonInfo != null)
                {
                    return _cppCodeCommonInfo.errorTranslateType == ErrorTranslateType.ORIGINAL_WITH_TRANSLATION_EXPLAIN;
                }
                return false;
            }
        }
        public bool IsNeedTranslate
        {
            get
            {
                if (_cppCodeCommonInfo != null)
                {
                    return _cppCodeCommonInfo.errorTranslateType == ErrorTranslateType.ORIGINAL_WITH_TRANSLATION
                        || _cppCodeCommonInfo.errorTranslateType == ErrorTranslateType.ORIGINAL_WITH_TRANSLATION_EXPLAIN
                        || _cppCodeCommonInfo.errorTranslateType == ErrorTranslateType.ONLY_ERROR
                        || _cppCodeCommonInfo.errorTranslateType == ErrorTranslateType.ORIGINAL_WITH_TRANSLATION_FOLD;
                }
                return false;
            }
        }
        public bool IsTranslateMode
        {
            get
            {
                if (_cppCodeCommonInfo != null)
                {
                    return _cppCodeCommonInfo.errorTranslateType == ErrorTranslateType.ORIGINAL_WITH_TRANSLATION
                        || _cppCodeCommonInfo.errorTranslateType == ErrorTranslateType.ORIGINAL_WITH_TRANSLATION_EXPLAIN
                        || _cppCodeCommonInfo.errorTranslateType == ErrorTranslateType.ORIGINAL_WITH_TRANSLATION_FOLD;
                }
                return false;
            }
        }
        public bool IsAutoExplain
        {
            get
            {
                if (_cppCodeCommonInfo != null)
                {
                    return _cppCodeCommonInfo.errorTranslateType == ErrorTranslateType.ONLY_ERROR;
                }
                return false;
            }
        }
        public bool IsExplainMode
        {
            get
            {
                if (_cppCodeCommonInfo != null)
                {
                    return _cppCodeCommonInfo.errorTranslateType == ErrorTranslateType.ONLY_ERROR
                        || _cppCodeCommonInfo.errorTranslateType == ErrorTranslateType.ORIGINAL_WITH_TRANSLATION_EXPLAIN;
                }
                return false;
            }
        }
        /// <summary>
        /// For OJ and compile errors, a translation or explanation starts once, when none is in
        /// progress, the mode needs it, and the text is not number-only. Compile errors also get
        /// their row and column inserted, plus the in-progress marker when translating. Without
        /// translation, the error position is set at once. Exceptions are logged, and the message
        /// as converted so far is returned.
        /// </summary>
        public string CovertErrorInfoForTranslate(CppCodeMessageType cppCodeMessageType, string errorMessage, CPPNewErrorInfo cppNewErrorInfo)
        {
            if (String.IsNullOrEmpty(errorMessage))
                return String.Empty;
            try
            {
                switch (cppCodeMessageType)
                {
                    case CppCodeMessageType.OJError:
                    case CppCodeMessageType.CompileError:
                        if (!cppNewErrorInfo.isTranslateIng && IsNeedTranslate)
                        {
                            if (!IsNotNeedTranslate(errorMessage))
                            {
                                ErrorTranslateOrExplain(cppNewErrorInfo, errorMessage);
                            }
                        }
                        break;
                }

                if (cppCodeMessageType == CppCodeMessageType.CompileError)
                {
                    // The in-progress marker is only inserted when translation will actually run,
                    // so number-only text is never marked.
                    string clipInfo = IsNeedTranslate ? TRANSLATE_ING_NOENTER : string.Empty;
                    if (IsNotNeedTranslate(errorMessage))
                        clipInfo = string.Empty;
                    cppNewErrorInfo.ojParserErrorResult = PythonSoftUtil.InsertRowColumnInNextLine(errorMessage, NUMBER_MATCH_REGEX, clipInfo);
                    errorMessage = cppNewErrorInfo.ojParserErrorResult.Info;
                }
                // 不需要翻译的情况需要在初始化的时候设置位置信息
                if (!IsNeedTranslate)
                {
                    SetErrorLineAndInfo(cppNewErrorInfo);
                }
            }
            catch (System.Exception ex)
            {
                IL2Log.LogError(ex.Message, TAG);
            }
            return errorMessage;
        }
        /// <summary>
        /// 工作区脚本错误信息
        /// </summary>
        public CodeCommonErrorInfo CodeCommonErrorInfo { get; set; }
        /// <summary>
        /// Is null whenever the stored error info is not a CPPNewErrorInfo.
        /// </summary>
        public CPPNewErrorInfo CPPNewErrorInfo => CodeCommonErrorInfo as CPPNewErrorInfo;
        /// <summary>
        /// The terminal is cleared and reprinted in every case except a non-run check that either
        /// shows sample error cases or has a grammar error or no error at all. When no common info
        /// exists, the answer is always true.
        /// </summary>
        public bool NeedClearAndPrintTerminal(bool isRun, PythonErrorType pythonErrorType)
        {
            if (_cppCodeCommonInfo != null)
            {
                if (!isRun)
                {
                    if (_cppCodeCommonInfo.showErrorCaseInfoSample)
                    {
                        return false;
                    }
                    if (pythonErrorType == PythonErrorType.CodeGrammerError || pythonErrorType == PythonErrorType.None)
                        return false;
                }
            }
            return true;
        }

        #endregion
        #region GrammarConfigLocal

        /// <summary>
        /// Builds the grammar data, passes it on with false as the second argument, and then marks
        /// the local cache as no longer in use; the result is always true.
        /// </summary>
        private async VeryFS.Utilities.Async.FSTask<bool> InitGrammarConfigByServer()
        {
            LitJson.JsonData jsonData = await GetGrammarJsonData();
            OnCppGrammarConfigReady(jsonData, false);
            _cppCodeCommonInfo.isLoadingWithLocalCache = false;
            return true;
        }

        /// <summary>
        /// With the frontend cache on, OJ data already present is returned as is. While the local
        /// cache is loading and no data has arrived, the method polls every 60 ms and returns the
        /// data once it appears. When the cache is on but not loading, allOJData is returned even
        /// if empty. A timeout, or the cache being off, falls through to a fresh grammar parse.
        /// </summary>
        private async VeryFS.Utilities.Async.FSTask<string> GetJSonByJs()
        {
            LitJson.JsonData jsonData;
            // 由于本地动态生成的js中变量值为"",不能区分 为空 和""，因此超时依然没有获取到数据时 不再走else逻辑。
            string cacheJsData = default;
            if (_cppCodeCommonInfo.useFrontendCacheResult)
            {
                // With the frontend cache on and no OJ data yet, this waits for allOJData to be
                // filled and returns it once it arrives.
                if (string.IsNullOrEmpty(allOJData) && _cppCodeCommonInfo.isLoadingWithLocalCache)
                {
                    System.Func<bool> verifyCondition = () => !string.IsNullOrEmpty(allOJData);
                    // At 60 ms per poll and more than 3000 polls allowed, this wait can last about
                    // three minutes before giving up.
                    var isSkip = await TimeOutCheck(verifyCondition, 2.5f, 60, string.Format("10 GetGrammarJsonData {0}", _cppCodeCommonInfo.isLoadingWithLocalCache));

                    if (isSkip)
                    {
                        return allOJData;
                    }
                }
                else
                {
                    return allOJData;
                }
            }
            // 获取js错误返回
            _cppCodeCommonInfo.isLoadingWithLocalCache = false;
            jsonData = await GetGrammarJsonData();
            return jsonData.ToJson();
        }
        #endregion



        /// <summary>
        /// Only in CC mode are line endings normalised to "\n" and a final newline ensured. For
        /// example, "a\r\nb" becomes "a\nb\n". Null or empty code is returned unchanged.
        /// </summary>
        public string JsCodePreprocessing(string code)
        {
            if (!_cppCodeCommonInfo.ptoSUseCCMode)
                return code;
            if (!string.IsNullOrEmpty(code))
            {
                code = code.Replace("\r\n", "\n").Replace("\r", "\n");
                if (!code.EndsWith("\n"))
                    code += "\n";
            }
            return code;
        }
        #region EX_Judging

        /// <summary>
        /// External judging never runs in CC debug mode, even when the common info allows it.
        /// </summary>
        private bool UseExJudging { get => !isCCDebugMode && _cppCodeCommonInfo.IsJsCCScratchUseOJJudgingValid; }
        /// <summary>
        /// The judging object is created once with this view's print, stop, pass and failure
        /// callbacks, and only that first call returns its init result. Later calls return true
        /// without initialising again.
        /// </summary>
        public bool InitJsCCExJudging()
        {
            if (cppExJudging == null)
            {
                cppExJudging = new CppJsCCExJudging(isLocalMode, this._appProxy, PrintToTerminal, StopRunJudging, CppNewExJudgingPassAciton, PrintError2TerminalAfterJudgingFaild);

                return cppExJudging.InitJsCCExJudging();
            }
            else
                return true;
        }

        private void StopRunJudging()
        {
            StopRun(false);
        }

        /// <summary>
        /// 运行时使用,加载标准代码
        /// </summary>
        protected async VeryFS.Utilities.Async.FSTask StartJsCcExJudging(string code)
        {
            // When external judging is off, nothing is started and no timeout is armed.
            if (!UseExJudging)
                return;

            CppCloudCompilationDef.ExJudgingBlockType createType = CppCloudCompilationDef.ExJudgingBlockType.None;
            // The block type depends on whether a "Code" view controller is registered; the
            // view-specific type is used when it is not.
            if (VeryFacade.Instance.ViewController<CppNewCodeViewController>("Code") != null)
            {
                createType = cppExJudging.MvcExJudgingBlockType;
            }
            else
            {
                createType = cppExJudging.ExViweExJudgingBlockType;
            }
            var result = new LitJson.JsonData();
            var jsonData = await GetForceParseJSONData();
            result.SetJsonType(LitJson.JsonType.Object);
            result["forceParseContent"] = jsonData;
            result["code"] = code;
            cppExJudging.StartJsCcInited(result, _ideBrowser.loader, OnCppNewJsCCScratchEnd, createType);


            // 超时检测
            System.Func<bool> verifyCondition = () => (cppExJudging.isCppCodeJSEngineBlockJudingFinished);
            // Polls every 20 ms for the engine's finished flag. TimeOutCheck gives up after more
            // than 3000 polls, about 60 seconds, and then reports, prints a connection message and
            // stops the run.
            if (!await TimeOutCheck(verifyCondition, 1.0f))
            {
                // 超时异常报警
                cppExJudging.ExceptionReport($"isTestRecordLocal超时，十秒之后强制取消判题流程");
                IL2Log.Log($"isTestRecordLocal[{cppExJudging.isCppCodeJSEngineBlockJudingFinished}]", TAG);
                PrintToTerminal($"OJ服务器连接中断，将不能继续判断本次编程题的结果，请稍后重试", true, false);
                //解决 断网导致超时异常导致的 修改答案不生效
                isClearTerminal = false;
                StopRun(false);
            }
        }
        /// <summary>
        /// The raw log is parsed first, and the result is then reported as a CC error to both the
        /// terminal and the error box.
        /// </summary>
        private void PrintError2TerminalAfterJudgingFaild(string log, bool isCheckAfter = false, bool isError = false, string defaultCheckAfterMsg = "")
        {
            CombineErrorToTerminalAndErrorBox(CppCodeMessageType.CCError, ParseErrorLog(log, false), isCheckAfter, isError, defaultCheckAfterMsg, true);
        }
        /// <summary>
        /// Ends the run before the pass display is awaited.
        /// </summary>
        private async void CppNewExJudgingPassAciton()
        {
            // 解析通过判断
            ExcutePythonFinish();
            await ShowPass();
        }
        /// <summary>
        /// Each status text sends one run-result notification and sets the success and stage-error
        /// flags. A message that is not blank counts as a stage error. An unknown status sends
        /// nothing and leaves those flags alone, but the finished flag below is set in every case.
        /// </summary>
        private void OnCppNewJsCCScratchEnd(string statusStr, string msgStr)
        {
            if (statusStr == "过关")
            {
                VeryFacade.Instance.SendNotification("EVT_CPP_SCRATCH_RUN_RESULT", ScratchRunResult.Success, null);
                cppExJudging.isScratchExJudgingSuccess = true;
            }
            else if (statusStr == "运行结束")
            {
                VeryFacade.Instance.SendNotification("EVT_CPP_SCRATCH_RUN_RESULT", ScratchRunResult.End, null);
                if (!String.IsNullOrEmpty(msgStr))
                {
                    PrintToTerminal(msgStr, true);
                }
                cppExJudging.isScratchExJudgingSuccess = false;
                cppExJudging.isExJudgingStageErr = !String.IsNullOrWhiteSpace(msgStr);
            }
            else if (statusStr == "没过关" || statusStr == "失败")
            {
                VeryFacade.Instance.SendNotification("EVT_CPP_SCRATCH_RUN_RESULT", ScratchRunResult.Faild, null);
                CombineErrorToTerminalAndErrorBox(CppCodeMessageType.ScratchError, msgStr, true, false, null, true);
                cppExJudging.isScratchExJudgingSuccess = false;
                cppExJudging.isExJudgingStageErr = !String.IsNullOrWhiteSpace(msgStr);
            }
            cppExJudging.isJsCppExJudgingScratchFinish = true;
        }



        /// <summary>
        /// 在 解析报错 或 解析警告  的情况下
        /// 		时  记录并返回请求  工作区脚本错误信息 
        /// 时  向terminal打印错误/输出编码和类型
        /// </summary>
        /// <param name="ojData"></param>
        /// <param name="isOnlyPrint"></param>
        /// <param name="isRun"></param>
        /// <param name="lineCount"></param>
        /// <returns></returns>
        private async VeryFS.Utilities.Async.FSTask ParseOJLocalResult(LitJson.JsonData ojData, bool isOnlyPrint, bool isRun, int lineCount = 0, bool isJsToOJMode = false, string jsEngineInfo = "")
        {
            // The OJ result is split into an exit code, a message type, an error message and
            // output messages. Compile errors and JS errors each get their own terminal and status
            // handling, and any other type only dispatches its outputs. After that, every path
            // records the OJ error, and only non-zero codes outside BS2 and JS errors also fetch a
            // rewrite explanation.
            string jsonString = ojData.ToJson();
            IL2Log.Log($"ParseOJLocalResult [{ojData}] [{isOnlyPrint}] [{isRun}] [{lineCount}] ojData->[{jsonString}]", TAG);
            var (code, type, string_errorMessage, outputMessages) = _cppCodeCommonInfo.ParseOJResults(ojData);
            CppCodeMessageType cppCodeMessageType = type;
            if (cppCodeMessageType == CppCodeMessageType.CompileError)
            {
                var errorInfo = new CPPNewErrorInfo(VeryFS.Framework.Runtime.BehaviorUtil.GetExtendJudgeResult(ojData));
                string strCommonMsg = CovertErrorInfoForTranslate(cppCodeMessageType, string_errorMessage, errorInfo);
                // 点击运行时，会提前打印，之后报错的话会SpaceOutput返回false
                if (isRun)
                {
                    // The message is printed here only during a run; in a plain check it still
                    // goes through the error paths below.
                    ClearAndPrintToTerminal(strCommonMsg); CustomLogCC("OJ", strCommonMsg);
                }
                // The status is set on the view's stored error info, not on the local errorInfo
                // built above.
                CPPNewErrorInfo newErrorInfo = (CPPNewErrorInfo)this.CPPNewErrorInfo;
                newErrorInfo.CPPParseStatus = CPPParseStatus.HMSyntacticError;

                // A registered "Code" controller is taken out of the running state so a new run
                // can start after the compile error.
                var codeComonController = (CppNewCodeViewController)ViewController("Code");
                if (codeComonController != null)
                {
                    codeComonController._isRunning = false;
                    codeComonController.runState = RunState.none;
                    codeComonController.isJsEngineRuning = false;
                }
                // The judging object is told whether the parser result carries an error tag.
                // Without one, the buffered output is flushed instead of printed as an error.
                cppExJudging.ParseSpaceOutputEventError(true, !String.IsNullOrEmpty(newErrorInfo.ojParserErrorResult.Error));
                // 标记类型减少ForcePrintInTerminal的使用情况  OJError SpaceOutput
                if (!String.IsNullOrEmpty(newErrorInfo.ojParserErrorResult.Error))
                {
                    if (newErrorInfo.ojParserErrorResult.Error == "SpaceOutput")
                    {
                        PrintToTerminal(strCommonMsg, true, true, PregResultTypes.Error);
                    }
                    else
                    { PrintToTerminal(strCommonMsg, true, true, PregResultTypes.Error); }
                    CombineErrorToTerminalAndErrorBox(CppCodeMessageType.OJError, strCommonMsg, false);
                    CustomLogCC("OJ0", $"OJ出错 {strCommonMsg}");
                }
                else
                {
                    Debug.Log($"37 五%SetPass38连锁 三 JsCondeOJENGINE 获取结果，解析报错 ==ForcePrintPrintBuffer"); cppExJudging.ForcePrintPrintBuffer("ParseOJLocalResult解析报错");
                }

            }

            else if (cppCodeMessageType == CppCodeMessageType.JsError)
            {
                // Outside JS-to-OJ mode every JS error counts as a code error. In that mode it
                // counts only when the engine info contains "exception", and otherwise no extra
                // text is added.
                bool isPythonCodeJsError = true;
                if (isJsToOJMode)
                {
                    isPythonCodeJsError = jsEngineInfo.Contains("exception");
                }
                var errorInfo = new CPPNewErrorInfo(VeryFS.Framework.Runtime.BehaviorUtil.GetExtendJudgeResult(ojData));
                var tempInfo = "";
                // Mode None adds a coloured message with the code, Empty adds nothing, and Normal
                // adds the code only when lineCount is not 0.
                switch (_cppCodeCommonInfo.PbdDisplayShowMode)
                {
                    case PbdDisplayShowMode.None:
                        if (isPythonCodeJsError == true)
                        {
                            tempInfo = $"{errorInfo.ErrorColor}代码语法分析失败，请检查是否包含非法字符</color> java_lang_NullPointerException:{code}";
                        }
                        break;
                    case PbdDisplayShowMode.Empty:
                        break;
                    case PbdDisplayShowMode.Normal:
                        if (isPythonCodeJsError == true)
                        {
                            tempInfo = $"代码语法分析失败，请检查是否包含非法字符 + js_lang_NullPointerException:" + ((lineCount == 0) ? "" : $" < error>[error] {code}</error>");
                        }
                        break;
                }
                string strCommonMsg = CovertErrorInfoForTranslate(cppCodeMessageType, $"{string_errorMessage}{tempInfo}", errorInfo);
                if (isRun)
                {
                    // During a run the explanation is fetched and appended before printing;
                    // outside a run nothing is printed here.
                    var trs = await GetUserExplainPrompt(strCommonMsg, isRun);
                    ClearAndPrintToTerminal(strCommonMsg + trs);
                    CustomLogCC("OJ", strCommonMsg);
                }

                CPPNewErrorInfo newErrorInfo = (CPPNewErrorInfo)this.CPPNewErrorInfo;
                newErrorInfo.CPPParseStatus = CPPParseStatus.PreCompileError;

            }
            else
            {
                if (code != 0)
                { Debug.LogError($"37 正确情况下的错误输出IAA-5043的问题发现目前不存在此情况，需要跟单问题筛查"); }
                // Output messages are only dispatched when they form a non-empty array.
                if (outputMessages.IsArray)
                {
                    if (outputMessages.Count > 0)
                        _cppCodeCommonInfo.cppCodeTestRunOutputDeal.DoSingleTimeOutputEvent(outputMessages, isRun);
                }
            }
            // 处理对应的错误类型，或加快计算速度，仅仅在 解析警告 或 解析报错 的情况下才返回信息
            if (cppCodeMessageType != CppCodeMessageType.BS2 && cppCodeMessageType != CppCodeMessageType.JsError && code != 0)
            {
                CPPNewErrorInfo newErrorInfo = (CPPNewErrorInfo)this.CPPNewErrorInfo;
                await RecordOJError(ojData, 0);
                // 获取OJ系统返回的错误信息，处理后得到errorMessage备用
                await newErrorInfo.GetOJCodeRewriteExplainPrompt(this, cppCodeMessageType, string_errorMessage);
                return;
            }
            await RecordOJError(ojData, 0);
        }


        #endregion


        /// <summary>
        /// 所有异步等待的过程 时间尽可能保持一致 检验一次 的时间为 internalTime = 20 = 0.02s
        /// </summary>
        private async VeryFS.Utilities.Async.FSTask<bool> TimeOutCheck(Func<bool> condition, float time = 1.0f, int internalTime = 20, string funcNane = "")
        {
            // The condition is checked before each wait, so a condition that already holds returns
            // true with no delay, and a null condition also returns true. The method gives up and
            // returns false after more than 3000 failed polls, whatever time is passed in. At the
            // default 20 ms that is about 60 seconds.
            int count = 0;
            int maxCount = (int)(time / (internalTime / 1000f));
            while (true)
            {
                if (condition == null)
                {
                    return true;
                }

                if (count > 3000)
                {
                    IL2Log.LogWaringTitle($"判题等待过程，请排查超时原因 超时funcNane={funcNane} 超时接口type={_cppCodeCommonInfo.GetOJTypeReport(_cppCodeCommonInfo.OJAPIType)} ojPath={_cppCodeCommonInfo.CurrentHttpURL} isTickCheckFinish={isTickCheckFinish} isJsCppExJudgingScratchFinish={(cppExJudging?.isJsCppExJudgingScratchFinish.ToString())}", TAG);
                    return false;
                }

                if (condition())
                {
                    return true;
                }
                count++;
                await VeryFS.Utilities.Async.FSTask.Delay(internalTime);
            }
        }
        /// <summary>
        /// The external-key flag is set on every call, even when no translation is fetched. Text
        /// comes back only when external judging is on and the mode needs translation. A null first
        /// reply is retried once, and the text is then parsed and matched against the stage blocks
        /// for the run.
        /// </summary>
        public async VeryFS.Utilities.Async.FSTask<string> GetUserExplainPrompt(string errorInfo, bool isRun)
        {
            cppExJudging.isUseExExternalKey = true;
            string trs = "";
            if (UseExJudging)
            {
                if (this.IsNeedTranslate)
                {
                    var context = errorInfo;
                    var request = GetVerifyValue(this._ideBrowser, context, null);
                    IL2Log.Log("userexplain b");
                    var result = await request;
                    IL2Log.Log("userexplain a");
                    if (result == null)
                    {
                        trs = await GetVerifyValue(this._ideBrowser, context, null);
                        IL2Log.Log("userexplain1");
                    }
                    else
                    {
                        trs = result;
                        IL2Log.Log("userexplain2");
                    }
                    trs = ParseTranslateResult(trs);
                    IL2Log.Log("userexplain3");
                    trs = _cppCodeCommonInfo.BlockParseTranslateResultWithSB3(trs, isRun);
                    IL2Log.Log("userexplain4");
                }
            }
            return trs;
        }
        #endregion
    }
}
