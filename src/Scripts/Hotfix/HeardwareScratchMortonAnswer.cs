/*
 * Answer for a hardware Scratch question: it keeps a title next to the base answer fields and
 * writes them out as homework JSON.
 */
using System.Collections.Generic;
using ScratchIDE.Proxy;
using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 硬件 Scratch 题目的答案
    /// </summary>
    public class HeardwareScratchMortonAnswer : ScratchMortonAnswer
    {
        public readonly string Title;

        public HeardwareScratchMortonAnswer(string projectUrl, string captureUrl, int isRight, int ideRunCount, 
            List<BlockOperationRecord> blockOperationRecords,
            string customType, string title, bool isHomework) 
            : base(projectUrl, captureUrl, isRight, ideRunCount, blockOperationRecords, customType, isHomework)
        {
            this.Title = title;
        }

        public override string ToHomework()
        {
            JsonData homeworkInfoData = new JsonData() 
            { 
                ["type"] = this.AnswerType,
                ["data"] = BuildAnswerData(),
                ["captureUrl"] = CaptureUrl,
                ["title"] = this.Title,
            };
            // The data object is replaced by its own JSON text, so the output holds data as an
            // escaped string rather than a nested object.
            homeworkInfoData["data"] = homeworkInfoData["data"].ToJson();
            return homeworkInfoData.ToJson();
        }
    }
}
