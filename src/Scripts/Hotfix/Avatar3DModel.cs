/*
 * Manages one seat in a hand-up scene: it shows a student as either a dressed, animated 3D
 * character or a 2D prefab under a parent transform, and keeps a name label placed over it.
 * UpdateStudent is the entry point; it resets the seat, chooses the 3D or 2D path from Show3DModel
 * and whether an id is present, loads the model, and then removes stray children of Parent. HandUp
 * and SetDragVideoShow drive animation and particle effects on that model. Asset loaders are
 * collected during loading and released together by Reset. Update must run regularly for the label
 * to follow the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using LitJson;
using Scripts.Application;
using Scripts.Application.Models;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using UnityObject = UnityEngine.Object;

namespace Scripts.Hotfix
{
    public class Avatar3DModel
    {
        public int Order { get; private set; }
        public bool Show3DModel { get; private set; }
        public Transform Parent { get; private set; }
        public string Id { get; private set; }
        public string Name { get; private set; }
        public bool IsOffline { get; private set; }

        private readonly string[] idleStates =
            { "guanzhong_idle", "guanzhong_idle2", "guanzhong_idle3", "guanzhong_idle4" };

        private readonly string[] handUpStates = { "jushou", "jushoux10", "jushoux25", "jushoux40" };
        private readonly string selectMeStates = "xuanzhong";
        /// <summary>
        /// Particle systems found under the "efNode" child, in child order. The index of each one
        /// matches the hand-up tier chosen in PlayHandUpAnim.
        /// </summary>
        private List<ParticleSystem> m_EfNodes;
        private HandUpStudentNameItem m_NameItem;
        private Camera m_Camera;
        private Player3DModel m_3DModel;
        private Transform m_HairNode;
        private Animator m_Animator;
        private Transform m_2DModel;
        private Material m_2DModelMat;
        /// <summary>
        /// Every loader started by LoadPrefab or LoadRes is recorded here so that Reset can release
        /// them all at once.
        /// </summary>
        private List<AssetLoader> m_BundleCaches;
        private AppProxy m_AppProxy;
        private PresetPlayerData m_CfgData;

        /// <summary>
        /// Set when the shown student's id equals the logged-in user's id. It only changes the
        /// label's height offset in UpdateNameItemPosition.
        /// </summary>
        private bool m_IsSelf;

        public Avatar3DModel(int order, bool show3DModel, Transform parent, HandUpStudentNameItem mNameItem,
            Camera camera)
        {
            Order = order;
            Show3DModel = show3DModel;
            Parent = parent;
            m_NameItem = mNameItem;
            m_Camera = camera;
            m_BundleCaches = new List<AssetLoader>();
            m_AppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            m_EfNodes = new List<ParticleSystem>();
            // Effects start hidden. A Parent with no "efNode" child leaves the list empty, so
            // hand-up then plays only the animation.
            var efNode = Parent.Find("efNode");
            if (efNode != null)
            {
                for (int i = 0; i < efNode.childCount; i++)
                {
                    var t = efNode.GetChild(i);
                    var particle = t.GetComponent<ParticleSystem>();
                    if (particle != null)
                    {
                        particle.gameObject.SetActive(false);
                        m_EfNodes.Add(particle);
                    }
                }
            }
        }

        /// <summary>
        /// Because UpdateStudent clears IsOffline before it tests this, the default-model branches
        /// there are taken only when the id is null or empty.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(Id) || (!string.IsNullOrEmpty(Id) && IsOffline);

        public bool HaveModel => m_3DModel != null || m_2DModel != null;

        public async FSTask UpdateStudent(string id, string name, PresetPlayerData cfgData = null)
        {
            // For the same non-empty id only the label text is refreshed, so the loaded model and
            // any running animation stay as they are.
            var sameStudent = !string.IsNullOrEmpty(id) && id == Id;
            if (sameStudent)
            {
                m_NameItem.Refresh(id, name);
                return;
            }

            //不同一个学生
            Reset(false);

            Id = id;
            Name = name;
            IsOffline = false;
            // This compares the string id with the numeric user id converted to text.
            m_IsSelf = Id == m_AppProxy.UserInfo.id.ToString();


            m_CfgData = cfgData;
            if (cfgData != null)
            {
                // Preset data overrides the passed name. Load2DModel can still replace m_CfgData
                // afterwards, but Name keeps this value.
                Name = m_CfgData.Name;
            }

            // The previous 3D object is captured before a new Player3DModel replaces the
            // reference. It is destroyed only after the new model has loaded, so the seat is not
            // left empty while loading.
            var oldRole = m_3DModel?.gameObject != null ? m_3DModel.gameObject : null;

            if (Show3DModel)
            {
                m_3DModel = new Player3DModel();

                if (IsEmpty)
                {
                    await LoadDefault3DModel();
                }
                else
                {
                    await Load3DModel();
                }
            }
            else
            {
                if (IsEmpty)
                {
                    await LoadDefault2DModel();
                }
                else
                {
                    await Load2DModel();
                }
            }

            if (oldRole != null)
            {
                UnityObject.Destroy(oldRole);
            }

            m_NameItem.Refresh(Id, Name);

            //把不可能出现的子物体destroy掉
            for (var i = 0; i < Parent.childCount; i++)
            {
                var child = Parent.GetChild(i);
                if (child.name.Contains("efNode"))
                {
                    continue;
                }

                bool match = false;
                if (m_3DModel != null && m_3DModel.gameObject != null)
                {
                    match = match || child == m_3DModel.gameObject.transform;
                }

                if (m_2DModel != null)
                {
                    match = match || child == m_2DModel;
                }

                if (!match)
                {
                    UnityObject.Destroy(child.gameObject);
                    Debug.Log("Avatar3DModel destroy invaild child " + child.name);
                }
            }
        }


        public void Update()
        {
            UpdateNameItemPosition();
        }

        public void Offline()
        {
            IsOffline = true;
        }

        /// <summary>
        /// When destroy3DModelObj is false, m_3DModel and m_HairNode are kept. UpdateStudent relies
        /// on this to read the old object afterwards. The 2D model is destroyed in both cases.
        /// </summary>
        public void Reset(bool destroy3DModelObj)
        {
            Id = string.Empty;
            Name = string.Empty;
            IsOffline = false;
            m_CfgData = null;
            m_NameItem.SetVisible(false);
            m_3DModel?.Destroy(destroy3DModelObj);
            if (destroy3DModelObj)
            {
                m_3DModel = null;
                m_HairNode = null;
            }

            if (m_2DModel != null)
            {
                UnityObject.Destroy(m_2DModel.gameObject);
            }

            m_2DModel = null;
            m_2DModelMat = null;

            for (var i = 0; i < m_EfNodes.Count; i++)
            {
                m_EfNodes[i].gameObject.SetActive(false);
            }

            foreach (var load in m_BundleCaches)
            {
                load.Release();
            }

            m_BundleCaches.Clear();
        }

        private async FSTask Load3DModel()
        {
            // If the skeleton yields no gameObject, nothing below runs: no outfit is requested and
            // no animation is started.
            await m_3DModel.LoadSkeletonNew();

            if (m_3DModel.gameObject != null)
            {
                m_3DModel.gameObject.transform.SetParent(Parent);
                m_3DModel.gameObject.transform.Reset();
                m_HairNode = m_3DModel.gameObject.transform.FindRecursive("hair-gd");
                m_Animator = m_3DModel.gameObject.transform.GetComponent<Animator>();

                long roleID = 0;
                // A non-numeric id leaves roleID at 0, and that value is still sent to the
                // request.
                long.TryParse(Id, out roleID);
                var api = WebAPI.Instance;
                await api.RequestEquipsOnDress(roleID);

                // Any exception while reading the responses is only logged. For example, the
                // dictionary Add below throws if two makeup items share a ModelType. In that case
                // Initialize is skipped, but the idle animation still starts.
                try
                {
                    if (api.errorCode != 0)
                    {
                        VeryFacade.Instance.ShowHint("网络错误", false);
                    }
                    else
                    {
                        var data = api.requestedData["data"];

                        if (data != null && data.Count > 0)
                        {
                            var itemIds = new List<int>();
                            var dic = new Dictionary<ModelType, int>();

                            foreach (var key in data.Keys)
                            {
                                itemIds.Add(data[key].ReadInt("itemId", 0));
                            }

                            // Makeup is requested only when the equipment list is non-empty. Its
                            // item ids are appended after the equipment ids, and its colorId is
                            // stored per equipment type.
                            api = WebAPI.Instance;
                            await api.RequestMakeupOnDress(roleID);

                            data = api.requestedData["data"];
                            if (data != null && data.Count > 0)
                            {
                                foreach (var key in data.Keys)
                                {
                                    var colorData = data[key];
                                    var itemID = colorData.ReadInt("itemId", 0);
                                    var eData = EquipData.GetData(itemID);
                                    var colorId = colorData.ReadInt("colorId", 0);

                                    itemIds.Add(itemID);
                                    dic.Add(eData.Type, colorId);
                                }
                            }

                            m_3DModel.Initialize(itemIds, dic);
                        }
                        else
                        {
                            // An empty equipment response initializes the model with no items and
                            // no colors.
                            m_3DModel.Initialize(null, null);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Avatar3DModel LoadModel: " + e.Message);
                }

                PlayIdleAnim();
            }
        }

        private async FSTask LoadDefault3DModel()
        {
            await m_3DModel.LoadSkeletonNew();

            if (m_3DModel.gameObject != null)
            {
                m_3DModel.gameObject.transform.SetParent(Parent);
                m_3DModel.gameObject.transform.Reset();
                m_HairNode = m_3DModel.gameObject.transform.FindRecursive("hair-gd");
                m_Animator = m_3DModel.gameObject.transform.GetComponent<Animator>();


                // This requires m_CfgData to be set and ModelColor to hold at least five entries.
                // They map in order to hair, head, top, bottom and shoe.
                var dic = new Dictionary<ModelType, int>();
                dic.Add(ModelType.hair, m_CfgData.ModelColor[0]);
                dic.Add(ModelType.head, m_CfgData.ModelColor[1]);
                dic.Add(ModelType.top, m_CfgData.ModelColor[2]);
                dic.Add(ModelType.bottom, m_CfgData.ModelColor[3]);
                dic.Add(ModelType.shoe, m_CfgData.ModelColor[4]);

                m_3DModel.Initialize(m_CfgData.Model.ToList(), dic);
                PlayIdleAnim();
            }
        }

        private async FSTask Load2DModel()
        {
            // A random preset is chosen every time, whatever cfgData was passed to UpdateStudent.
            m_CfgData = PresetPlayerData.PresetPlayerList[UnityEngine.Random.Range(0, PresetPlayerData.PresetPlayerList.Count)];
            await LoadDefault2DModel();
        }

        private async FSTask LoadDefault2DModel()
        {
            // The prefab path is built from the preset's Icon value.
            var path = "model/handup/prefab/" + m_CfgData.Icon + ".prefab";
            await LoadPrefab(path, (instance) =>
            {
                m_2DModel = instance.transform;
                m_2DModel.SetParent(Parent);
                m_2DModel.Reset();
            });
        }

        /// <summary>
        /// The trailing Update(0) makes the animator evaluate the new state immediately instead of
        /// waiting for the next frame. Every call is null-conditional, so a 2D seat with no
        /// animator does nothing.
        /// </summary>
        private void PlayAnimation(string stateName, bool crossFade = true, float crossTime = 0.1f)
        {
            if (crossFade)
            {
                m_Animator?.CrossFade(stateName, crossTime, 0, 0f);
            }
            else
            {
                m_Animator?.Play(stateName, 0, 0);
            }

            m_Animator?.Update(0);
        }

        private void PlayIdleAnim()
        {
            // Range with integer arguments excludes the upper bound, so the result is 0 to 3,
            // matching the four idle states.
            var random = UnityEngine.Random.Range(0, 4);
            PlayAnimation(idleStates[random]);
        }

        private void PlayHandUpAnim(int times)
        {
            if (m_Animator != null)
            {
                // Tiers are times below 10, below 25, below 40, and 40 or more. For example, times
                // = 30 gives index 2, which selects the third hand-up state and the third effect.
                var index = times < 10 ? 0 : (times < 25 ? 1 : (times < 40 ? 2 : 3));
                PlayAnimation(handUpStates[index]);
                // Clearing earlier timers means each new hand-up restarts the 2-second countdown
                // back to idle. It also drops any pending effect-hide timer, which the
                // deactivation loop below makes up for.
                TimerSystem.Instance.ClearAll(this);
                TimerSystem.Instance.TimeOnce(this, 2f, PlayIdleAnim);

                for (int i = 0; i < m_EfNodes.Count; i++)
                {
                    m_EfNodes[i].gameObject.SetActive(false);
                }

                // The matching effect plays only if efNode has enough particle children. The
                // effect is hidden again after 1 second.
                if (index < m_EfNodes.Count)
                {
                    m_EfNodes[index].gameObject.SetActive(true);
                    m_EfNodes[index].Play();
                    TimerSystem.Instance.TimeOnce(this, 1f, () =>
                    {
                        m_EfNodes[index].gameObject.SetActive(false);
                    });
                }
            }
        }


        public void HandUp(int times)
        {
            m_NameItem.HandUp(true);
            PlayHandUpAnim(times);
        }

        public void SetDragVideoShow(bool show)
        {
            // The label is hidden while the video is shown. When the video is hidden, the model
            // also returns to a random idle state.
            SetNameItemShow(!show);
            if (!show)
            {
                PlayIdleAnim();
            }
        }

        public void SetNameItemShow(bool show)
        {
            m_NameItem.SetVisible(show);
        }

        private void UpdateNameItemPosition()
        {
            if (!m_NameItem.Visible)
            {
                return;
            }

            // The label anchors to the hair node when a 3D model provides one. Otherwise it
            // anchors to Parent.
            var node = m_HairNode != null ? m_HairNode : Parent;
            if (node == null || m_Camera.targetTexture == null)
            {
                return;
            }

            // The label is placed a fixed height above the anchor, slightly lower for the user's
            // own seat.
            var worldPos = node.TransformPoint(new Vector3(0, m_IsSelf ? 1.62f : 1.7f, 0));
            var screenPos = m_Camera.WorldToScreenPoint(worldPos);
            // WorldToScreenPoint measures y from the bottom, while the label is positioned from
            // the top. For example, on a 512-pixel-high target texture, a screen y of 400 becomes
            // 112.
            screenPos.y = m_Camera.targetTexture.height - screenPos.y;
            m_NameItem.Component.position = screenPos;
        }


        #region 本地化加载

        /// <summary>
        /// 加载prefab
        /// </summary>
        /// <param name="path">包相对路径</param>
        /// <param name="OnLoad">物体加载完后的回调</param>
        /// <returns></returns>
        private async FSTask LoadPrefab(string path, Action<GameObject> OnLoad)
        {
            // The completion callback is empty. The result is read from the loader after awaiting
            // WaitForCompletion.
            AssetLoader asset = AssetLoader.StartLoad(path, delegate(bool isOk, UnityEngine.Object obj) { }, true, false);
            await asset.WaitForCompletion();
            m_BundleCaches.Add(asset);
            if (asset.isSuccess)
            {
                var prefab = asset.asset as GameObject;
                // OnLoad receives the fresh instance, and the caller is responsible for parenting
                // it and later destroying it.
                var instance = GameObject.Instantiate(prefab);                
                OnLoad?.Invoke(instance);
            }
            else
            {
                // A failed loader is released right away, but it has already been added to
                // m_BundleCaches.
                asset.Release();
            }
        }

        private async FSTask LoadRes<T>(string path, Action<T> OnLoad) where T : class
        {
            AssetLoader asset = AssetLoader.StartLoad(
                path,
                delegate(bool isOk, UnityObject res) { },
                true, false);

            await asset.WaitForCompletion();
            m_BundleCaches.Add(asset);
            if (asset.isSuccess)
            {
                // A loaded asset that is not of type T reaches OnLoad as null.
                OnLoad?.Invoke(asset.asset as T);
            }
            else
            {
                asset.Release();
            }
        }

        #endregion
    }
}
