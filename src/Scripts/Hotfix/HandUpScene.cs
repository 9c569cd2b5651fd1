/*
 * Loads a 3D stage prefab, parks it at a fixed far position, and renders it through its own camera
 * into a temporary render texture. Each late update copies that texture into a Texture2D shown by
 * a FairyGUI loader. Construction starts the loading, while Show and Hide attach or detach the
 * per-frame handlers and create or free the textures. A self model and eight slot models are
 * matched to user ids: UpdateStudents marks absent ids offline, places present ones and fills
 * empty slots with random preset players, and HandUp finds or takes a slot and calls HandUp on it.
 */
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Scripts.Application.Models;
using VeryFS.Framework.App;
using System.Collections.Generic;
namespace Scripts.Hotfix
{
    public class HandUpScene
    {
        /// <summary>
        /// Number of slot nodes (node1 to node8) and slot models; also the point where
        /// GenerateOrderId wraps back to slot 0.
        /// </summary>
        private static int s_MaxCount = 8;
        private static int s_MinCount = 2;
        Transform m_Root;
        Camera m_Camera;
        Transform m_Mask;
        Transform m_ModelNode;
        Transform m_SelfNode;
        List<Transform> m_Nodes;
        HandUpStudentNameItem m_SelfNameItem;
        List<HandUpStudentNameItem> m_NameItems;
        GLoader m_RenderTarget;
        RenderTexture m_Rt;
        Texture2D m_Tex;
        Avatar3DModel m_Self3DModel;
        List<Avatar3DModel> m_Avatar3DModels;
        /// <summary>
        /// Highest slot index handed out by GenerateOrderId, where -1 means none yet; Show and Hide
        /// reset it to -1.
        /// </summary>
        int m_LastUseNodeId;
        AppProxy m_AppProxy;
        private List<PresetPlayerData> m_PlayerData;
        private static string s_RootPath = "model/handup/prefab/HandUp3D.prefab";
        public bool Inited { get; private set; }

        private string SelfId => m_AppProxy.UserInfo.id.ToString();
        public HandUpScene(HandUpStudentNameItem selfNameItem, List<HandUpStudentNameItem> nameItems, GLoader renderTarget)
        {
            m_SelfNameItem = selfNameItem;
            m_NameItems = nameItems;
            m_RenderTarget = renderTarget;
            m_Nodes = new List<Transform>();
            m_Avatar3DModels = new List<Avatar3DModel>();
            m_AppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            m_PlayerData = new List<PresetPlayerData>();
            Inited = false;
            // Init is started without being awaited, so the constructor returns before loading
            // ends; Inited turns true only once all models exist.
            Init();
        }

        async FSTask Init()
        {
            if (!Inited)
            {
                // The callback runs only when the prefab loaded; it hides the instance, keeps it
                // across scene loads and places it at (-1000, 0, 1000).
                await LoadPrefab(s_RootPath, (obj) =>
                {
                    m_Root = obj.transform;
                    m_Root.gameObject.SetActive(false);
                    GameObject.DontDestroyOnLoad(m_Root.gameObject);
                    m_Root.position = new Vector3(-1000, 0, 1000);
                });
                m_Camera = m_Root.Find("Camera").GetComponent<Camera>();
                // m_Rt is still null on the first load; Show later gives the camera its real
                // render texture.
                m_Camera.targetTexture = m_Rt;
                m_Mask = m_Root.Find("mask");
                m_ModelNode = m_Root.Find("modelNode");
                m_SelfNode = m_ModelNode.Find("selfNode");
                m_Nodes.Clear();
                for (int i = 1; i <= s_MaxCount; i++)
                {
                    m_Nodes.Add(m_ModelNode.Find($"node{i}"));
                }
                // Non-low-memory devices pass true to the self model and all eight slots.
                // Low-memory devices that are not iPhone and report more than 2048 MB pass true
                // only to the self model, because useMLCount stays 0. Low-memory iPhones pass
                // false everywhere.
                var useML = false;
                var useMLCount = 0;
                if (DeviceInfo.LowMemoryDevice)
                {
                    if (UnityEngine.Application.platform != RuntimePlatform.IPhonePlayer)
                    {
                        useML = SystemInfo.systemMemorySize > 2048;
                    }
                }
                else
                {
                    useML = true;
                    useMLCount = s_MaxCount;
                }
                m_Self3DModel = new Avatar3DModel(-1, useML, m_SelfNode, m_SelfNameItem, m_Camera);
                m_Avatar3DModels.Clear();
                for (var i = 0; i < s_MaxCount; i++)
                {
                    // Slot i uses node{i+1} and name item i, so m_NameItems must hold at least
                    // eight entries.
                    var model = new Avatar3DModel(i, i < useMLCount, m_Nodes[i], m_NameItems[i], m_Camera);
                    m_Avatar3DModels.Add(model);
                }
                Inited = true;
            }
        }

        public async FSTask Show()
        {
            while (!Inited)
            {
                // Waits in fixed steps until loading has finished.
                await FSTask.Delay(5000);
            }
            m_Root.gameObject.SetActive(true);
            // Removing before adding keeps repeated Show calls from subscribing the same handler
            // twice.
            AppModule.onUpdate -= Update;
            AppModule.onUpdate += Update;
            AppModule.onLateUpdate -= LateUpdate;
            AppModule.onLateUpdate += LateUpdate;
            m_Mask.gameObject.SetActive(false);
            if (m_Rt != null)
            {
                m_Rt.Release();
            }
            // Sized from the loader's current width and height with a 24-bit depth buffer, so a
            // 400x300 loader gets a 400x300 texture.
            m_Rt = RenderTexture.GetTemporary((int)m_RenderTarget.width, (int)m_RenderTarget.height, 24, RenderTextureFormat.Default);
            if (m_Camera != null)
            {
                m_Camera.targetTexture = m_Rt;
            }
            // Created only when absent; Hide destroys it, so the next Show builds one sized to the
            // new render texture.
            if (m_Tex == null)
            {
                m_Tex = new Texture2D(m_Rt.width, m_Rt.height, TextureFormat.ARGB32, false);
            }
            m_RenderTarget.texture = new NTexture(m_Tex);
            // Slot allocation starts again from the first node on each show.
            m_LastUseNodeId = -1;
        }

        public void Hide()
        {
            m_Root.gameObject.SetActive(false);
            AppModule.onUpdate -= Update;
            AppModule.onLateUpdate -= LateUpdate;
            if (m_Rt != null)
            {
                m_Rt.Release();
                m_Rt = null;
            }
            if (m_Tex != null)
            {
                GameObject.Destroy(m_Tex);
                m_Tex = null;
            }
            // Every model, the self model included, is reset with the flag true.
            m_Self3DModel.Reset(true);
            for (int i = 0; i < m_Avatar3DModels.Count; i++)
            {
                m_Avatar3DModels[i].Reset(true);
            }
            m_LastUseNodeId = -1;
        }

        void Update()
        {
            m_Self3DModel.Update();
            for (int i = 0; i < m_Avatar3DModels.Count; i++)
            {
                m_Avatar3DModels[i].Update();
            }
        }

        /// <summary>
        /// ReadPixels copies from whichever render texture is active, so m_Rt is made active, read
        /// into m_Tex and uploaded with Apply, then the active target is cleared. Nothing happens
        /// after Hide has freed the textures.
        /// </summary>
        void LateUpdate()
        {
            if (m_Tex == null || m_Rt == null)
            {
                return;
            }
            RenderTexture.active = m_Rt;
            m_Tex.ReadPixels(new Rect(0, 0, m_Rt.width, m_Rt.height), 0, 0);
            m_Tex.Apply();
            RenderTexture.active = null;
        }

        public async FSTask UpdateStudents(List<LiveStudentData> students)
        {
            // If loading has not finished, waits a single five-second delay; UpdateStudent returns
            // null without effect while Inited is false.
            if (!Inited)
            {
                await FSTask.Delay(5000);
            }
            // First pass: each occupied slot whose Id no longer appears in students has Offline
            // called on it.
            for (int i = 0; i < m_Avatar3DModels.Count; i++)
            {
                if (m_Avatar3DModels[i].IsEmpty)
                {
                    continue;
                }
                int j = i;
                var stuData = students.Find(item => item.UserId == m_Avatar3DModels[j].Id);
                if (stuData == null)
                {
                    m_Avatar3DModels[i].Offline();
                }
            }
            // The local user always maps to the self model; the returned tasks are discarded, so
            // these updates run without being awaited here.
            _ = UpdateStudent(SelfId, m_AppProxy.UserInfo.nickname);
            for (int i = 0; i < students.Count; i++)
            {
                var item = students[i];
                if (item.UserId == SelfId)
                {
                    continue;
                }

                // With handUp false, a new student only takes the first empty slot within
                // 0..m_LastUseNodeId and otherwise gets no slot.
                _ = UpdateStudent(item.UserId, item.Name);
            }
            //预加载3d模型
            m_PlayerData.Clear();
            // The copied preset list lets each pick be removed, so every empty slot without a
            // model gets a different random preset; this needs at least as many presets as such
            // slots.
            m_PlayerData.AddRange(PresetPlayerData.PresetPlayerList);
            for (int i = 0; i < m_Avatar3DModels.Count; i++)
            {
                if (m_Avatar3DModels[i].IsEmpty && !m_Avatar3DModels[i].HaveModel)
                {
                    var index = Random.Range(0, m_PlayerData.Count);
                    m_Avatar3DModels[i].UpdateStudent(string.Empty, string.Empty, m_PlayerData[index]);
                    m_PlayerData.RemoveAt(index);
                }
            }
        }

        public async void HandUp(string id, string name, int times = 0)
        {
            if (!Inited)
            {
                return;
            }

            // handUp true lets GenerateOrderId advance or recycle a slot when none is empty;
            // HandUp is skipped if no model results.
            var model = await UpdateStudent(id, name, true);
            model?.HandUp(times);
        }

        public void SetDragVideoShow(bool show)
        {
            // While the drag video shows, the mask is on and slot name items are hidden; the self
            // model handles the flag itself.
            m_Mask.gameObject.SetActive(show);
            for (int i = 0; i < m_Avatar3DModels.Count; i++)
            {
                m_Avatar3DModels[i].SetNameItemShow(!show);
            }
            m_Self3DModel.SetDragVideoShow(show);
        }

        Avatar3DModel GetAvatar3DModel(string id)
        {
            Avatar3DModel model = null;
            // The self id resolves to the self model; otherwise the first slot with a matching Id
            // is used, or null if none matches.
            if (id == SelfId)
            {
                model = m_Self3DModel;
            }
            else
            {
                for (int i = 0; i < m_Avatar3DModels.Count; i++)
                {
                    if (m_Avatar3DModels[i].Id == id)
                    {
                        model = m_Avatar3DModels[i];
                        break;
                    }
                }
            }
            return model;
        }

        /// <summary>
        /// Returns the first empty slot in 0..m_LastUseNodeId. If there is none and handUp is true,
        /// it takes the next index even if occupied. Example: with m_LastUseNodeId 7, it resets to
        /// -1 and ++ yields 0, so slot 0 is reused. With -1 and handUp false, the loop never runs
        /// and -1 is returned.
        /// </summary>
        int GenerateOrderId(bool handUp)
        {
            int order = -1;
            for (int i = 0; i <= m_LastUseNodeId; i++)
            {
                if (m_Avatar3DModels[i].IsEmpty)
                {
                    order = i;
                    break;
                }
            }
            if (order == -1 && handUp)
            {
                if (m_LastUseNodeId >= s_MaxCount - 1)
                {
                    m_LastUseNodeId = -1;
                }
                order = ++m_LastUseNodeId;
            }
            return order;
        }

        /// <summary>
        /// Resolves an existing or newly chosen model for id and passes it id and name; returns
        /// null if not loaded or no slot was given.
        /// </summary>
        async FSTask<Avatar3DModel> UpdateStudent(string id, string name, bool handUp = false)
        {
            Avatar3DModel model = null;
            if (Inited)
            {
                model = GetAvatar3DModel(id);
                if (model == null)
                {
                    int order = GenerateOrderId(handUp);
                    if (order != -1)
                    {
                        model = m_Avatar3DModels[order];
                    }
                }
                if (model != null)
                {
                    await model.UpdateStudent(id, name);
                }
            }
            return model;
        }

        async FSTask LoadPrefab(string path, System.Action<GameObject> OnLoad)
        {
            // The completion callback is empty; the result is read after WaitForCompletion
            // instead.
            var loader = AssetLoader.StartLoad(path, (isOk, obj) =>
            {
            });
            await loader.WaitForCompletion();
            if (loader.isSuccess)
            {
                var prefab = loader.asset as GameObject;
                var node = GameObject.Instantiate(prefab);
                OnLoad?.Invoke(node);
                node = null;
            }
            else
            {
                // On failure the loader is released and OnLoad never runs.
                loader.Release();
            }
            loader = null;
        }
    }
}
