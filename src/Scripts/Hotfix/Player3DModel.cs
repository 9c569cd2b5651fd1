/*
 * Builds a player avatar from a shared skeleton prefab and separate part prefabs, and dresses it.
 * It keeps a current outfit that is shown and a saved outfit it can return to. Equipment and color
 * edits change the current lists. LoadEquipRes then loads each part through LoadRes, merges the
 * non-ornament parts into one SkinnedMeshRenderer on the skeleton, hangs ornaments on named bones
 * and reapplies the colors. A skeleton must be loaded with LoadSkeleton or LoadSkeletonNew before
 * Initialize or any equip change, because merging, ornament placement and the mouth animation all
 * work on mainSkeleton.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;
using System.Linq;
using System.Text;
using DG.Tweening;
using Scripts.Application.Models;
using UnityEngine.Rendering;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using FSTask = VeryFS.Utilities.Async.FSTask;

namespace Scripts.Hotfix
{
    public class Player3DModel
    {
        /// <summary>
        /// Becomes true after the first LoadEquipRes pass that finishes without throwing, and false
        /// again after Destroy.
        /// </summary>
        public bool IsEquipLoaded => hasModel;

        /// <summary>
        /// Exposes the skeleton, which after a reload also carries the merged renderer and the
        /// attached ornaments.
        /// </summary>
        public GameObject gameObject => mainSkeleton;

        /// <summary>
        /// Returns the live list, not a copy, so changes made by callers alter the outfit that the
        /// next reload builds.
        /// </summary>
        public List<int> CurretnEquip => currentEquipList;

        public Dictionary<ModelType, int> CurrentModelColor => currentModelColorDic;

        public Dictionary<int, List<int>> SuitDic => suitDic;

        // 合并纹理时，最大纹理 长 or 宽
        private const int COMBINE_TEXTURE_MAX = 2048;

        /// <summary>
        /// Root folder that GetResFullPath puts in front of every part path.
        /// </summary>
        private const string rootPath = "model/player/parts";
        private Transform playSpawnPos;
        private GameObject mainSkeleton;
        /// <summary>
        /// Raised at the end of each successful LoadEquipRes pass, after merging, ornament
        /// placement and recoloring.
        /// </summary>
        public Action OnEquipDone;

        private static readonly string skeletonPath = "model/player/parts/skeleton.prefab";

        //右侧形象预览角度还原动画
        private Dictionary<int, List<int>> suitDic = new ();
        /// <summary>
        /// Kept so that a new return tween or AbortTweenBack can kill a tween that is still
        /// running.
        /// </summary>
        private Tweener rotationBackTweener;
        /// <summary>
        /// Ornament instances keyed by their equipment entry. The map outlives a single reload, so
        /// ornaments that are still worn are reused instead of loaded again.
        /// </summary>
        private Dictionary<EquipData, GameObject> ornamentGoDic = new ();
        /// <summary>
        /// Scratch map filled at the start of each reload with ornaments no longer in
        /// currentEquipList; ChangeOrnaments destroys them.
        /// </summary>
        private Dictionary<EquipData, GameObject> ornamentUnequip = new ();

        /// <summary>
        /// Part types whose materials are collected at load time so that ChangeColor can tint them.
        /// recommend is handled separately by tinting the head_extra and pantsRealShorts materials.
        /// </summary>
        private readonly List<ModelType> modelTypeToChangeColor = new()
            { ModelType.pantsRealShorts, ModelType.head_extra, ModelType.shoes, ModelType.pants };

        private Dictionary<ModelType, List<Material>> changeColorMaterialDic = new ();
        /// <summary>
        /// The saved and current color indexes mirror savedEquipList and currentEquipList: current
        /// is what is shown, and saved is the snapshot RestoreEquip returns to.
        /// </summary>
        private Dictionary<ModelType, int> savedModelColorDic = new ();
        private Dictionary<ModelType, int> currentModelColorDic = new ();
        /// <summary>
        /// Every loader used by LoadRes, including failed ones, stays here until ClearCache
        /// releases it.
        /// </summary>
        private List<AssetLoader> bundleCaches = new ();
        private bool isSpeaking;
        private int originMouthId;
        private GameObject mouthOpenObj;
        private GameObject mouthCloseObj;
        /// <summary>
        /// Non-ornament part instances loaded in the current pass, waiting to be merged by
        /// CombineObject and destroyed afterwards.
        /// </summary>
        private List<GameObject> combineGoCache = new ();
        private List<int> currentEquipList = new ();
        private List<int> savedEquipList = new ();
        /// <summary>
        /// When false, CombineObject keeps one submesh and one material per part instead of packing
        /// the textures into a single atlas material.
        /// </summary>
        private bool _combine = false;
        /// <summary>
        /// Guards LoadEquipRes so that only one reload runs at a time; requests made meanwhile are
        /// dropped, not queued.
        /// </summary>
        private bool isLoadingEquip = false;
        private bool hasModel = false;

        public Player3DModel()
        {
            
        }

        public Player3DModel(bool loadSkeleton)
        {
        }

        /// <summary>
        /// Instantiates the skeleton prefab. When a scene object named SpawnPos exists, it parents
        /// the skeleton there with zero local position and rotation and copies the parent's layer
        /// onto the skeleton root only. If loading fails the callback never runs and mainSkeleton
        /// keeps its previous value.
        /// </summary>
        public async FSTask LoadSkeleton()
        {
            LogInfo("LoadSkeleton");

            await LoadRes(skeletonPath, (go) =>
            {
                mainSkeleton = go;
                var spawnPos = GameObject.Find("SpawnPos");
                if (spawnPos)
                {
                    mainSkeleton.transform.parent = spawnPos.transform;
                    mainSkeleton.transform.localPosition = Vector3.zero;
                    mainSkeleton.transform.localEulerAngles = Vector3.zero;
                    if (mainSkeleton.transform.parent != null)
                    {
                        mainSkeleton.layer = mainSkeleton.transform.parent.gameObject.layer;
                    }
                }

                LogInfo("skeleton loaded");
            });
        }

        /// <summary>
        /// Loads the skeleton without looking for a spawn point; with no parent, its zeroed local
        /// position and rotation are world values.
        /// </summary>
        public async FSTask LoadSkeletonNew()
        {
            await LoadRes(skeletonPath, (go) =>
            {
                mainSkeleton = go;
                mainSkeleton.transform.localPosition = Vector3.zero;
                mainSkeleton.transform.localEulerAngles = Vector3.zero;
                LogInfo("LoadSkeletonNew skeleton loaded");
            });
        }

        /// <summary>
        /// Places the skeleton inside a FairyGUI graph through a GoWrapper, with a fixed offset, a
        /// uniform scale of 230 and a 180 degree turn about Y. mainSkeleton must already be loaded.
        /// </summary>
        public void SetGraph(GGraph graph)
        {
            mainSkeleton.transform.localPosition = new Vector3(115f, -360f, 0f);
            mainSkeleton.transform.localScale = Vector3.one * 230f;
            mainSkeleton.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
            graph.SetNativeObject(new GoWrapper(mainSkeleton));
        }
        
        /// <summary>
        /// Takes one of three paths. With no server equipment and nothing saved yet, it rolls a
        /// random starting outfit and colors. With no server equipment but an existing save, it
        /// only rebuilds the current outfit. With server data, it reloads only when the list or the
        /// colors differ from the current state. The server list is stored by reference as
        /// currentEquipList, so later ChangeEquip calls modify that same list object.
        /// </summary>
        public void Initialize(List<int> equipsFromSvr, Dictionary<ModelType, int> colorMapFromSvr)
        {
            InitSuitData();
            //如果后端没有返回任何的装扮数据
            if (equipsFromSvr == null)
            {
                //第一次进入装扮 使用配置表初始化
                if (savedEquipList.Count == 0)
                {
                    currentEquipList = InitEquipFromConfig();
                    savedEquipList.Clear();
                    savedEquipList.AddRange(currentEquipList);
                    // Random.Range with ints excludes the upper bound. For a recommend color array
                    // of 5 entries, endValue is 3 and the roll is 0, 1 or 2; with 2 entries it is
                    // 0 or 1.
                    int endValue = Mathf.Min(3, GetColorArrayByType(ModelType.recommend).Length);
                    var randomNum = UnityEngine.Random.Range(0, endValue);
                    var data = new Dictionary<ModelType, int>
                    {
                        { ModelType.recommend, randomNum },
                        { ModelType.shoes, 0 },
                        { ModelType.pants, 0}
                    };
                    InitColor(data);
                }

                LoadEquipRes();
            }
            //返回了数据,且数据与当前相同就不进行初始化
            else
            {
                //current
                if (currentEquipList.SequenceEqual(equipsFromSvr) &&
                    AreDictionariesEqual(currentModelColorDic, colorMapFromSvr))
                {
                    LogInfo("current equip and color are same as svr, skip init");
                }
                //saved和current数据不相同
                else
                {
                    currentEquipList = equipsFromSvr;
                    savedEquipList.Clear();
                    savedEquipList.AddRange(currentEquipList);
                    InitColor(colorMapFromSvr);
                    LoadEquipRes();
                }
            }
        }
        
        /// <summary>
        /// Rebuilds suitDic from the equipment table. Every entry with a nonzero ParentId is listed
        /// under that parent in table order, so a suit id maps to the ids of its pieces.
        /// </summary>
        private void InitSuitData()
        {
            suitDic.Clear();
            foreach (EquipData item in EquipData.EquipList)
            {
                if (item.ParentId != 0)
                {
                    if (!suitDic.ContainsKey(item.ParentId))
                    {
                        suitDic.Add(item.ParentId, new List<int>());
                    }
                    suitDic[item.ParentId].Add(item.ID);
                }
            }
        }

        /// <summary>
        /// Returns three fixed ids followed by one random pick from each type list in typeToIds.
        /// The lists chosen depend on the user's gender, which gives 11 ids for Girl and 10
        /// otherwise. Every list is non-empty, so Random.Range(0, Count) always yields a valid
        /// index.
        /// </summary>
        public List<int> InitEquipFromConfig()
        {
            List<int> res = new List<int>()
            {
                1001, 1002, 1010
            };
            
            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            //因为涉及后续装扮扣费
            Dictionary<ModelType, List<int>> typeToIds = new Dictionary<ModelType, List<int>>(){
                {ModelType.body, new List<int>()
                {
                    1004,1017,1018
                }},
                {ModelType.face, new List<int>()
                {
                    1005,1021,1022
                }},
                {ModelType.kneecap, new List<int>()
                {
                    1003,1025,1026
                }}
            };

            // 基础装扮 女孩
            if (appProxy.UserInfo != null && appProxy.UserInfo.childGender == UserGender.Girl)
            {
                typeToIds.Add(ModelType.necklace, new List<int>()
                {
                    1055,
                });

                typeToIds.Add(ModelType.body_extra, new List<int>()
                {
                    1008
                });

                typeToIds.Add(ModelType.pants, new List<int>()
                {
                    1009,1043,1044
                });

                typeToIds.Add(ModelType.shoes, new List<int>()
                {
                    1015,1039,1040
                });

                typeToIds.Add(ModelType.hat, new List<int>()
                {
                    1031,1032,1033
                });
            }
            // 基础装扮 其他角色
            else
            {
                typeToIds.Add(ModelType.body_extra, new List<int>()
                {
                    1008
                });

                typeToIds.Add(ModelType.pants, new List<int>()
                {
                    1045,1046,1047
                });

                typeToIds.Add(ModelType.shoes, new List<int>()
                {
                    1007,1038,1042,
                });

                typeToIds.Add(ModelType.hat, new List<int>()
                {
                    1030,1014,1006
                });
            }

            // 从typeToIds中挑选随机的装扮
            foreach (var item in typeToIds)
            {
                // 每种裸装类型随机挑选一个
                var randomIndex = UnityEngine.Random.Range(0, item.Value.Count);
                var equipId = item.Value[randomIndex];
                res.Add(equipId);
            }

            return res;
        }

        /// <summary>
        /// The dictionaries are equal when they hold the same keys with the same values. Counts are
        /// compared first, then both are sorted by key and compared pair by pair, so insertion
        /// order does not matter. Both arguments must be non-null.
        /// </summary>
        private bool AreDictionariesEqual(Dictionary<ModelType, int> dict1, Dictionary<ModelType, int> dict2)
        {
            if (dict1.Count != dict2.Count) return false;
            return dict1.OrderBy(kvp => kvp.Key).SequenceEqual(dict2.OrderBy(kvp => kvp.Key));
        }
        /// <summary>
        /// Copies the given color indexes into both the saved and the current map, dropping any
        /// type that has no row in EquipColorData.EquipColorList. For example, a shoes index is
        /// kept only if a shoes color row exists.
        /// </summary>
        private void InitColor(Dictionary<ModelType, int> colorIndex)
        {
            savedModelColorDic.Clear();
            currentModelColorDic.Clear();
            foreach(var kv in colorIndex)
            {
                foreach(var equipColorData in EquipColorData.EquipColorList)
                {
                    if (equipColorData.Type == kv.Key)
                    {
                        savedModelColorDic[kv.Key] = kv.Value;
                        currentModelColorDic[kv.Key] = kv.Value;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a copy of the suit's piece ids, so callers can change it freely. A parentEquipId
        /// missing from suitDic makes the indexer throw KeyNotFoundException.
        /// </summary>
        public List<int> GetChildEquips(int parentEquipId)
        {
            List<int> res = new List<int>();
            res.AddRange(suitDic[parentEquipId]);
            return res;
        }

        /// <summary>
        /// Discards unsaved edits by copying the saved outfit and colors back into the current
        /// ones, then rebuilds the model.
        /// </summary>
        public void RestoreEquip()
        {
            LogInfo("restore equip");
            currentEquipList.Clear();
            currentEquipList.AddRange(savedEquipList);
            currentModelColorDic.Clear();
            foreach(var kv in savedModelColorDic)
            {
                currentModelColorDic.Add(kv.Key, kv.Value);
            }
            LoadEquipRes();
        }

        /// <summary>
        /// Commits the current outfit and colors as the saved snapshot without touching the model.
        /// </summary>
        public void SaveEquip()
        {
            LogInfo("save equip");
            savedEquipList.Clear();
            savedEquipList.AddRange(currentEquipList);
            savedModelColorDic.Clear();
            foreach(var kv in currentModelColorDic)
            {
                savedModelColorDic.Add(kv.Key, kv.Value);
            }
        }

        /// <summary>
        /// 存档用的数据转换
        /// </summary>
        /// <returns></returns>
        public string SavedEquipToString()
        {
            // Writes the saved ids, each followed by '|', then a newline, then each color as the
            // type name, a comma, the index and '|'. The color part is taken from
            // currentModelColorDic. For saved ids 5 and 7 with only shoes at index 0, the result
            // is "5|7|\nshoes,0|".
            StringBuilder sb = new StringBuilder();
            for(int i = 0; i < savedEquipList.Count; i++)
            {
                sb.Append(savedEquipList[i]);
                sb.Append('|');
            }
            sb.Append('\n');
            foreach(var kv in currentModelColorDic)
            {
                sb.Append(kv.Key);
                sb.Append(',');
                sb.Append(kv.Value);
                sb.Append('|');
            }

            return sb.ToString();
        }

        /// <summary>
        /// Edits currentEquipList and by default reloads the model; pass refreshModel as false to
        /// batch several edits before one reload.
        /// </summary>
        public void ChangeEquip(int equipId, ModelType modelType, bool refreshModel = true)
        {
            // 套装
            if (modelType == ModelType.recommendEquip)
            {
                // 换套装
                if (suitDic.ContainsKey(equipId))
                {
                    // Walks backwards so that RemoveAt does not shift entries not yet visited.
                    // Only hand, hat, body, face and kneecap pieces are taken off before the
                    // suit's pieces are appended. Other types stay, so a suit piece of another
                    // type is added beside an existing item of that type.
                    for (int i = currentEquipList.Count - 1 ; i >=0 ; i--)
                    {
                        var id = currentEquipList[i];
                        var equipDef = EquipData.GetData(id);
                        if (equipDef.Type == ModelType.hand || equipDef.Type == ModelType.hat || equipDef.Type == ModelType.body || equipDef.Type == ModelType.face
                            || equipDef.Type == ModelType.kneecap)
                        {
                            currentEquipList.RemoveAt(i);
                        }
                    }
                    currentEquipList.AddRange(suitDic[equipId]);
                }
                else
                {
                    Debug.LogError($"没有找到套装id={equipId}");
                }
            }
            // 单品
            else
            {
                // Find returns the first current id of the same type, or 0 when none matches;
                // Remove(0) then removes nothing and the new id is simply appended. This keeps at
                // most one item per type, provided that already held.
                int findId = currentEquipList.Find((id) => {
                    return EquipData.GetData(id).Type == modelType;
                });
                currentEquipList.Remove(findId);
                currentEquipList.Add(equipId);
            }
            if(refreshModel)
	        {
                LoadEquipRes();
	        }
        }

        /// <summary>
        /// Applies several single-item swaps, each replacing the first current item of the same
        /// type, then reloads once.
        /// </summary>
        public void ChangeEquip(List<int> equips)
        {
            foreach (var id in equips)
            {
                var equipDef = EquipData.GetData(id);
                int findId = currentEquipList.Find((currentId) => {
                    return EquipData.GetData(currentId).Type == equipDef.Type;
                });
                currentEquipList.Remove(findId);
                currentEquipList.Add(id);
            }

            LoadEquipRes();
        }

        /// <summary>
        /// A suit counts as worn only when every one of its pieces is worn, checked recursively.
        /// recommend entries never count. Any other item is worn when its exact id is in
        /// currentEquipList. A suit id with no entry in suitDic returns false.
        /// </summary>
        public bool HasEquipOnDress(int targetEquipId)
        {
            var hasEquip = false;
            var targetEquipDef = EquipData.GetData(targetEquipId);
            // 套装 返回的是单品id list 如果其中任一不在装备列表中 返回不在装备中
            if (targetEquipDef.Type == ModelType.recommendEquip)
            {
                if (suitDic.ContainsKey(targetEquipId))
                {
                    hasEquip = true;
                    foreach (var id in suitDic[targetEquipId])
                    {
                        // 所有
                        if (!HasEquipOnDress(id))
                        {
                            hasEquip = false;
                            break;
                        }
                    }
                }
            }
            else if (targetEquipDef.Type == ModelType.recommend)
            {
                // 套装中的item没有推荐类型 这里跳过
            }
            else
            {
                for (int i = 0; i < currentEquipList.Count; i++)
                {
                    var currentEquipDef = EquipData.GetData(currentEquipList[i]);
                    if (currentEquipDef.Type == targetEquipDef.Type && currentEquipDef.ID == targetEquipId)
                    {
                        hasEquip = true;
                        break;
                    }
                }
            }

            return hasEquip;
        }

        /// <summary>
        /// True when any current item has a parent whose table entry is marked IsSuitUnit; items
        /// without a parent are skipped.
        /// </summary>
        public bool IsSuitUnitOnDress()
        {
            bool res = false;
            for (int i = 0; i < currentEquipList.Count; i++)
            {
                var equipDef = EquipData.GetData(currentEquipList[i]);
                if (equipDef.ParentId != 0)
                {
                    var parentEquipDef = EquipData.GetData(equipDef.ParentId);
                    if (parentEquipDef.IsSuitUnit)
                    {
                        res = true;
                        break;
                    }
                }
            }

            return res;
        }

        // 提交数据后
        public bool IsSavedEquip(int targetEquipId)
        {
            // Follows the rules of HasEquipOnDress but checks against savedEquipList, and looks
            // suit pieces up directly rather than recursively. A suit id missing from suitDic
            // throws through GetChildEquips.
            var res = false;
            var equipData = EquipData.GetData(targetEquipId);
            //套装图标集合可能有多个,需要判断某一套装图标是否选中状态,不能只取最后一个套装的typeNumer
            //不是套装的图标需要判断类型码
            if (equipData.Type != ModelType.recommend)
            {
                if (equipData.Type == ModelType.recommendEquip)
                {
                    res = true;
                    foreach (var id in GetChildEquips(targetEquipId))
                    {
                        if (!savedEquipList.Contains(id))
                        {
                            res = false;
                            break;
                        }
                    }
                }
                else
                {
                    res = savedEquipList.Contains(targetEquipId);
                }
            }
            
            return res;
        }

        public bool IsSavedColor(ModelType type, int colorIndex)
        {
            var res = false;
            // Both color checks return false when the type has no stored index.
            return savedModelColorDic.ContainsKey(type) && savedModelColorDic[type] == colorIndex;
        }

        public bool HasColorOnDress(ModelType type, int index)
        {
            return currentModelColorDic.ContainsKey(type) && currentModelColorDic[type] == index;
        }

        /// <summary>
        /// Rebuilds the whole model from currentEquipList. It sorts ornaments into kept and
        /// removed, loads every part not already present one at a time, merges the loaded body
        /// parts onto the skeleton, places the ornaments and recolors. It then frees the temporary
        /// part instances and loaders. The method is async void, so callers cannot await it and
        /// learn of completion only through OnEquipDone; errors are caught and logged here.
        /// </summary>
        async void LoadEquipRes()
        {
            if (!isLoadingEquip)
            {
                try
                {
                    isLoadingEquip = true;
                    LogInfo("start LoadEquipRes");

                    // Ornaments no longer worn are moved out of ornamentGoDic, so the loop below
                    // treats them as gone and ChangeOrnaments can destroy them.
                    ornamentUnequip.Clear();
                    foreach (var iter in ornamentGoDic)
                    {
                        if (!currentEquipList.Contains(iter.Key.ID))
                        {
                            ornamentUnequip.Add(iter.Key, iter.Value);
                        }
                    }
                    //已卸载的饰物从队列中删除
                    foreach (var iter in ornamentUnequip)
                    {
                        ornamentGoDic.Remove(iter.Key);
                    }
                    for (int i = 0; i < currentEquipList.Count; i++)
                    {
                        var equipDef = EquipData.GetData(currentEquipList[i]);
                        // A worn ornament that is already instantiated is reused. Non-ornament
                        // parts are always reloaded because the previous pass destroyed them after
                        // merging.
                        if (IsOrnament(equipDef))
                        {
                            if(ornamentGoDic.ContainsKey(equipDef))
                            {
                                continue;
                            }
                        }

                        string resName = equipDef.Res;
                        
                        // recommend entries and entries with no resource name have no part to
                        // load.
                        if (equipDef.Type == ModelType.recommend || string.IsNullOrEmpty(resName))
                        {
                            continue;
                        }
                        string resFullPath = GetResFullPath(resName);
                        if (string.IsNullOrEmpty(resFullPath))
                        {
                            Debug.LogErrorFormat("Equip not exsit. Equipid: {0}.", equipDef.ID);
                            continue;
                        }

                        // Each load is awaited before the next one starts, so parts enter
                        // combineGoCache in currentEquipList order, which sets the submesh and
                        // material order of the merged mesh.
                        await LoadRes(resFullPath, (go) =>
                        {
                            // Renderer.materials gives this instance its own material copies, so
                            // tinting them later affects only this avatar. A later part of the
                            // same type replaces the stored list.
                            if (modelTypeToChangeColor.Contains(equipDef.Type))
                            {
                                var materialList = new List<Material>();
                                var skinMeshRenderers =
                                    go.GetComponentsInChildren<SkinnedMeshRenderer>();
                                var meshRenderers =
                                    go.GetComponentsInChildren<MeshRenderer>();
                                foreach (var smr in skinMeshRenderers)
                                {
                                    materialList.AddRange(smr.materials);
                                }

                                foreach (var meshRenderer in meshRenderers)
                                {
                                    materialList.AddRange(meshRenderer.materials);
                                }

                                changeColorMaterialDic[equipDef.Type] = materialList;
                            }

                            if (IsOrnament(equipDef)) // 饰品
                            {
                                ornamentGoDic[equipDef] = go;
                            }
                            else
                            {
                                combineGoCache.Add(go);
                            }
                        });
                    }

                    // Both kept and removed ornaments are detached before merging. CombineObject
                    // gathers every transform under the skeleton to match bones by name, and
                    // ornament transforms left attached would be included in that search.
                    foreach (var iter in ornamentGoDic)
                    {
                        GameObject partGo = iter.Value;
                        partGo.transform.parent = null; // combine前饰品抛出父物体
                    }

                    foreach (var iter in ornamentUnequip)
                    {
                        GameObject partGo = iter.Value;
                        partGo.transform.parent = null; // combine前饰品抛出父物体
                    }

                    // 合并mesh
                    CombineObject(mainSkeleton);
                    // 更换饰品
                    ChangeOrnaments();
                    // 换色
                    foreach (var iter in currentModelColorDic)
                    {
                        // save is false, so replaying the stored colors leaves
                        // currentModelColorDic unchanged while it is being enumerated.
                        ChangeColor(iter.Key, iter.Value, false);
                    }

                    // The merged mesh holds its own copy of the combined geometry, so the source
                    // part instances can be destroyed once merging is done.
                    ClearCache();
                    OnEquipDone?.Invoke();
                    hasModel = true;
                    LogInfo("OnEquipDone");
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    ClearCache();
                }

                // Reset after both success and failure so that the next request can run.
                isLoadingEquip = false;
            }
            else
            {
                LogInfo("loading equip, skip this one");
            }
        }

        /// <summary>
        /// Replaces the skeleton's SkinnedMeshRenderer with one built from every part in
        /// combineGoCache. Each part's submeshes become combine instances, its bones are remapped
        /// by name onto the skeleton's transforms, and its materials are kept in order. With
        /// _combine set, the part textures are also packed into one 2048 square atlas, and the mesh
        /// is merged into a single submesh that uses one material.
        /// </summary>
        private void CombineObject(GameObject skeleton)
        {
            // Speaking is stopped first so that the mouth objects hanging under the skeleton are
            // destroyed before the skeleton's transforms are gathered, and the hidden body_extra
            // ornament is shown again.
            StopSpeaking();
            // 获得参与精简的骨骼
            List<Transform> tranList = new List<Transform>();
            // The true argument includes inactive transforms, so bones under disabled objects can
            // still be matched.
            tranList.AddRange(skeleton.GetComponentsInChildren<Transform>(true));
            List<Material> combineMaterials = new List<Material>();
            List<CombineInstance> instanceArray = new List<CombineInstance>();
            List<Transform> bones = new List<Transform>();

            List<Vector2[]> uvArray = null;
            Material mat = null;

            Texture2D combineTexture = null;
            foreach (var go in combineGoCache)
            {
                var smr = go.GetComponentInChildren<SkinnedMeshRenderer>();
                if (smr != null)
                {
                    combineMaterials.AddRange(smr.materials);
                    for (int j = 0; j < smr.sharedMesh.subMeshCount; j++)
                    {
                        CombineInstance instance = new CombineInstance();
                        instance.mesh = smr.sharedMesh;
                        instance.subMeshIndex = j;
                        instanceArray.Add(instance);
                    }

                    // Each part bone is matched to the first skeleton transform with the same
                    // name, and the matches are appended part after part, in the same order as the
                    // instances.
                    for (int j = 0; j < smr.bones.Length; j++)
                    {
                        for (int i = 0; i < tranList.Count; i++)
                        {
                            if (smr.bones[j].name.Equals(tranList[i].name))
                            {
                                bones.Add(tranList[i]);
                                break;
                            }
                        }
                    }

                }
            }

            //合并材质
            if (_combine)
            {
                var shader = Shader.Find("FlexibleCelShader/Cel Outline");
                mat = new Material(shader);

                // 修改uv，将游戏对象上多个材质的材质球的贴图修改为了一张新的贴图
                uvArray = new List<Vector2[]>();
                var textures = new List<Texture2D>();
                for (int i = 0; i < combineMaterials.Count; i++)
                {
                    textures.Add(combineMaterials[i].GetTexture("_MainTex") as Texture2D);
                }

                combineTexture = new Texture2D(COMBINE_TEXTURE_MAX, COMBINE_TEXTURE_MAX, TextureFormat.RGBA32, true);
                // PackTextures returns one rectangle per texture in 0 to 1 atlas coordinates, here
                // with zero padding.
                var rect = combineTexture.PackTextures(textures.ToArray(), 0);
                mat.mainTexture = combineTexture;

                //获取新贴图上UV的位置，修改uv坐标，不然会导致贴图的UV位置对不上
                for (int i = 0; i < instanceArray.Count; i++)
                {
                    Vector2[] preUVs = instanceArray[i].mesh.uv;
                    Vector2[] newUVs = new Vector2[preUVs.Length];
                    for (int j = 0; j < preUVs.Length; j++)
                    {
                        // Maps each UV into its atlas rectangle. With a rect of x 0.5, y 0, width
                        // 0.5 and height 0.5, a UV of (0.2, 0.4) becomes (0.6, 0.2).
                        newUVs[j] = new Vector2(preUVs[j].x * rect[i].width + rect[i].x,
                            preUVs[j].y * rect[i].height + rect[i].y);
                    }
                    // The original UVs are stored because the shared part mesh is modified in
                    // place; they are restored after combining.
                    uvArray.Add(instanceArray[i].mesh.uv);
                    instanceArray[i].mesh.uv = newUVs;
                }
            }

            var legacySmr = skeleton.GetComponent<SkinnedMeshRenderer>();
            if (legacySmr != null)
            {
                // DestroyImmediate is needed because Destroy waits until the end of the frame, and
                // Unity refuses to add a second renderer to the same GameObject.
                UnityEngine.Object.DestroyImmediate(legacySmr);
            }
            SkinnedMeshRenderer finalSMR = skeleton.AddComponent<SkinnedMeshRenderer>();

            finalSMR.sharedMesh = new Mesh();
            // With mergeSubMeshes false, every instance stays its own submesh and lines up one to
            // one with the materials assigned below. useMatrices false ignores the part transforms
            // and keeps the meshes' own vertex positions.
            finalSMR.sharedMesh.CombineMeshes(instanceArray.ToArray(), _combine, false);
            finalSMR.bones = bones.ToArray();
            if (_combine)
            {
                finalSMR.material = mat;

                //还原模型uv
                for (int i = 0; i < instanceArray.Count; i++)
                {
                    instanceArray[i].mesh.uv = uvArray[i];
                }
            }
            else
            {
                finalSMR.materials = combineMaterials.ToArray();
            }
        }

        // 脖子、耳朵、耳朵，猫耳形状的饰品
        // Head/LeftEar
        // Head/Neck
        // Head/RightEar
        private void ChangeOrnaments()
        {
            foreach (var iter in ornamentUnequip)
            {
                GameObject partGo = iter.Value;
                UnityEngine.Object.Destroy(partGo);
            }

            foreach (var iter in ornamentGoDic)
            {
                GameObject partGo = iter.Value;
                var equipDef = iter.Key;
                if (!string.IsNullOrEmpty(equipDef.HoldPartName))
                {
                    var refTran =
                        TransformExtensions.FindRecursive(mainSkeleton.transform, equipDef.HoldPartName);
                    if (refTran != null)
                    {
                        partGo.transform.parent = refTran;
                        partGo.transform.localPosition = Vector3.zero;
                        partGo.transform.localEulerAngles = Vector3.zero;
                        partGo.transform.localScale = Vector3.one;
                        partGo.name = equipDef.Res;
                        if (mainSkeleton.transform.parent != null)
                        {
                            SetLayerRecursively(partGo.transform,
                                mainSkeleton.transform.parent.gameObject.layer);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the materials for a type, looks up the color string at colorIndex in that type's
        /// first color row, and writes it into each material's _Color; with no matching row the
        /// color stays white. recommend tints the head_extra and pantsRealShorts materials, and
        /// shoes tints only the first material whose name contains the given substring. The indexed
        /// types need materials in changeColorMaterialDic, which exist only after their parts load,
        /// or the indexer throws. colorIndex must fall inside the row's ColorList.
        /// </summary>
        public void ChangeColor(ModelType modelType, int colorIndex, bool save = true)
        {
            var materialList = new List<Material>();
            if (modelType == ModelType.recommend)
            {
                materialList.AddRange(changeColorMaterialDic[ModelType.head_extra]);
                materialList.AddRange(changeColorMaterialDic[ModelType.pantsRealShorts]);
            }
            else if (modelType == ModelType.shoes)
            {
                // 只修改激活材质的颜色 而不是所有材质 
                foreach (var mat in changeColorMaterialDic[ModelType.shoes])
                {
                    if (mat.name.Contains("tongkong"))
                    {
                        materialList.Add(mat);
                        break;
                    }
                }
            }
            else if (modelTypeToChangeColor.Contains(modelType))
            {
                materialList.AddRange(changeColorMaterialDic[modelType]);
            }

            if (materialList.Count > 0)
            {
                Color color = Color.white;
                foreach (var equipColor in EquipColorData.EquipColorList)
                {
                    if (equipColor.Type == modelType)
                    {
                        ColorUtility.TryParseHtmlString(equipColor.ColorList[colorIndex], out color);
                        break;
                    }
                }

                foreach (var mat in materialList)
                {
                    if (mat.HasColor("_Color"))
                    {
                        mat.SetColor("_Color", color);
                    }
                    else
                    {
                        Log.Error($"[Player3D] material {mat.name} doesn't has color property '_Color'");
                    }
                }

                // The index is recorded only when some material was found and save is true.
                if (save)
                {
                    currentModelColorDic[modelType] = colorIndex;
                }

                LogInfo($"{modelType} set color success");
            }
        }

        /// <summary>
        /// Flips between the open and closed mouth objects, waiting FSTask.Delay(150) between
        /// flips, until StopSpeaking clears isSpeaking. A second call while speaking does nothing,
        /// and the body_extra ornament is hidden for the duration. LoadMouth requests the mouth
        /// objects without waiting, so the first flips may run before they exist, which the
        /// null-conditional calls allow.
        /// </summary>
        public async void StartSpeaking()
        {
            if (isSpeaking)
                return;
            isSpeaking = true;
            if (mouthOpenObj == null)
            {
                LoadMouth(1050, true);
            }

            if (mouthCloseObj == null)
            {
                LoadMouth(1008, false);
            }

            var mouthOpen = true;

            for (int i = 0; i < currentEquipList.Count; i++)
            {
                var equipDef = EquipData.GetData(currentEquipList[i]);
                if (equipDef.Type == ModelType.body_extra && ornamentGoDic.ContainsKey(equipDef))
                {
                    ornamentGoDic[equipDef].SetActive(false);
                    break;
                }
            }

            while (isSpeaking)
            {
                mouthCloseObj?.SetActive(!mouthOpen);
                mouthOpenObj?.SetActive(mouthOpen);
                mouthOpen = !mouthOpen;

                await FSTask.Delay(150);
            }
        }

        /// <summary>
        /// Ends the StartSpeaking loop, destroys both mouth objects so that the next call reloads
        /// them, and shows the body_extra ornament again.
        /// </summary>
        public void StopSpeaking()
        {
            if (!isSpeaking)
                return;
            isSpeaking = false;

            if (mouthOpenObj != null)
            {
                UnityEngine.Object.DestroyImmediate(mouthOpenObj);
                mouthOpenObj = null;
            }

            if (mouthCloseObj != null)
            {
                UnityEngine.Object.DestroyImmediate(mouthCloseObj);
                mouthCloseObj = null;
            }

            for (int i = 0; i < currentEquipList.Count; i++)
            {
                var equipDef = EquipData.GetData(currentEquipList[i]);
                if (equipDef.Type == ModelType.body_extra && ornamentGoDic.ContainsKey(equipDef))
                {
                    ornamentGoDic[equipDef].SetActive(true);
                    break;
                }
            }
        }

        /// <summary>
        /// Instantiates an equipment part and attaches it to the bone named by its HoldPartName, as
        /// ChangeOrnaments does for ornaments, but gives it the skeleton's own layer. Open selects
        /// which mouth field receives it.
        /// </summary>
        void LoadMouth(int equipId, bool Open)
        {
            var equipDef = EquipData.GetData(equipId);
            string resName = equipDef.Res;
            string fullPath = GetResFullPath(resName);
            LoadRes(fullPath, (partGo) =>
            {
                if (Open)
                {
                    mouthOpenObj = partGo;
                }
                else
                {
                    mouthCloseObj = partGo;
                }

                if (!string.IsNullOrEmpty(equipDef.HoldPartName))
                {
                    var refTran =
                        TransformExtensions.FindRecursive(mainSkeleton.transform, equipDef.HoldPartName);
                    if (refTran != null)
                    {
                        partGo.transform.parent = refTran;
                        partGo.transform.localPosition = Vector3.zero;
                        partGo.transform.localEulerAngles = Vector3.zero;
                        partGo.transform.localScale = Vector3.one;
                        partGo.name = equipDef.Res;
                        SetLayerRecursively(partGo.transform, mainSkeleton.gameObject.layer);
                    }
                }
            });
        }

        /// <summary>
        /// Assigns the layer to the transform and every descendant, depth first.
        /// </summary>
        private void SetLayerRecursively(Transform transform, int layer)
        {
            transform.gameObject.layer = layer;
            foreach (Transform child in transform)
            {
                if (child != null)
                {
                    SetLayerRecursively(child, layer);
                }
            }
        }

        /// <summary>
        /// Clears the outfit, color, material and ornament state and marks the model unloaded. The
        /// skeleton is destroyed only when destroyObj is true, and ornaments attached to its bones
        /// go with it.
        /// </summary>
        public void Destroy(bool destroyObj = true)
        {
            LogInfo("Destroy Player3DModel");
            if (destroyObj)
            {
                UnityEngine.Object.Destroy(mainSkeleton);
                mainSkeleton = null;
            }

            savedEquipList.Clear();
            currentEquipList.Clear();
            savedModelColorDic.Clear();
            currentModelColorDic.Clear();
            changeColorMaterialDic.Clear();
            ornamentGoDic.Clear();
            hasModel = false;
        }

        /// <summary>
        /// Destroys the part instances loaded for merging and releases every loader that LoadRes
        /// collected since the last clear.
        /// </summary>
        private void ClearCache()
        {
            foreach (var item in combineGoCache)
            {
                UnityEngine.Object.DestroyImmediate(item);
            }
            combineGoCache.Clear();

            foreach (var item in bundleCaches)
            {
                item.Release();
            }

            bundleCaches.Clear();
        }

        /// <summary>
        /// 预览返回大厅还原模型角度
        /// </summary>
        public void TweenToDefauldRotation()
        {
            // Nothing starts when the rotation is already zero. The getter maps angles above 180
            // to negative values, so 270 becomes -90 and the turn back to 0 takes the short way.
            // The tween runs for 0.2 seconds with OutQuad easing and forces x and z to 0.
            if (mainSkeleton.transform.localEulerAngles != Vector3.zero)
            {
                rotationBackTweener?.Kill();
                rotationBackTweener = DOTween.To(() => 
                {
                    var angle = mainSkeleton.transform.localEulerAngles.y;
                    if (angle > 180)
                    {
                        angle -= 360;
                    }
                    return angle;
                }, v => mainSkeleton.transform.localEulerAngles = new Vector3(0f, v, 0f), 0, 0.2f).SetEase(Ease.OutQuad);
            }
        }

        /// <summary>
        /// 回到关卡中断动画（之前播放了回到世界的动画，还没有播完关卡回来了）
        /// </summary>
        public void AbortTweenBack()
        {
            rotationBackTweener?.Kill();
        }

        /// <summary>
        /// Cross-fades into the named Animator state over 0.2 of normalized transition time;
        /// nothing happens without a skeleton or an Animator.
        /// </summary>
        public void PlayAnimation(string aniName)
        {
            if (mainSkeleton != null && mainSkeleton.GetComponent<Animator>())
            {
                mainSkeleton.GetComponent<Animator>().CrossFade(aniName, 0.2f);
            }
        }

        /// <summary>
        /// Performs the same cross-fade, into the state named idle.
        /// </summary>
        public void CrossFadeIdle()
        {
            if (mainSkeleton != null && mainSkeleton.GetComponent<Animator>())
            {
                mainSkeleton.GetComponent<Animator>().CrossFade("idle", 0.2f);
            }
        }

        /// <summary>
        /// Waits for the asset load and keeps the loader in bundleCaches. On success it hands a
        /// fresh instance of the loaded prefab to OnLoad. On failure OnLoad is not called, so
        /// callers keep their previous state.
        /// </summary>
        public async FSTask LoadRes(string path, Action<GameObject> OnLoad)
        {
            var task = AssetLoader.StartLoad(path, (isOk, obj) => {}, true, false);
            await task.WaitForCompletion();
            bundleCaches.Add(task);
            
            if(task.isSuccess)
            {
                GameObject go = task.asset as GameObject;
                go = UnityEngine.Object.Instantiate(go);
                OnLoad?.Invoke(go);
                go = null;
            }
            else
            {
                task.Release();
            }
        }

        /// <summary>
        /// The text before the first underscore names the subfolder, so hat_red01 becomes
        /// model/player/parts/hat/hat_red01.prefab. A name with no underscore is logged and yields
        /// an empty string, which LoadEquipRes skips.
        /// </summary>
        private string GetResFullPath(string resName, string subfix = ".prefab")
        {
            string[] split = resName.Split('_');
            if (split.Length < 2)
            {
                Debug.LogError("Equip res format error! name=" + resName);
                return string.Empty;
            }

            string typeDictName = split[0];
            string fullName = typeDictName + "/" + resName + subfix;
            string path = rootPath + "/" + fullName;
            
            return path;
        }

        /// <summary>
        /// Returns the ColorList of the first color row for the type, or null when none exists.
        /// </summary>
        private string[] GetColorArrayByType(ModelType type)
        {
            string[] res = null;
            foreach(var equipColorData in EquipColorData.EquipColorList)
            {
                if (equipColorData.Type == type)
                {
                    res = equipColorData.ColorList;
                    break;
                }
            }

            return res;
        }

        /// <summary>
        /// Items with a hold bone are ornaments attached by ChangeOrnaments; all others are merged
        /// into the skeleton mesh.
        /// </summary>
        private bool IsOrnament(EquipData equipDef)
        {
            return !string.IsNullOrEmpty(equipDef.HoldPartName);
        }

        /// <summary>
        /// Prefixes messages with the avatar tag and logs them at debug level.
        /// </summary>
        private void LogInfo(string msg)
        {
            Log.Debug($"[Player3D] {msg}");
        }
    }
}
