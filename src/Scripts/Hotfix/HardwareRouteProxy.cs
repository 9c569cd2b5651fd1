/*
 * Keeps the settings for one hardware code run as a single HardwareRunContext. The context is
 * filled from a ready object or parsed from JSON. It is reset to null on register, removal and
 * Clear, so readers must handle a null Context.
 */
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public sealed class HardwareRunContext
    {
        public long UserId;
        public string WorkId;
        public string CodeUrl;  // workURL：远程拉取代码，优先使用
        public string CodeSource;
        public string OriginURL;// originURL：本地代码，备用

        public string Code; // 本地代码 JSON,预留直接使用
        public string IdeType; // "HARDWARE" 或其它，预留

        public string HardwareName;
        public bool NeedCamera;
        public bool NeedMic;
        public bool NeedFaceInput;
    }

    public class HardwareRouteProxy : VeryProxy
    {
        public const string Name = "HardwareRouteProxy";

        public override string ProxyName { get; } = "HardwareRouteProxy";

        public HardwareRunContext Context { get; private set; }
        public override void OnRegister()
        {
            Context = null;
        }
        public override void OnRemove()
        {
            Context = null;
        }

        public void Clear()
        {
            Context = null;
        }

        public void SetContext(HardwareRunContext ctx)
        {
            Context = ctx;
        }

        /// <summary>
        /// Null JSON clears the context. Missing keys become 0, empty strings or false. CodeSource,
        /// Code and IdeType are never filled from JSON, so they stay null.
        /// </summary>
        public void SetFromJson(JsonData j)
        {
            if (j == null)
            {
                Context = null;
                return;
            }
            Debug.Log("HardwareRouteProxy SetFromJson: "+j.ToJson());
            var ctx = new HardwareRunContext
            {
                UserId = j.ReadLong("userId", 0),
                WorkId = j.ReadString("workId", ""),
                CodeUrl = j.ReadString("workURL", ""),
                OriginURL = j.ReadString("originURL", ""),
                HardwareName = j.ReadString("controlPanelName", ""),
                NeedCamera = j.ReadBool("needCamera", false),
                NeedMic = j.ReadBool("needMic", false),
                NeedFaceInput = j.ReadBool("needFaceInput", false),
            };

            Context = ctx;
        }
    }
}
