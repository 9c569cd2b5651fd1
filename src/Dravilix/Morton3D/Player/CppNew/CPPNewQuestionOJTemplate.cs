/*
 * C++ online-judge template. The constructor installs a CPPNewCommonInfo with the IDE type and
 * then runs InitConfig, which reads judge settings from questionItem: grammar judge URL, project
 * URL, problem config, enhanced-content flag and code imitation settings.
 */
using Dravilix.Morton3D.Player.Config;
using Scripts.Hotfix;
using UnityEngine;

namespace Dravilix.Morton3D.Player.CppNew
{
    /**
     * 编程OJ赛道 3S流程
     */
    public class CPPNewQuestionOJTemplate : CPPNewQuestionTemplate
    {
        public CPPNewQuestionOJTemplate(IConfig config, PythonSoftIdeType ideType) : base(config, ideType)
        {
            commonInfo = new CPPNewCommonInfo();
            (commonInfo as CPPNewCommonInfo).ideType = ideType;
            name = "CPP";
            // Called after commonInfo is replaced, so the casts in InitConfig target the
            // CPPNewCommonInfo created just above.
            InitConfig(config);
        }

        /// <summary>
        /// Applies base settings first. Only keys that are present overwrite fields, except
        /// grammarJudgementUrl, which is read without a Has check.
        /// </summary>
        protected override void InitConfig(IConfig config)
        {
            base.InitConfig(config);
            if (config.Has("questionItem"))
            {
                var questionItem = config.Read("questionItem");
                if (questionItem != null)
                {
                    (commonInfo as CPPNewCommonInfo).grammarJudgementUrl = questionItem.ReadString("grammarJudgementUrl");
                    if (questionItem.Has("projectUrl"))
                    {
                        (commonInfo as CPPNewCommonInfo).projectUrl = questionItem.ReadString("projectUrl");
                    }
                    if (questionItem.Has("selfProblemConfig"))
                    {
                        (commonInfo as CPPNewCommonInfo).selfProblemConfig = questionItem.Read("selfProblemConfig").ToString();
                    }

                    // A non-empty htojContentEnhanced replaces selfProblemConfig and sets
                    // IsNewOJJudge true. If it is empty but selfProblemConfig already has a value,
                    // IsNewOJJudge becomes false. If both are empty, IsNewOJJudge is left
                    // unchanged.
                    if (questionItem.Has("htojContentEnhanced"))
                    {
                        var selfProblemConfig = questionItem.Read("htojContentEnhanced").ToString();
                        if (!string.IsNullOrEmpty(selfProblemConfig))
                        {
                            (commonInfo as CPPNewCommonInfo).selfProblemConfig = selfProblemConfig;
                            (commonInfo as CPPNewCommonInfo).IsNewOJJudge = true;
                        }
                        else if(!string.IsNullOrEmpty((commonInfo as CPPNewCommonInfo).selfProblemConfig))
                        {
                            (commonInfo as CPPNewCommonInfo).IsNewOJJudge = false;
                        }
                    }

                    //仿写功能
                    if(questionItem.Has("codeImitationEnabled"))
                    {
                        (commonInfo as CPPNewCommonInfo).IsCodeImitation = questionItem.ReadBool("codeImitationEnabled");
                        // The imitation file URL is read only when imitation is enabled, so a
                        // disabled question keeps whatever URL the field held before.
                        if((commonInfo as CPPNewCommonInfo).IsCodeImitation && questionItem.Has("codeImitationFileUrl"))
                        {
                            (commonInfo as CPPNewCommonInfo).codeImitationFileUrl = questionItem.ReadString("codeImitationFileUrl");
                        }
                    }
                    
                }
            }
        }
    }
}
