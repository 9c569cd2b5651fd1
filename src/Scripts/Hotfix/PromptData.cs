/*
 * Keeps the prompt rules for one user, class, template and unit, and records which prompts have
 * fired and been read. That record is saved as JSON in a cache file named after projectId. The
 * constructor fixes the cache folder, and Init reloads the saved records and rebuilds each config
 * through AddPrompt from the rule JSON stored with it. CheckPrompt and CheckCrmPrompt read live
 * counters through the provider delegates and pass a satisfied prompt to TriggerPrompt, which
 * records it, saves, invokes onPromptTriggered and tracks the event. AddPrompt drops disabled ids,
 * so InitDisabledPromptIds must finish before prompts are added for the filter to apply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class PromptData
    {
        private const string TAG = "[PromptData]";

        public Dictionary<string, Prompt> Configs => configs;
        
        public int projectId;
        private UserCacheUtil cacheUtil;
        /// <summary>
        /// Prompt configs by id. Only prompts whose projectId matches this instance and whose id is
        /// not disabled are added (see AddPrompt).
        /// </summary>
        public Dictionary<string, Prompt> configs = new Dictionary<string, Prompt>();
        /// <summary>
        /// Fired prompts by id, each with its read flag and the rule JSON it fired with; this is
        /// the only state Save writes out.
        /// </summary>
        public Dictionary<string, PromptTriggered> promptsTriggered = new Dictionary<string, PromptTriggered>();
        /// <summary>
        /// Ids that AddPrompt rejects, filled by InitDisabledPromptIds. They are checked only when
        /// a prompt is added, so configs already present stay.
        /// </summary>
        public List<string> DisabledPromptIds { get; set; } = new List<string>();
        public int lastLookUpPromptIndex = -1;

        /// <summary>
        /// Called from TriggerPrompt after the record is saved, with the config that fired.
        /// </summary>
        public Action<Prompt> onPromptTriggered;

        #region  事件设置

        /// <summary>
        /// Counter providers used by the rule checks. An unset provider yields null, and a lifted
        /// comparison against null is false, so that rule never counts.
        /// </summary>
        protected Func<float> _getStayTimeFunc;
        protected Func<int> _getClickStartTimesFunc;
        protected Func<int> _getWrongTimesFunc;
        protected Func<float> _getNoClickFlagDuration;
        protected Func<float> _getNoDragBlockDuration;

        public Func<float> StayTimeFunc
        {
            set { _getStayTimeFunc = value; }
        }

        public Func<int> ClickStartTimesFunc
        {
            set { _getClickStartTimesFunc = value; }
        }

        public Func<int> WrongTimesFunc
        {
            set { _getWrongTimesFunc = value; }
        }

        public Func<float> NoClickFlagDurationFunc
        {
            set { _getNoClickFlagDuration = value; }
        }
        
        public Func<float> NoDragBlockDurationFunc
        {
            set { _getNoDragBlockDuration = value; }
        }

        #endregion
        

        /// <summary>
        /// Uses projectId 0, so the cache file is "0.json" and only prompts with projectId 0 are
        /// accepted.
        /// </summary>
        public PromptData(long userId, int classId, int templateId, int unitId) : this(userId, classId, templateId, unitId, 0)
        {
        }

        public PromptData(long userId,int classId, int templateId, int unitId,int projectId)
        {
            this.projectId = projectId;
            // For classId 3, templateId 5 and unitId 9 this gives
            // prompt/class_3/template_5/unit_9, with the platform's path separator. It is passed
            // to UserCacheUtil together with the user id string.
            var path = Path.Combine("prompt", $"class_{classId}", $"template_{templateId}", $"unit_{unitId}");
            cacheUtil = new UserCacheUtil(userId.ToString(), path);
        }

        public void Init(bool msgDrive = false)
        {
            // A missing or empty file leaves both dictionaries as they were, while malformed JSON
            // makes JsonMapper throw out of Init.
            string json = cacheUtil.Read($"{projectId}.json");
            if (!string.IsNullOrEmpty(json))
            {
                JsonData config = JsonMapper.ToObject(json);
                var promptsJson = config["datas"];
                foreach (JsonData data in promptsJson)
                {
                    var temp = new PromptTriggered();
                    // Records that fail to parse are skipped. A record with stored rule JSON also
                    // re-adds its config, which still passes AddPrompt's projectId and disabled-id
                    // filter, so the record can stay while its config is refused.
                    if (temp.TryParse(data))
                    {
                        promptsTriggered[temp.promptId] = temp;
                        if (!string.IsNullOrEmpty(temp.promptJson))
                        {
                            var promptJsonObj = JsonMapper.ToObject(temp.promptJson);
                            var promptConfig = Prompt.TryParse(promptJsonObj);
                            // 添加时不立即执行Triggered判断
                            AddPrompt(promptConfig);
                        }
                    }
                }
            }
            // Only when msgDrive is true, records whose prompt has no config are dropped. The ids
            // are collected first because removing entries from a dictionary while enumerating its
            // keys throws.
            var removePromptIds = new List<string>();
            foreach (var promptId in promptsTriggered.Keys)
            {
                if (!Contain(promptId) & msgDrive)
                {
                    removePromptIds.Add(promptId);
                }
            }
            foreach (var promptId in removePromptIds)
            {
                promptsTriggered.Remove(promptId);
            }
        }

        public void AddPrompt(Prompt prompt, bool triggerImmediate = false)
        {
            if (prompt != null && prompt.projectId == projectId && !DisabledPromptIds.Contains(prompt.id)) // 项目Id不同时丢弃+ 跳过被关闭的id
            {
                // A prompt with a known id replaces the old config, and its triggered record is
                // left as it is, so it does not fire again.
                if (configs.ContainsKey(prompt.id))
                {
                    configs[prompt.id] = prompt;
                }
                else
                {
                    configs.Add(prompt.id, prompt);
                }

                // The notification is sent even when TriggerPrompt returns early because the
                // prompt had already fired.
                if (triggerImmediate)
                {
                    TriggerPrompt(prompt.id);
                    VeryFacade.Instance.SendNotificationImmediately("EVT_TRIGGER_PROMPT_TIP", prompt.id);
                }
            }
        }

        public void Save()
        {
            // Writes every triggered record as {"datas": [...]} and overwrites the file for this
            // projectId; Init reads the same shape back.
            JsonData triggeredJsonArr = new JsonData();
            triggeredJsonArr.SetJsonType(JsonType.Array);
            foreach (var triggered in promptsTriggered.Values)
            {
                triggeredJsonArr.Add(triggered.ToJsonData());
            }

            JsonData jsonData = new JsonData
            {
                ["datas"] = triggeredJsonArr
            };
            var json = jsonData.ToJson();
            cacheUtil.Save($"{projectId}.json", json);
        }

        public void TriggerPrompt(string promptId)
        {
            // 已经被触发过则不再派发
            if (promptsTriggered.ContainsKey(promptId)) return;
            // Unknown ids are logged and ignored, so nothing is recorded for a prompt that has no
            // config.
            var promptConfig = GetConfig(promptId);
            if (promptConfig == null)
            {
                HotLog.Debug("[PromptData]: TriggerPrompt is null, promptId:{0}", promptId);
                return;
            }
            
            var promptTriggered = new PromptTriggered();
            promptTriggered.promptId = promptId;
            promptTriggered.readed = false;
            promptTriggered.promptJson = promptConfig.json; // 保存Cacheutil是真正保存触发的规则
            // The record is saved before the callback and tracking run, so a handler that calls
            // IsTriggered or GetNewPromptCount sees the new unread entry.
            promptsTriggered.Add(promptId, promptTriggered);
            Save();
            onPromptTriggered?.Invoke(promptConfig);
            //埋点：prompt触发
            PromptTipTrack.TrackTriggerPrompt(promptId);
        }

        public void ReadPrompt(string promptId)
        {
            if (promptsTriggered.TryGetValue(promptId, out var triggered))
            {
                // Saves only when the flag actually changes, so repeated reads cause no writes;
                // unknown ids are ignored.
                if (!triggered.readed)
                {
                    triggered.readed = true;
                    Save();
                }
            }
        }

        /// <summary>
        /// Marks every record read and saves once, even when nothing changed or there are no
        /// records.
        /// </summary>
        public void ReadAllTriggered()
        {
            foreach (var promptTriggered in promptsTriggered.Values)
            {
                promptTriggered.readed = true;
            }

            Save();
        }

        public bool IsTriggered(string promptId)
        {
            return promptsTriggered.ContainsKey(promptId);
        }

        public bool IsReaded(string promptId)
        {
            if (promptsTriggered.TryGetValue(promptId, out var triggered))
            {
                return triggered.readed;
            }
            return false;
        }
        
        /// <summary>
        /// The index follows the dictionary's enumeration order. An index outside 0..Count-1 makes
        /// ElementAt throw, and a record whose config is no longer loaded gives null.
        /// </summary>
        public Prompt GetTriggeredPrompt(int index)
        {
            var triggered = promptsTriggered.Values.ElementAt(index);
            if (triggered != null) return GetConfig(triggered.promptId);
            return null;
        }

        public bool Contain(string promptId)
        {
            return configs.ContainsKey(promptId);
        }

        public Prompt GetConfig(string promptId)
        {
            if (configs.TryGetValue(promptId, out var config))
            {
                return config;
            }
            return null;
        }

        /// <summary>
        /// Runs the same rule check as CheckPrompt, limited to prompts flagged isCrmPrompt.
        /// </summary>
        public void CheckCrmPrompt()
        {
            // 复测模式中禁止展示prompt
            if (WalkieTalkieManager.IsPlaying)
                return;

            // 筛选出crm相关的prompt
            var promptConfigs = Configs;
            if (promptConfigs == null) return;
            foreach (var prompt in promptConfigs.Values)
            {
                if (!prompt.isCrmPrompt) continue;
                
                if (IsTriggered(prompt.id))
                {
                    continue;
                }

                // Counts the passing rules of each group; the AND/OR logic and its example are
                // described in CheckPrompt.
                int promptRoundCount = 0;
                bool bRoundTrigger = false;
                // 一级集合 且 判断
                foreach (var ruleList in prompt.rules)
                {
                    promptRoundCount = 0;
                    foreach (var rule in ruleList)
                    {
                        switch (rule.ruleType)
                        {
                            case RuleType.CLICKSTART:
                                var startClickTimes = _getClickStartTimesFunc?.Invoke();
                                if (startClickTimes >= rule.ruleNum)
                                {
                                    promptRoundCount++;
                                }

                                break;
                            case RuleType.STOPTIME:
                                var stayTime = _getStayTimeFunc?.Invoke();
                                if (stayTime >= rule.ruleNum) ++promptRoundCount;
                                break;
                            case RuleType.WRONG_TIMES:
                                var wrongTimes = _getWrongTimesFunc?.Invoke();
                                if (wrongTimes >= rule.ruleNum)
                                {
                                    promptRoundCount++;
                                }
                                break;
                            case RuleType.NO_CLICK_FLAG_DURATION:
                                var noClickFlagDuration = _getNoClickFlagDuration?.Invoke();
                                if (noClickFlagDuration >= rule.ruleNum)
                                {
                                    promptRoundCount++;
                                }
                                break;
                            case RuleType.NO_DRAG_BLOCK_DURATION:
                                var noDragBlockDuration = _getNoDragBlockDuration?.Invoke();
                                if (noDragBlockDuration >= rule.ruleNum)
                                {
                                    promptRoundCount++;
                                }
                                break;
                        }
                    }

                    // 最外层 或 判断
                    bRoundTrigger |= (promptRoundCount == ruleList.Count);
                    // Fires at most one prompt per call and stops; later prompts wait for the next
                    // check.
                    if (bRoundTrigger)
                    {
                        TriggerPrompt(prompt.id);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Checks every config that has not fired against the current counters and fires the first
        /// one whose rules are met.
        /// </summary>
        public void CheckPrompt()
        {
            // 复测模式中禁止展示prompt
            if (WalkieTalkieManager.IsPlaying)
                return;
            
            var promptConfigs = Configs;
            if (promptConfigs == null) return;
            foreach (var prompt in promptConfigs.Values)
            {
                if (IsTriggered(prompt.id))
                {
                    continue;
                }

                // Each inner list is an AND group and the outer list is an OR, so the prompt fires
                // when every rule of some group passes. For example, with groups [[STOPTIME 30,
                // WRONG_TIMES 2], [CLICKSTART 5]] and a stay of 40, 1 wrong answer and 5 clicks,
                // the first group scores 1 of 2 and the second 1 of 1, so the prompt fires.
                int promptRoundCount = 0;
                bool bRoundTrigger = false;
                // 一级集合 且 判断
                foreach (var ruleList in prompt.rules)
                {
                    promptRoundCount = 0;
                    foreach (var rule in ruleList)
                    {
                        // A rule type missing from this switch never counts, so its group can
                        // never complete. An empty group matches at once, because 0 equals its
                        // Count.
                        switch (rule.ruleType)
                        {
                            case RuleType.CLICKSTART:
                                var startClickTimes = _getClickStartTimesFunc?.Invoke();
                                if (startClickTimes >= rule.ruleNum)
                                {
                                    promptRoundCount++;
                                }

                                break;
                            case RuleType.STOPTIME:
                                var stayTime = _getStayTimeFunc?.Invoke();
                                if (stayTime >= rule.ruleNum) ++promptRoundCount;
                                break;
                            case RuleType.WRONG_TIMES:
                                var wrongTimes = _getWrongTimesFunc?.Invoke();
                                if (wrongTimes >= rule.ruleNum)
                                {
                                    promptRoundCount++;
                                }
                                break;
                            case RuleType.NO_CLICK_FLAG_DURATION:
                                var noClickFlagDuration = _getNoClickFlagDuration?.Invoke();
                                if (noClickFlagDuration >= rule.ruleNum)
                                {
                                    promptRoundCount++;
                                }
                                break;
                            case RuleType.NO_DRAG_BLOCK_DURATION:
                                var noDragBlockDuration = _getNoDragBlockDuration?.Invoke();
                                if (noDragBlockDuration >= rule.ruleNum)
                                {
                                    promptRoundCount++;
                                }
                                break;
                        }
                    }

                    // 最外层 或 判断
                    bRoundTrigger |= (promptRoundCount == ruleList.Count);
                    // Only the first prompt that matches fires in this call; the return skips the
                    // remaining configs.
                    if (bRoundTrigger)
                    {
                        TriggerPrompt(prompt.id);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Counts fired prompts not yet read; the count drops as ReadPrompt or ReadAllTriggered
        /// mark them.
        /// </summary>
        public int GetNewPromptCount()
        {
            int count = 0;
            foreach (var triggered in promptsTriggered.Values)
            {
                if (!triggered.readed)
                {
                    ++count;
                }
            }
            return count;
        }

        /// <summary>
        /// 请求服务端是否有关闭的promptId [courseId，unitId，questionId]
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="classId"></param>
        /// <param name="unitId"></param>
        /// <param name="questionId"></param>
        /// <returns></returns>
        public async FSTask InitDisabledPromptIds(long userId, int classId, int unitId,int questionId)
        {
            try
            {
                // Cleared before the request, so a failed or mismatched call leaves no ids
                // disabled.
                DisabledPromptIds = new List<string>();
                var webAPI = WebAPI.Instance;
                await webAPI.RequestDisabledMortonPromptIds(userId, classId, unitId, questionId);
                // The reply is used only when this instance's projectId equals questionId;
                // otherwise the list stays empty.
                if (projectId == questionId)
                {
                    if (webAPI.errorCode == 0 && webAPI.requestedData != null)
                    {
                        var dataJson = webAPI.requestedData["data"];
                        if (dataJson != null && dataJson.ContainsKey("closedMortonPromptIdList"))
                        {
                            var jsonData = dataJson["closedMortonPromptIdList"];
                            var list = new List<string>();
                            foreach (JsonData itemsJson in jsonData)
                            {
                                // Each entry is kept as text via ToString, so it can be compared
                                // with the string prompt ids.
                                list.Add(itemsJson.ToString());
                            }
                            DisabledPromptIds = list;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                
                // Any exception, including one from the request, is logged here and not rethrown,
                // and the list keeps whatever was set before it.
                UnityEngine.Debug.LogFormat("[PromptData]InitDisabledPromptIds exception {0}",e);
            }
        }
    }
}
