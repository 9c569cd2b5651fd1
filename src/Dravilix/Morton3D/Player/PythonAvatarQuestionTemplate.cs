/*
 * Python question variant that runs in the Avatar IDE and reads stage size and manual pass-through
 * from "questionItem". The constructor runs the base class's InitConfig first and then this
 * override, so its settings are applied on top of the base ones.
 */
using Dravilix.Morton3D.Player.Config;
using VeryFS.Utilities.Async;
using Scripts.Hotfix;

namespace Dravilix.Morton3D.Player
{
    public class PythonAvatarQuestionTemplate : PythonQuestionTemplate
    {
        public PythonAvatarQuestionTemplate(IConfig config) : base(config)
        {
            base.InitConfig(config);
            InitConfig(config);
        }

        public override async FSTask<byte[]> GetDraftEx()
        {
            return await base.GetDraftEx();
        }
        
        protected override void InitConfig(IConfig config)
        {
            commonInfo.ideType = PythonSoftIdeType.Avatar;
            if (config.Has("questionItem"))
            {
                var questionItem = config.Read("questionItem");
                if (questionItem != null)
                {
                    if (questionItem.Has("stageScale"))
                    {
                        // A stageScale above 100 marks a large stage: 150 gives true, and 100
                        // gives false.
                        commonInfo.isLargeStage = questionItem.ReadInt("stageScale") > 100;
                    }
                    
                    // When a key is absent, the matching commonInfo value keeps whatever the base
                    // setup gave it.
                    if(questionItem.Has("manualPassThrough"))
                    {
                        commonInfo.manualPassThrough = questionItem.ReadBool("manualPassThrough");
                    }
                }
            }
        }
    }
}
