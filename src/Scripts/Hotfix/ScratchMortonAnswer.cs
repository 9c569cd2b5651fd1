/*
 * Records a Scratch project answer. The answer data is a one-element array holding the project
 * URL, and the same URL is returned as the homework value. ToEventCommonJson adds block statistics
 * to the base event JSON: totals over all operation records, plus up to 30 entries ranked by drag
 * count and up to 30 more ranked by assign count with no opcode repeated. An answer counts as
 * complete only when the URL is non-blank and does not contain "uploading".
 */
using LitJson;
using System;
using System.Collections.Generic;
using ScratchIDE.Proxy;
using UnityEngine;
using Dravilix.Morton3D.Player;

namespace Scripts.Hotfix
{
    public class ScratchMortonAnswer : BaseQuestionAnswer
    {
        protected readonly string URL;

        /// <summary>
        /// The list passed to the constructor is kept as is and sorted in place by
        /// ToEventCommonJson.
        /// </summary>
        protected List<BlockOperationRecord> BlockOperationRecords;

        protected override string AnswerType
        {
            get
            {
                return "project";
            }
        }

        public ScratchMortonAnswer(string projectUrl, string captureUrl, int isRight, int ideRunCount, List<BlockOperationRecord> blockOperationRecords, string customType, bool isHomework)
        {
            URL = projectUrl;
            _captureUrl = captureUrl;
            _isRight = isRight;
            BlockOperationRecords = blockOperationRecords;
            _runTimes = ideRunCount;
            // The question type is "CUSTOM:" followed by customType.
            _questionType = "CUSTOM:" + customType;
            IsCompleted = !string.IsNullOrWhiteSpace(projectUrl) && !projectUrl.Contains("uploading");
            IsHomework = isHomework;
        }

        protected override JsonData BuildAnswerData()
        {
            JsonData jsonData = new JsonData();
            jsonData.SetJsonType(JsonType.Array);
            jsonData.Add(URL);
            return jsonData;
        }

        public override JsonData ToEventCommonJson(int feedbackClickCount, int analyzeClickCount)
        {
            JsonData jsonData = base.ToEventCommonJson(feedbackClickCount, analyzeClickCount);
            int blockCount = 0;
            int dragTimes = 0;
            int assignTimes = 0;
            JsonData codeStatistics = new JsonData();
            codeStatistics.SetJsonType(JsonType.Array);
            HashSet<string> listedOpcodes = new HashSet<string>();
            // Sorted by DragTimes, highest first. The loop sums Count, DragTimes and AssignTimes
            // over every record, while only the first 30 positions with DragTimes above 0 are
            // listed.
            BlockOperationRecords.Sort((BlockOperationRecord x, BlockOperationRecord y) => y.DragTimes - x.DragTimes);
            for (int i = 0; i < BlockOperationRecords.Count; i++)
            {
                blockCount += BlockOperationRecords[i].Count;
                dragTimes += BlockOperationRecords[i].DragTimes;
                assignTimes += BlockOperationRecords[i].AssignTimes;
                // Worked example: A with drag 3, assign 0, count 2, and B with drag 0, assign 4,
                // count 1, give totals of 3 blocks, 3 drags and 4 assigns. A is listed in this
                // pass and B in the next.
                if (i < 30 && BlockOperationRecords[i].DragTimes > 0)
                {
                    JsonData record = new JsonData();
                    record["code"] = BlockOperationRecords[i].Opcode;
                    record["blockCnt"] = BlockOperationRecords[i].Count;
                    record["dragTimes"] = BlockOperationRecords[i].DragTimes;
                    record["assignTimes"] = BlockOperationRecords[i].AssignTimes;
                    codeStatistics.Add(record);
                    listedOpcodes.Add(BlockOperationRecords[i].Opcode);
                }
            }
            // The second pass ranks by AssignTimes and adds only opcodes not listed yet, so
            // codeStatistics holds at most 60 entries with no duplicate opcode.
            BlockOperationRecords.Sort((BlockOperationRecord x, BlockOperationRecord y) => y.AssignTimes - x.AssignTimes);
            for (int i = 0; i < BlockOperationRecords.Count; i++)
            {
                if (i < 30 && BlockOperationRecords[i].AssignTimes > 0 && !listedOpcodes.Contains(BlockOperationRecords[i].Opcode))
                {
                    JsonData record = new JsonData();
                    record["code"] = BlockOperationRecords[i].Opcode;
                    record["blockCnt"] = BlockOperationRecords[i].Count;
                    record["dragTimes"] = BlockOperationRecords[i].DragTimes;
                    record["assignTimes"] = BlockOperationRecords[i].AssignTimes;
                    codeStatistics.Add(record);
                    listedOpcodes.Add(BlockOperationRecords[i].Opcode);
                }
            }

            jsonData["blockCnt"] = blockCount;
            jsonData["dragTimes"] = dragTimes;
            jsonData["assignTimes"] = assignTimes;
            jsonData["codeStatistics"] = codeStatistics;
            jsonData["ideRunCount"] = _runTimes;
            // Error details are attached whenever _isRight is not exactly 1; otherwise both fields
            // are empty strings.
            if (_isRight != 1)
            {
                jsonData["errorType"] = "notErrorReg";
                jsonData["errorInfo"] = Scripts.Application.ScratchIDEProxy.GetErrorList();
            }
            else
            {
                jsonData["errorType"] = "";
                jsonData["errorInfo"] = "";
            }
            string paidCharacterIds = Scripts.Application.ScratchIDEProxy.GetPaidCharacterIds();
            // usePaidMaterial is 1 when the paid id string is non-empty, and the raw string is
            // sent alongside it.
            jsonData["usePaidMaterial"] = (!string.IsNullOrEmpty(paidCharacterIds) ? 1 : 0);
            jsonData["paidMaterialIdList"] = paidCharacterIds;
            return jsonData;
        }

        public override string ToHomework()
        {
            return URL;
        }
    }
}
