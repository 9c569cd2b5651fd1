using System;
using System.Collections.Generic;
using LitJson;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class PythonMortonSoftViewController
    {
        /// <summary>The PlayerPrefs key under which the special (kill) grammar file is cached with its url and time.</summary>
        private const string killSpecialRegCacheKey = "PythonSoftKillSpecialRegCache";

        /// <summary>The url of the special grammar file in use; null when the courseware has none.</summary>
        private string killSpecialRegJsonUrl;

        /// <summary>True once the special grammar file's text is at hand (from the cache or the download).</summary>
        private bool _loadJsonJsonSucc;

        /// <summary>
        /// True while the special grammar has still to be handed on; cleared once it was, so that a
        /// later load does not hand it on again.
        /// </summary>
        private bool _reSendGrammar = true;

        /// <summary>Set above 0 while lua data is to be synced before the special grammar is handed on.</summary>
        private int _loadSpecialRestrictedGrammarCnt;

        /// <summary>The grammar config text in use; empty when there is none.</summary>
        private string grammarConfigData = string.Empty;

        /// <summary>The grammar rules made from the grammar config's "reg" entries.</summary>
        private readonly List<IRegConfig> regConfigList = new List<IRegConfig>();

        /// <summary>The keys of the special grammar file.</summary>
        private readonly List<string> killSpecialGrammerKeyList = new List<string>();

        /// <summary>Whether the IDE is a web page in a browser.</summary>
        private bool IsWebBrower => _embeddedBrowser != null;

        /// <summary>The browser that shows the IDE.</summary>
        private EmbeddedBrowser _embeddedBrowser => _ideBrowser;

        /// <summary>Gives the IDE's block data (GetBlockCodes).</summary>
        private Func<FSTask<string>> answerAsyncBridge => GetBlockCodes;

        /// <summary>The school and class the lesson was entered from.</summary>
        private SchoolProxy _schoolProxy => SchoolProxy.Instance;

        private string SaveHashPrefsKey
        {
            get { return "PythonSoftSaveHash_" + (_courseProxy?.CurQuestion?.id ?? 0); }
        }

        /// <summary>The hash key of the code as last saved by this IDE.</summary>
        private string GetCodeHashKey()
        {
            return VeryFS.Framework.Utility.UtilityHelper.GetMD5(_lastSaveCodes ?? string.Empty);
        }

        /// <summary>
        /// Makes sure the current question's save info is loaded: its hash key is read from the
        /// local store (null when nothing was stored for the question).
        /// </summary>
        private FSTask LoadingDataBaseSaveInfo()
        {
            var question = _courseProxy?.CurQuestion;
            if (question != null && question.SaveInfo == null)
            {
                question.SaveInfo = new Dravilix.Morton3D.Player.QuestionSaveInfo
                {
                    saveHashKey = PlayerPrefs.HasKey(SaveHashPrefsKey) ? PlayerPrefs.GetString(SaveHashPrefsKey) : null,
                };
            }
            return FSTask.CompletedTask;
        }

        /// <summary>
        /// Takes in the special grammar file <paramref name="json"/>: its keys (other than "reg")
        /// go to <paramref name="keyList"/>, and its "reg" entries (a rule type's name under
        /// "method", its "check_params") are made into rules added to <paramref name="regList"/>.
        /// </summary>
        private void LoadJsonCallBack(string json, List<string> keyList, List<IRegConfig> regList)
        {
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            JsonData jd;
            try
            {
                jd = JsonMapper.ToObject(json);
            }
            catch (Exception e)
            {
                HotLog.Info("getSpecialGrammarConfig, bad json: " + e.Message);
                return;
            }
            if (jd == null || !jd.IsObject)
            {
                return;
            }
            keyList.Clear();
            foreach (string key in jd.Keys)
            {
                if (key != "reg")
                {
                    keyList.Add(key);
                }
            }
            if (jd.ContainsKey("reg") && jd["reg"] != null && jd["reg"].IsArray)
            {
                var regArray = jd["reg"];
                for (var i = 0; i < regArray.Count; i++)
                {
                    var regData = regArray[i];
                    var regType = Type.GetType(regData["method"].ToString());
                    if (regType == null)
                    {
                        HotLog.Info("getSpecialGrammarConfig, no rule type " + regData["method"]);
                        continue;
                    }
                    regList.Add((IRegConfig)Activator.CreateInstance(regType, regData["check_params"]));
                }
            }
        }
    }
}
