/*
 * Fills the shared CodeCommonInfo with an online-judge problem taken from the "questionItem"
 * config. The base InitConfig runs first, then one of two layouts is read. One is the newer
 * "htojContentEnhanced" string. The other is the older "ojProblem" object, whose description,
 * input, output, limits and samples are kept twice: raw in the *Source fields, and wrapped in
 * size/bold markup in the display fields. The constructor calls InitConfig, and CreateTemplate
 * calls it again on the object it builds, so on that path every assignment here happens twice.
 */
using System.Collections.Generic;
using Scripts.Hotfix;
using Dravilix.Morton3D.Player.Config;

namespace Dravilix.Morton3D.Player.CPP
{
    public class CPPQuestionOJTemplate : CPPQuestionTemplate
    {
        /// <summary>
        /// The base constructor has already created CodeCommonInfo by the time this body runs, so
        /// InitConfig has an object to fill.
        /// </summary>
        public CPPQuestionOJTemplate(IConfig config, PythonSoftIdeType ideType) : base(config, ideType)
        {

            InitConfig(config);
        }

        protected override void InitConfig(IConfig config)
        {
            base.InitConfig(config);
          
         
            // The "htojContentEnhanced" layout is checked first. The "ojProblem" layout is read
            // only when that key is absent.
            if (config != null && config.Has("questionItem"))
            {
                var item = config.Read("questionItem");
                if (item!=null && item.Has("htojContentEnhanced"))
                {
                    var htojContentEnhancedStr = item.Read("htojContentEnhanced").ToString();
                    // A non-empty string switches to the new judge. An empty one turns the flag
                    // off only when an earlier run left a config, and that old config is kept.
                    // When both are empty, IsNewOJJudge keeps its previous value.
                    if (!string.IsNullOrEmpty(htojContentEnhancedStr))
                    {
                        CodeCommonInfo.selfProblemConfig = htojContentEnhancedStr;
                        CodeCommonInfo.IsNewOJJudge = true;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(CodeCommonInfo.selfProblemConfig))
                        {
                            CodeCommonInfo.IsNewOJJudge = false;
                        }
                    }

                    CodeCommonInfo.projectUrl = item.ReadString("projectUrl");
                    CodeCommonInfo.ojProblemId = item.ReadInt("htojId");

                    if (item.Has("htojContent"))
                    {
                        // This reads the same node as item, going back through config.
                        var title = config.Read("questionItem").Read("htojContent");
                        if (title != null)
                        {
                            CodeCommonInfo.title = title.ReadString("title");
                        }
                    }     
                }
                else if (item!=null && item.Read("ojProblem") != null)
                {
                    var p = item.Read("ojProblem");
                    CodeCommonInfo.projectUrl = item.ReadString("projectUrl");
                    CodeCommonInfo.ojProblemId = item.ReadInt("ojProblemId");
                    CodeCommonInfo.title = p.ReadString("title");
                    string des = p.ReadString("description");
                    CodeCommonInfo.descriptionSource = des;
                    // Only closing "</p>" tags are removed; opening tags stay in the text.
                    CodeCommonInfo.description = des.Replace("</p>", "");
                    string input = p.ReadString("input");
                    CodeCommonInfo.inputTextSource = input;
                    CodeCommonInfo.inputText = "[size=28]<b>输入：</b>[/size]\n[size=24]" + input.Replace("</p>", "") + "[/size]";
                    string output = p.ReadString("output");
                    CodeCommonInfo.outputTextSource = output;
                    CodeCommonInfo.outputText = "[size=28]<b>输出：</b>[/size]\n[size=24]" + output.Replace("</p>", "") + "[/size]";
                    string userTime = p.ReadString("userTime");
                    string memory = p.ReadString("memory");
                    // Example: userTime "1000" and memory "256" give "1000MS/256MB". The values
                    // are joined as read, with no unit conversion.
                    CodeCommonInfo.userTmeAndMemorySource = userTime + "MS/" + memory + "MB";
                    CodeCommonInfo.userTmeAndMemory = "[size=28]<b>用时/内存：</b>[/size]\n[size=24]" + userTime + "MS/" + memory + "MB[/size]";

                    var samples = p.ReadArray("samples");
                    CodeCommonInfo.tips = p.ReadString("tips");

                    // The lists and the array are replaced only when there is at least one sample.
                    // With zero samples the loop does not run, and the fields keep whatever an
                    // earlier call left.
                    if (samples.Length > 0)
                    {
                        CodeCommonInfo.inputSampleText = new List<string>();
                        CodeCommonInfo.inputSampleTextSource = new List<string>();
                        CodeCommonInfo.outputSampleText = new List<string>();
                        CodeCommonInfo.outputSampleTextSource = new List<string>();
                        CodeCommonInfo.samplesSources = new OJSample[samples.Length];
                    }
                    // Sample headings are numbered from 1, so samples[0] is shown as sample 1.
                    // Each output heading ends with an extra newline that the input heading lacks.
                    for (int i = 0; i < samples.Length; i++)
                    {
                        var inputItem = samples[i].ReadString("input");
                        CodeCommonInfo.inputSampleTextSource.Add(inputItem);
                        var outputItem = samples[i].ReadString("output");
                        CodeCommonInfo.samplesSources[i] = new OJSample();
                        CodeCommonInfo.samplesSources[i].input = inputItem;
                        CodeCommonInfo.samplesSources[i].output = outputItem;
                        CodeCommonInfo.samplesSources[i].inurl = samples[i].ReadString("inurl");
                        CodeCommonInfo.samplesSources[i].outurl = samples[i].ReadString("outurl");
                        CodeCommonInfo.samplesSources[i].type = samples[i].ReadInt("type");
                        CodeCommonInfo.samplesSources[i].sampleType = samples[i].ReadInt("sampleType");
                        CodeCommonInfo.outputSampleTextSource.Add(outputItem);

                        // Only the displayed copies go through ReplaceSpaces. The *Source lists
                        // and samplesSources keep the raw text.
                        var inputSource = IL2CppUtility.ReplaceSpaces(inputItem);
                        var outputSource = IL2CppUtility.ReplaceSpaces(outputItem);
                        CodeCommonInfo.inputSampleText.Add("[size=28]<b>输入样例" + (i + 1) + "：</b>[/size]\n[size=24]" + inputSource + "[/size]");
                        CodeCommonInfo.outputSampleText.Add("[size=28]<b>输出样例" + (i + 1) + "：</b>[/size]\n[size=24]" + outputSource + "[/size]\n");
                    }

                    CodeCommonInfo.grammarJudgementUrl = item.ReadString("grammarJudgementUrl");
                }
            }

          
        }

    }


}
