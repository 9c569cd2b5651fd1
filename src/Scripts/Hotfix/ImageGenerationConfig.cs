/*
 * Plain data holders for AI image generation settings: a usage limit, output principles, named
 * prompt template lists and display ratios, and the selectable styles, each with a name, icon,
 * prompt and selected flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class ImageGenerationConfig
    {
        public int limitTimes;
        public string outputPrinciples;    // AI绘图输出原则
        public Dictionary<string, string> tipTemplateKeyNames;
        public List<AIGCStyle> styles;
        public List<string> displayRatio;
        public List<string> modifierTemplates;
        public List<string> subjectTemplates;
        public List<string> environmentTemplates;
        public List<string> actionTemplates;
    }
    public class AIGCStyle
    {
        public string name;
        public string iconUrl;
        public string prompt;
        public bool selected;
    }
}
