// Stand-in for the block IDE's IDEGUI.Data.DataIDE (the block IDE is not here): the IDE's
// environment settings and which guide steps the learner has done.
using System;
using System.Collections.Generic;
using System.Linq;

namespace IDEGUI.Data
{
    /// <summary>The IDE's environment settings and the guide steps the learner has completed.</summary>
    public class DataIDE
    {
        /// <summary>The steps of the IDE's guides.</summary>
        public enum IDEGuideStep
        {
            step0,
            step1,
            One,
            Two,
            Three,
            Four,
            Step_ClassA,
            Simulator_1,
            MakeThings_PreMaterial,
            HAS_CHARACTER_WORK,
            MATERIAL_GUIDE_STEP_3,
        }

        /// <summary>Which server environment the IDE talks to ("product", "testing0", …).</summary>
        public static string appEnv = "product";

        /// <summary>The host the IDE's assets come from.</summary>
        public static string defaultAssetHost = string.Empty;

        private string mAssetHost;

        /// <summary>The host this IDE's assets come from: the one set here, else <see cref="defaultAssetHost"/>.</summary>
        public string AssetHost
        {
            get { return string.IsNullOrEmpty(mAssetHost) ? defaultAssetHost : mAssetHost; }
            set { mAssetHost = value; }
        }

        /// <summary>The material the shop guide offers.</summary>
        public string GuideMaterialId = string.Empty;

        private readonly HashSet<IDEGuideStep> mCompleted = new HashSet<IDEGuideStep>();

        public bool IsStepCompleted(IDEGuideStep step)
        {
            return mCompleted.Contains(step);
        }

        public void CompleteStep(IDEGuideStep step)
        {
            mCompleted.Add(step);
        }

        /// <summary>Forgets every completed step.</summary>
        public void Restore()
        {
            mCompleted.Clear();
        }

        /// <summary>The completed steps as saved text: names joined by commas.</summary>
        public string GuideDataStr()
        {
            return string.Join(",", mCompleted.OrderBy(s => (int)s).Select(s => s.ToString()));
        }

        /// <summary>Reads the text written by <see cref="GuideDataStr"/>.</summary>
        public void ParseGuideData(string text)
        {
            mCompleted.Clear();
            foreach (var part in (text ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (Enum.TryParse(part.Trim(), out IDEGuideStep step))
                {
                    mCompleted.Add(step);
                }
            }
        }
    }
}
