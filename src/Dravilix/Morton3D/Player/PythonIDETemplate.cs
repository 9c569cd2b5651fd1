/*
 * Four IDE question templates each set commonInfo.ideType for their mode and then copy
 * mode-specific settings from the config's "questionItem" node into commonInfo. Each constructor
 * passes the config to the base, runs the base InitConfig, and then runs its own override, so the
 * override's writes land last. The OJ template does most of the work. It keeps the raw problem
 * texts in the *Source fields and builds display strings wrapped in [size] and <b> tags with
 * "</p>" removed, one per sample. The AI-dog template reads four feature flags, and the Skulpt
 * template passes AI data to ParseAIJsonData.
 */
using System;
using System.Collections.Generic;
using VeryFS.Utilities;
using Dravilix.Morton3D.Player.Config;
using global::Scripts.Application;
using VeryFS.Utilities.Async;

namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// Python OJ模式IDE
    /// </summary>
    public class PythonOJQuestionTemplate : PythonQuestionTemplate
    {
        public PythonOJQuestionTemplate(IConfig config) : base(config)
        {
            // Because base.InitConfig runs before the override, any field the override assigns,
            // such as ideType, replaces whatever the base version set for it.
            base.InitConfig(config);
            InitConfig(config);
        }

        /// <summary>
        /// The base draft bytes are returned unchanged.
        /// </summary>
        public override async VeryFS.Utilities.Async.FSTask<byte[]> GetDraftEx()
        {
            return await base.GetDraftEx();
        }

        protected override void InitConfig(IConfig config)
        {
            // This is set before the questionItem checks, so the type is OJ even when the config
            // carries no problem data.
            commonInfo.ideType = Scripts.Hotfix.PythonSoftIdeType.OJ;
            if (config.Has("questionItem"))
            {
                IConfig configQuestionItem = config.Read("questionItem");
                if (null == configQuestionItem) return;

                IConfig configOJ = configQuestionItem.Read("ojProblem");
                // Both early returns leave the rest of commonInfo untouched. Without an
                // "ojProblem" node, no URL, title, text, sample or grammarJudgementUrl is written.
                if (null == configOJ) return;

                commonInfo.projectUrl = configQuestionItem.ReadString("projectUrl");
                // A protocol-relative URL beginning with "//" gets the "https:" scheme in front of
                // it. Any other value is kept as read.
                if (commonInfo.projectUrl.StartsWith("//"))
                {
                    commonInfo.projectUrl = "https:" + commonInfo.projectUrl;
                }
                commonInfo.ojProblemId = configQuestionItem.ReadInt("ojProblemId");

                commonInfo.title = configOJ.ReadString("title");

                string description = configOJ.ReadString("description");
                // The raw HTML goes to descriptionSource. The display copy only drops closing
                // "</p>" tags, so opening tags and other markup stay.
                commonInfo.descriptionSource = description;
                commonInfo.description = description.Replace("</p>", "");

                string inputText = configOJ.ReadString("input");
                commonInfo.inputTextSource = inputText;

                string outputText = configOJ.ReadString("output");
                commonInfo.outputTextSource = outputText;

                var userTime = configOJ.ReadString("userTime");
                var memory = configOJ.ReadString("memory");
                // Time and memory are joined with their units. For example, userTime "1000" and
                // memory "256" give "1000MS/256MB".
                commonInfo.userTmeAndMemorySource = userTime + "MS" + "/" + memory + "MB";
                commonInfo.inputText = "[size=28]<b>输入：</b>[/size]\n[size=24]" + inputText.Replace("</p>", "") + "[/size]";
                commonInfo.outputText = "[size=28]<b>输出：</b>[/size]\n[size=24]" + outputText.Replace("</p>", "") + "[/size]";
                commonInfo.userTmeAndMemory = "[size=28]<b>用时/内存：</b>[/size]\n[size=24]" + userTime + "MS" + "/" + memory + "MB" + "[/size]";
                IConfig[] iconfigs = configOJ.ReadArray("samples");
                commonInfo.tips = configOJ.ReadString("tips");

                // The sample lists and the samplesSources array are replaced only when at least
                // one sample exists. With none, the loop does not run and these fields keep
                // whatever they held before.
                if (iconfigs.Length != 0)
                {
                    commonInfo.inputSampleText = new List<string>();
                    CodeCommonInfo.inputSampleTextSource = new List<string>();
                    commonInfo.outputSampleText = new List<string>();
                    CodeCommonInfo.outputSampleTextSource = new List<string>();
                    CodeCommonInfo.samplesSources = new Scripts.Hotfix.OJSample[iconfigs.Length];
                }

                for (int i = 0; i < iconfigs.Length; i++)
                {
                    string inputSample = iconfigs[i].ReadString("input");
                    string outputSample = iconfigs[i].ReadString("output");
                    // samplesSources was sized to the sample count, so index i matches the i-th
                    // config entry and the i-th item of each text list.
                    CodeCommonInfo.samplesSources[i] = new Scripts.Hotfix.OJSample
                    {
                        input = inputSample,
                        output = outputSample,
                        inurl = iconfigs[i].ReadString("inurl"),
                        outurl = iconfigs[i].ReadString("outurl"),
                        type = iconfigs[i].ReadInt("type"),
                        sampleType = iconfigs[i].ReadInt("sampleType")
                    };
                    // Both the input and output Source lists are appended to here.
                    CodeCommonInfo.inputSampleTextSource.Add(inputSample);
                    CodeCommonInfo.outputSampleTextSource.Add(outputSample);
                    // Headings number samples from 1, so the first is labelled 输入样例1. Each output
                    // sample also ends with an extra newline that input samples lack.
                    commonInfo.inputSampleText.Add("[size=28]<b>输入样例" + (i + 1).ToString() + "：</b>[/size]\n[size=24]" + inputSample + "[/size]");
                    commonInfo.outputSampleText.Add("[size=28]<b>输出样例" + (i + 1).ToString() + "：</b>[/size]\n[size=24]" + outputSample + "[/size]\n");
                }
                commonInfo.grammarJudgementUrl= configQuestionItem.ReadString("grammarJudgementUrl");
            }
        }
    }

    /// <summary>
    /// Python 通用模式IDE
    /// </summary>
    public class PythonNormalQuestionTemplate : PythonQuestionTemplate
    {
        public PythonNormalQuestionTemplate(IConfig config) : base(config)
        {
            base.InitConfig(config);
            InitConfig(config);
        }

        public override async VeryFS.Utilities.Async.FSTask<byte[]> GetDraftEx()
        {
            return await base.GetDraftEx();
        }

        protected override void InitConfig(IConfig config)
        {
            // Only the type is set here. The questionItem node is read and null-checked, but
            // nothing is taken from it.
            commonInfo.ideType = Scripts.Hotfix.PythonSoftIdeType.Normal;
            if (config.Has("questionItem"))
            {
                IConfig configQuestionItem = config.Read("questionItem");
                if (null == configQuestionItem) return;

            }
        }
    }

    /// <summary>
    /// Python 人工智能狗模式IDE
    /// </summary>
    public class PythonAIDogQuestionTemplate : PythonQuestionTemplate
    {
        public PythonAIDogQuestionTemplate(IConfig config) : base(config)
        {
            base.InitConfig(config);
            InitConfig(config);
        }

        public override async VeryFS.Utilities.Async.FSTask<byte[]> GetDraftEx()
        {
            return await base.GetDraftEx();
        }

        protected override void InitConfig(IConfig config)
        {
            if(commonInfo!=null)
            commonInfo.ideType = Scripts.Hotfix.PythonSoftIdeType.AIDog;
            if (config!=null && config.Has("questionItem"))
            {
                IConfig configQuestionItem = config.Read("questionItem");
                if (null == configQuestionItem) return;
                // Each flag defaults to false when its key is missing. Two keys map to differently
                // named fields: needFaceRecognition sets needFaceInput, and needMobilePhoneVisit
                // sets needPhoneVisit.
                commonInfo.needMicrophone = configQuestionItem.ReadBool("needMicrophone", false);
                commonInfo.needFaceInput = configQuestionItem.ReadBool("needFaceRecognition", false);
                commonInfo.needPhoneVisit = configQuestionItem.ReadBool("needMobilePhoneVisit", false);
                commonInfo.needExpressionRecognition = configQuestionItem.ReadBool("needExpressionRecognition", false);
            }
        }
    }

    /// <summary>
    /// Python 矛盾应用IDE
    /// </summary>
    public class PythonSkulptQuestionTemplate : PythonQuestionTemplate
    {
        public PythonSkulptQuestionTemplate(IConfig config) : base(config)
        {
            base.InitConfig(config);
            InitConfig(config);
        }

        public override async VeryFS.Utilities.Async.FSTask<byte[]> GetDraftEx()
        {
            return await base.GetDraftEx();
        }

        protected override void InitConfig(IConfig config)
        {
            if (commonInfo != null)
                commonInfo.ideType = Scripts.Hotfix.PythonSoftIdeType.Skulpt;
            if (config != null && config.Has("questionItem"))
            {
                IConfig questionItem = config.Read("questionItem");
                if (questionItem != null)
                {
                    //存在该属性 代表是AI或非AI类型旧数据  兼容老数据
                    if (questionItem.Has("enableAIGC"))
                    {
                        // The whole questionItem node is passed on. When enableAIGC is absent,
                        // this method sets nothing beyond the Skulpt type.
                        commonInfo.ParseAIJsonData(questionItem);
                    }
                }
            }
        }
    }
}
