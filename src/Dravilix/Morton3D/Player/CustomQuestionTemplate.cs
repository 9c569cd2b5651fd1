/*
 * Base for custom question templates, built through a static registry that maps a customType
 * string to a factory function. CreateTemplate reads questionItem.customField from the config. It
 * then calls the registered factory, or falls back to DefaultCustomQuestionTemplate, and fills
 * shared settings plus type-specific initialization. Subclasses override CreateAction,
 * SetErrorCount, ShowQuestionUI and the draft methods, whose defaults do nothing or return null,
 * empty or ".sb3".
 */
using Dravilix.Morton3D.Player.Config;
using Dravilix.Morton3D.Runtime;
using Scripts.Hotfix;
using System;
using System.Collections.Generic;
using VeryFS.Utilities.Async;

namespace Dravilix.Morton3D.Player
{
    public abstract class CustomQuestionTemplate : GamePlayTemplate
    {
        private const string GAME_TYPE = "customType";
        public Config.Question CommonConfig { get; set; }
        /// <summary>
        /// Registering a key a second time replaces the earlier factory.
        /// </summary>
        private static Dictionary<string, Func<IConfig, CustomQuestionTemplate>> customTemplateFactories = new Dictionary<string, Func<IConfig, CustomQuestionTemplate>>();

        public string CustomType { get; set; }

        public static void RegisterCustomTemplate(string key, Func<IConfig, CustomQuestionTemplate> constructor)
        {
            customTemplateFactories[key] = constructor;
        }

        /// <summary>
        /// If questionItem or customField is missing or null, the result is a
        /// DefaultCustomQuestionTemplate built from the full config.
        /// </summary>
        public static CustomQuestionTemplate CreateTemplate(IConfig config)
        {
            if (config.Has("questionItem"))
            {
                var template = config.Read("questionItem");
                if (template != null)
                {
                    if (template.Has("customField"))
                    {
                        var customFieldConfig = template.Read("customField");
                        if (customFieldConfig != null)
                        {
                            var customType = customFieldConfig.ReadString(GAME_TYPE, "");
                            // Factories receive only the customField section, while the fallback
                            // receives the whole config. So the fallback's name comes from a
                            // customType key at the top level, or is "unknown".
                            var t = customTemplateFactories.ContainsKey(customType)
                                ? customTemplateFactories[customType].Invoke(customFieldConfig)
                                : new DefaultCustomQuestionTemplate(config);
                            t.CommonConfig = new Config.Question(config);
                            t.CustomType = customType;

                            t.IsHomework = template.ReadBool("assignmentMark", false);
                            // BeforeCommitForceRun is set explicitly to false when the key is
                            // absent, and IsHomework defaults to false.
                            if (template.Has("beforeCommitForceRun"))
                            {
                                t.BeforeCommitForceRun = template.ReadBool("beforeCommitForceRun");
                            }
                            else
                            {
                                t.BeforeCommitForceRun = false;
                            }

                            // These two keys require the factory registered under them to return
                            // that exact class. Otherwise, for example when the key is
                            // unregistered and the fallback is used, the direct cast throws
                            // InvalidCastException.
                            switch (t.CustomType)
                            {
                                case "hardware-python":
                                    RabbitRobotPythonTemplate customHardwareTemplate = (RabbitRobotPythonTemplate)t;
                                    customHardwareTemplate.InitCodeTemplates(config);
                                    break;
                                case "hardware-cplusplus":
                                    CppHardwareQuestionTemplate customCplusplusTemplate = (CppHardwareQuestionTemplate)t;
                                    customCplusplusTemplate.InitCodeTemplates(config);
                                    break;
                            }
                            // 初始化H5配置
                            Scratch2DMortonQuestionTemplate scratch2DTemplate = t as Scratch2DMortonQuestionTemplate;
                            // The cast uses "as", so templates of other types skip the H5 button
                            // setup.
                            if (scratch2DTemplate != null)
                            {
                                scratch2DTemplate.InitH5ButtonConfig(config);
                            }

                            return t;
                        }
                    }
                }
            }
            return new DefaultCustomQuestionTemplate(config);
        }

        /// <summary>
        /// A null config names the template "FreeCreation". Otherwise the name is read from the
        /// customType key, defaulting to "unknown".
        /// </summary>
        protected CustomQuestionTemplate(IConfig config)
        {
            if (config != null)
            {
                name = config.ReadString(GAME_TYPE, "unknown");
            }
            else
            {
                name = "FreeCreation";
            }
        }
        
        /// <summary>
        /// The action's name is the template name plus "Element", for example
        /// "FreeCreationElement".
        /// </summary>
        public virtual StageElementAction CreateAction(Question q, IPlayer player, int errorCount)
        {
            return new CustomQuestionDefaultRenderAction(q, name + "Element", player, errorCount);
        }

        public virtual void SetErrorCount(int errorCount)
        {

        }

        public bool IsHomework { get; set; }
        public bool HasAlreadySubmitHomework { get; set; }  // 如果是课后题是否已经提交
        public bool StoryMode { get; set; }

        public bool BeforeCommitForceRun { get; set; }

        public virtual void ShowQuestionUI() { }

        public virtual void UploadDraft() { }

        public virtual async FSTask SaveQuestionData(byte[] captureData) { }

        public virtual async FSTask<byte[]> GetDraft()
        {
            return null;
        }

        /// <summary>
        /// 获取草稿生成类型的文件头
        /// </summary>
        /// <returns></returns>
        public virtual string GetDraftHeader()
        {
            return "";
        }

        /// <summary>
        /// 获取草稿生成类型的文件拓展名
        /// </summary>
        /// <returns></returns>
        public virtual string GetDraftExtension()
        {
            return ".sb3";
        }

        public virtual async FSTask<byte[]> GetLightDraft()
        {
            return null;
        }

        public virtual string GetProjectInfo()
        {
            return "";
        }

    }
}
