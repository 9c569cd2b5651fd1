/*
 * Provides a full-screen picker that lets the user choose a sprite, costume, background or sound
 * from a remote material library and add it to the current target of the IDE context passed in on
 * registration. OnRegister loads the tags and materials for the requested RoleType, caching them
 * per type so each type is fetched once per mediator instance, then builds the tag buttons and
 * fills a virtual list whose item template and renderer switch on curPanelType. Hovering an item
 * makes it current, which the click handler, the sound preview and the per-frame OnUpdate
 * animation all read. Thumbnails and full-size images are downloaded on demand and kept in
 * AppProxy's texture cache. Typing in the search box narrows the first tag's list by name, and
 * clicking an item loads sprite JSON, builds a costume, or adds a sound before hiding the window.
 */
using System;
using System.Collections.Generic;
using Config;
using UnityEngine;
using UnityEngine.Networking;
using FairyGUI;
using Cysharp.Threading.Tasks;
using FlatBuffers;
using IDEGUI;
using IDEGUI.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PureMVC.Interfaces;
using Storage;
using VeryFS.Framework;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using ScratchIDE;
using Application = UnityEngine.Application;

namespace Scripts.Hotfix
{
    [View("PopupRoleImage.Morton", 0)]
    public class PopupIDERoleImage3Mediator : VeryMediator
    {
        /// <summary>
        /// Cache directory passed to WebRequestUtil.DownloadAllTypeImage for both thumbnails and
        /// full-size images.
        /// </summary>
        protected const string CacheDir = "/ide3image/";
        //线上
        private const string mBaseHost = "https://hotupdate.example/officialAssetsU3D/";
        private const string mSoundBaseHost = "https://cdn.assets.example";
        /// <summary>
        /// Maps tag keys from the material data to the labels shown on the tag buttons;
        /// InitTagsUIEx indexes it directly, so a tag key missing here throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string> keyValues = new Dictionary<string, string>();
        /// <summary>
        /// Window title per panel type; OnRegister indexes it, so only these four RoleType values
        /// can open the popup without throwing.
        /// </summary>
        private Dictionary<Config.RoleType, string> titleKeyValues = new Dictionary<Config.RoleType, string>();
        /// <summary>
        /// 造型、背景
        /// </summary>
        private Dictionary<string, List<RoleInfo>> typeRoleInfoDic = null;
        private List<string> tags = null;
        /// <summary>
        /// Per-panel-type cache of the tag-to-materials map, filled once by InitTagsDataEx and kept
        /// for the mediator's lifetime.
        /// </summary>
        private Dictionary<RoleType, Dictionary<string, List<RoleInfo>>> datasKvs = new Dictionary<RoleType, Dictionary<string, List<RoleInfo>>>();
        private Dictionary<RoleType, List<string>> tagsKVs = new Dictionary<RoleType, List<string>>();
        /// <summary>
        /// Tag key of the tag button clicked most recently; RenderListItem and SetSearchContent
        /// read the materials under this key.
        /// </summary>
        private string selectType = string.Empty;
        private AppProxy _appProxy;
        /// <summary>
        /// Items shown by the virtual list; RenderListItem falls back to the whole tag list only
        /// when this is empty.
        /// </summary>
        private List<RoleInfo> searchResultList = new List<RoleInfo>();
        private GList tagList;
        private GList spriteList;
        private Controller focusTagController;
        private Controller focusSearchController;
        /// <summary>
        /// First tag button; invoking its click handler is how the code returns to the first tag,
        /// both after building the tags and from the search box.
        /// </summary>
        private GObject firstItem = null;
        private bool isPlayAnimation = false;
        /// <summary>
        /// Set only while InputChange fires the first tag's click, so ClickTagItem changes
        /// selectType without clearing the search text being typed.
        /// </summary>
        private bool isFromInput = false;
        private GTextField title_text;
        private VeryFS.Framework.Runtime.PopupWindow Window => ViewComponent as VeryFS.Framework.Runtime.PopupWindow;
        public static bool IsVisible = false;

        public override string MediatorName => "PopupIDERoleImage3Mediator";

        public PopupIDERoleImage3Mediator()
        {
        }

        /// <summary>
        /// Empty array: the mediator subscribes to no PureMVC notifications.
        /// </summary>
        private static readonly string[] notificationInterests = new string[0];

        /// <summary>
        /// Runs before OnRegister, which needs the controls, title field and label tables set up
        /// here.
        /// </summary>
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            Window.onShowAnimation = pop =>
            {
            };
            Window.bringToFontOnClick = false;
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            // Dictionary.Add throws on a duplicate key, so this must run only once per instance.
            InitTagName();
            GButton btn_return = Window.contentPane.GetChild("btn_return").asButton;
            btn_return.onClick.Add(() => { Window.Hide(); });

            title_text = Window.contentPane.GetChild("title").asTextField;

            GComponent tagCom = Window.contentPane.GetChild("tagList").asCom;
            tagList = tagCom.GetChild("btn_tag_list").asList;
            tagList.onClickItem.Add(ClickTagItem);

            GComponent spriteListCom = Window.contentPane.GetChild("roleImageCom").asCom;
            spriteList = spriteListCom.GetChild("list").asList;
            spriteList.scrollPane.decelerationRate = 0.6f;
            spriteList.onClickItem.Add(ClickSpriteItemEx);
            GComponent searchCom = tagCom.GetChild("searchCom").asCom;
            searchInput = searchCom.GetChild("inputText").asTextInput;
            focusTagController = tagCom.GetController("isFocus");
            btn_clear = searchCom.GetChild("btn_clear").asButton;
            focusSearchController = searchCom.GetController("isFocus");
            // Passing false keeps the list filled with every item of the current tag after
            // clearing.
            btn_clear.onClick.Add(() => { ClearInput(false); });
            searchInput.onChanged.Add(InputChange);
            searchInput.onFocusIn.Add(InputFocusIn);
            searchInput.onFocusOut.Add(InputFocusOut);
            // Configures the list as virtual, so only the visible rows exist and they are reused
            // as the list scrolls.
            InitSpritesList();
            ViewComponent.MakeFullScreen();
        }

        private void InitSpritesList()
        {
            // Virtual mode means RenderListItem runs each time a pooled row is rebound, not once
            // per item.
            spriteList.SetVirtual();
            spriteList.itemProvider = GetListItemResource;
            spriteList.itemRenderer = RenderListItem;
        }

        /// <summary>
        /// Chooses the row template by panel type: the sound template for VOICE and the image
        /// template for the three image types; any other type leaves the url ending in the bare
        /// prefix.
        /// </summary>
        private string GetListItemResource(int index)
        {
            string url = "ui://Morton/roleimage_item_";
            switch (curPanelType)
            {
                case RoleType.VOICE:
                    url += "sound";
                    break;
                case RoleType.SPRITE:
                case RoleType.BACKGROUND:
                case RoleType.SPRITE3:
                    url += "image";
                    break;
            }

            return url;
        }

        /// <summary>
        /// Indexes the search results when they are non-empty, otherwise the full list of the
        /// selected tag, so numItems must always be set from the same list that is rendered here.
        /// </summary>
        protected void RenderListItem(int index, GObject obj)
        {
            List<RoleInfo> curInfos = null;
            if (searchResultList != null && searchResultList.Count != 0)
            {
                //搜索列表显示
                curInfos = searchResultList;
            }
            else
            {
                //初始列表显示
                curInfos = typeRoleInfoDic[selectType];
            }

            RoleInfo info = curInfos[index];
            switch (curPanelType)
            {
                case RoleType.VOICE:
                    RenderVoice(obj, info);
                    break;
                case RoleType.SPRITE:
                case RoleType.BACKGROUND:
                case RoleType.SPRITE3:
                    RenderImage(obj, info);
                    break;
            }
        }

        /// <summary>
        /// Binds the RoleInfo to the row through data, which OnItemOver casts back to make it the
        /// current item.
        /// </summary>
        private void RenderVoice(GObject item, RoleInfo info)
        {
            item.text = info.Name;
            item.data = info;
            item.onRollOver.Add(OnItemOver);
            item.onRollOut.Add(OnItemOut);
            GButton btn_play = item.asCom.GetChild("btn_play").asButton;
            btn_play.onRollOver.Add(OnPlayOver);
            btn_play.onRollOut.Add(OnPlayOut);
            btn_play.onClick.Add(ClickPlayAudio);
        }

        /// <summary>
        /// Hovering the play button starts the preview as a click would, then clears
        /// isSoundPlayClick so the hover alone does not swallow the next item click.
        /// </summary>
        private void OnPlayOver(EventContext context)
        {
            ClickPlayAudio(context);
            isSoundPlayClick = false;
        }

        /// <summary>
        /// Leaving the play button resets its icon to idle and stops whatever the shared
        /// AudioSource is playing.
        /// </summary>
        private void OnPlayOut(EventContext context)
        {
            GButton btn_play = (GButton) context.sender;
            Controller isPlayingController = btn_play.GetController("isPlaying");
            isPlayingController.selectedIndex = 0;
            AudioSource.Stop();
        }


        /// <summary>
        /// Toggles preview playback: state 1 of the isPlaying controller means playing, so a second
        /// press stops the sound, otherwise WaitToPlayAudio fetches and plays curRoleInfo, the item
        /// last hovered.
        /// </summary>
        private void ClickPlayAudio(EventContext context)
        {
            GButton btn_play = (GButton) context.sender;
            curPlayItem = btn_play;
            Controller isPlayingController = btn_play.GetController("isPlaying");
            if (isPlayingController.selectedIndex == 1)
            {
                AudioSource.Stop();
                isPlayingController.selectedIndex = 0;
            }
            else
            {
                isPlayingController.selectedIndex = 1;
                WaitToPlayAudio();
            }

            // ClickSpriteItemEx sees this flag on the list click that follows a play-button click
            // and returns without adding the sound.
            isSoundPlayClick = true;
        }
        private UnityEngine.AudioSource audioSource;


        /// <summary>
        /// Created lazily on first access as a new GameObject holding one AudioSource, which every
        /// sound preview then shares.
        /// </summary>
        public UnityEngine.AudioSource AudioSource
        {
            get
            {
                if (audioSource == null)
                {
                    GameObject go = new GameObject();
                    go.name = "EditorAudioSource";
                    audioSource = go.AddComponent<AudioSource>();
                }
                return audioSource;
            }
            set { audioSource = value; }
        }
        /// <summary>
        /// Fetches the hovered sound when its SoundData has no asset yet, waits for the request by
        /// polling every 20 ms, wraps the result in a Storage.Asset, then plays whatever AudioClip
        /// the asset holds.
        /// </summary>
        private async void WaitToPlayAudio()
        {
            SoundData soundData = FlatBuffersTranslater.TranslateToSoundData(curRoleInfo);
            if (soundData.asset == null)
            {
                string soundUrl = mSoundBaseHost + "/internalapi/asset/" + soundData.md5 + "/get/";
                // The md5 value carries the file extension; cutting the last four characters
                // yields the id, e.g. "a1b2.wav" gives "a1b2".
                string md5 = soundData.md5.ToLower();
                string curId = md5.Substring(0, md5.Length - 4);
                // WAV is the default format; only an md5 containing ".mp3" switches the request
                // type and the stored format to MP3, and any other extension is only logged.
                DataFormat audioFormat = DataFormat.WAV;
                var webRequest =
                    WebRequestBase.Get(soundUrl, true);

                if (md5.Contains(".wav"))
                {
                    webRequest.AudioType = AudioType.WAV;
                }
                else if (md5.Contains(".mp3"))
                {
                    webRequest.AudioType = AudioType.MPEG;
                    audioFormat = DataFormat.MP3;
                }
                else
                {
                    Debug.LogWarning(string.Format("Sound data {0} is not wav or mp3!", md5));
                }

                webRequest.SendWebRequest();
                while (!webRequest.isDone)
                {
                    await FSTask.Delay(20);
                }

                if (webRequest != null && webRequest.result == UnityEngine.Networking.UnityWebRequest.Result.Success)
                {
                    // nativeLoad is true only when the derived id is empty; the AudioClip decoded
                    // from the response is stored as the asset object.
                    soundData.asset = new Storage.Asset(AssetType.Sound,curId,audioFormat, bytes: webRequest.downloadHandler.data,nativeLoad: string.IsNullOrEmpty(curId),assetObj:  DownloadHandlerAudioClip.GetContent(webRequest.request));
                    soundData.assetId = soundData.asset.assetId; 
                }
            }
            // A failed download leaves asset null, so clip is null and Play runs with no clip.
            var clip = soundData.asset?.assetObj as AudioClip;
            AudioSource.clip = clip;
            AudioSource.Play();
            // Lets OnUpdate reset the play button once playback ends; it stays false while the
            // download is pending, so the button is not reset early.
            isSoundReady = true;
        }

        /// <summary>
        /// Shows frame 0 of the material as the thumbnail; the icon stays hidden until SetImage has
        /// a texture, and ClickSpriteItemEx refuses rows whose icon is still hidden.
        /// </summary>
        private void RenderImage(GObject item, RoleInfo info)
        {
            item.text = info.Name;
            item.data = info;
            GComponent com = item.asCom;
            GLoader icon = com.GetChild("icon").asLoader;
            string fileName = info.Md5(0);

            icon.visible = false;
            SetImage(fileName, icon, info.Type);
            item.onRollOver.Add(OnItemOver);
            item.onRollOut.Add(OnItemOut);
        }

        /// <summary>
        /// Subscribed to AppModule.onUpdate from OnRegister to OnRemove; it resets the finished
        /// preview button and cycles sprite frames while an item is hovered.
        /// </summary>
        private void OnUpdate()
        {
            if (AudioSource)
            {
                if (!AudioSource.isPlaying)
                {
                    // After playback stops, the button that started it is set back to idle once,
                    // and both fields are cleared so this runs a single time per preview.
                    if (curPlayItem != null && isSoundReady)
                    {
                        Controller controller1 = curPlayItem.GetController("isPlaying");
                        controller1.selectedIndex = 0;
                        curPlayItem = null;
                        isSoundReady = false;
                    }
                }
            }

            // Only SPRITE panels set isPlayAnimation, in OnItemOver; other panel types never
            // animate.
            if (isPlayAnimation)
            {
                int count = curRoleInfo.Md5Length;
                if (count <= 1)
                {
                    return;
                }

                // Advances one frame every 0.3 s of real time; with three frames it shows 0, 1 and
                // 2, then the index wraps so the next tick shows 0 again.
                if (curFrameIndex < count && Time.realtimeSinceStartup - timeSince > 0.3)
                {
                    GLoader iconLoader = curRoleInfoItem.GetChild("icon").asLoader;
                    string fileName = curRoleInfo.Md5(curFrameIndex);
                    SetImage(fileName, iconLoader, curRoleInfo.Type);
                    curFrameIndex++;
                    timeSince = Time.realtimeSinceStartup;
                }

                if (curFrameIndex >= count)
                {
                    curFrameIndex = 0;
                }
            }
            else
            {
                // Resetting the frame index here makes the next hover start from frame 0.
                curFrameIndex = 0;
            }
        }

        /// <summary>
        /// Rebuilds searchResultList from the selected tag by case-insensitive substring match on
        /// the name; empty search text matches every name, so the list then shows the whole tag.
        /// </summary>
        private void SetSearchContent(bool isNull = false)
        {
            searchResultList.Clear();

            if (typeRoleInfoDic == null || typeRoleInfoDic.Count == 0)
            {
                return;
            }

            List<RoleInfo> infos = typeRoleInfoDic[selectType];
            if (isNull)
            {
                // isNull true leaves the list empty instead of showing the tag's items.
                spriteList.numItems = infos.Count;
                spriteList.numItems = 0;
                spriteList.RefreshVirtualList();
                return;
            }

            for (int i = 0; i < infos.Count; i++)
            {
                RoleInfo info = infos[i];
                if (info.Name.ToLower().Contains(searchInput.text.ToLower()))
                {
                    searchResultList.Add(info);
                }
            }

            // No matches gives numItems 0, so RenderListItem is not called and never falls back to
            // the full tag list.
            spriteList.numItems = searchResultList.Count;
            spriteList.RefreshVirtualList();
        }

        /// <summary>
        /// Clears the text and the clear button, drops the focus styling, then refills the list for
        /// the current tag.
        /// </summary>
        private void ClearInput(bool isNull = false)
        {
            searchInput.text = string.Empty;
            btn_clear.visible = false;
            InputFocusOut();
            SetSearchContent(isNull);
        }

        private void PlayAudio()
        {
        }

        /// <summary>
        /// Blank text returns to the first tag through its click handler, which also refills the
        /// list; otherwise a search on any tag other than "All" first switches to the first tag, so
        /// results are always drawn from the first tag's list.
        /// </summary>
        private void InputChange()
        {
            btn_clear.visible = !string.IsNullOrWhiteSpace(searchInput.text);
            if (string.IsNullOrWhiteSpace(searchInput.text))
            {
                firstItem?.onClick.Call();
                return;
            }

            if (selectType != "All")
            {
                isFromInput = true;
                firstItem?.onClick.Call();
                isFromInput = false;
            }

            SetSearchContent();
        }

        private void InputFocusIn()
        {
            btn_clear.visible = !string.IsNullOrWhiteSpace(searchInput.text);
            focusTagController.selectedIndex = 1;
            focusSearchController.selectedIndex = 1;
        }

        /// <summary>
        /// Focus styling is kept while the box still holds text, so a filled search stays
        /// highlighted after losing focus.
        /// </summary>
        private void InputFocusOut()
        {
            if (!string.IsNullOrWhiteSpace(searchInput.text))
                return;
            focusTagController.selectedIndex = 0;
            focusSearchController.selectedIndex = 0;
        }

        private void InitTagName()
        {
            keyValues.Add("All", "所有");
            keyValues.Add("animals", "动物");
            keyValues.Add("people", "人物");
            keyValues.Add("fantasy", "奇幻");
            keyValues.Add("dance", "舞蹈");
            keyValues.Add("music", "音乐");
            keyValues.Add("sports", "运动");
            keyValues.Add("food", "食物");
            keyValues.Add("fashion", "时尚");
            keyValues.Add("letters", "字母");
            keyValues.Add("outdoors", "户外");
            keyValues.Add("indoors", "室内");
            keyValues.Add("space", "太空");
            keyValues.Add("underwater", "水下");
            keyValues.Add("patterns", "图案");
            keyValues.Add("effects", "效果");
            keyValues.Add("loops", "可循环");
            keyValues.Add("notes", "音符");
            keyValues.Add("percussion", "打击乐器");
            keyValues.Add("voice", "人声");
            keyValues.Add("wacky", "古怪");
            titleKeyValues.Add(RoleType.SPRITE, "选择一个角色");
            titleKeyValues.Add(RoleType.VOICE, "选择一个音乐");
            titleKeyValues.Add(RoleType.SPRITE3, "选择一个造型");
            titleKeyValues.Add(RoleType.BACKGROUND, "选择一个背景");
        }

        /// <summary>
        /// Runs once per panel type: it fetches the tag list and the materials, puts every material
        /// under tags[0], and also files it under the first tag in the list that equals each of its
        /// own tags.
        /// </summary>
        private async FSTask InitTagsDataEx()
        {
            if (!datasKvs.ContainsKey(curPanelType))
            {
                typeRoleInfoDic = new Dictionary<string, List<RoleInfo>>();
                var requestTask = DataManager.Instance.Materials3.GetTagsByType(curPanelType);
                tags = await requestTask;
                for (int i = 0; i < tags.Count; i++)
                {
                    typeRoleInfoDic[tags[i]] = new List<RoleInfo>();
                }

                var requestTaskInfo = DataManager.Instance.Materials3.GetMaterialsByType(curPanelType);
                RoleInfos infos = await requestTaskInfo;
                for (int i = 0; i < infos.InfosLength; i++)
                {
                    RoleInfo info = infos.Infos(i)!.Value;
                    // tags[0] receives every material, which requires at least one tag whenever
                    // there are materials; a material whose own tags include tags[0] is added to
                    // that bucket a second time.
                    typeRoleInfoDic[tags[0]].Add(info);
                    for (int j = 0; j < info.TagsLength; j++)
                    {
                        string tagKey = info.Tags(j);
                        for (int k = 0; k < tags.Count; k++)
                        {
                            if (tagKey.Equals(tags[k]))
                            {
                                typeRoleInfoDic[tags[k]].Add(info);
                                break;
                            }
                        }
                    }
                }

                datasKvs.Add(curPanelType, typeRoleInfoDic);
                tagsKVs.Add(curPanelType, tags);
                // The built map and tag list now live only in the caches, and InitSpritesExx reads
                // the map back from datasKvs.
                typeRoleInfoDic = null;
                tags = null;
                infos = new RoleInfos();
            }
        }

        /// <summary>
        /// Rebuilds the tag buttons from the cached tags of the current panel type, stores each tag
        /// key in the button's data for ClickTagItem, and clicks the first button so the first tag
        /// becomes selected.
        /// </summary>
        private void InitTagsUIEx()
        {
            List<string> tagsKV = tagsKVs[curPanelType];
            if (tagsKV == null || tagsKV.Count == 0)
            {
                Debug.LogError("当前tags为空");
                return;
            }

            tagList.RemoveChildrenToPool();
            selectType = tagsKV[0];
            for (int i = 0; i < tagsKV.Count; i++)
            {
                GObject go = tagList.AddItemFromPool();
                go.text = keyValues[tagsKV[i]];
                go.data = tagsKV[i];
                if (i == 0)
                {
                    firstItem = go;
                }
            }

            firstItem?.onClick.Call();
        }

        private string FileNameToUrl(string fileName)
        {
            string host = mBaseHost;
            string imageUrl = host + fileName;
            return imageUrl;
        }

        /// <summary>
        /// Shows a cached thumbnail at once if AppProxy has one; otherwise downloads it, tagging
        /// the loader with the file name so a late download does not overwrite a row that the
        /// virtual list has since reused for another item.
        /// </summary>
        private void SetImage(string fileName, GLoader imageLoader, RoleType roleType)
        {
            string imageUrl = FileNameToUrl(fileName);
            TextureAsset textureAsset = _appProxy.GetTexturesData(AppProxy.TextureDataType.texture, fileName);
            if (textureAsset != null && textureAsset.texture != null)
            {
                imageLoader.visible = true;
                imageLoader.texture = new NTexture(textureAsset.texture);
                // Backgrounds are not written into the built-in storage; the other image types
                // are.
                if (roleType != RoleType.BACKGROUND)
                {
                    StoreAssetToBuildIn(fileName, textureAsset,
                        _appProxy.GetTexturesBytes(AppProxy.TextureDataType.texture, fileName));
                }
                return;
            }

            string cacheDir = "";
            if (!fileName.EndsWith(".svg"))
            {
                if (roleType == RoleType.BACKGROUND)
                {
                    // A bitmap background loads its icon variant instead, e.g. "abc.png" becomes
                    // "abc-icon.png"; names with more or fewer than one dot are left unchanged.
                    string[] s = fileName.Split(".");
                    if (s.Length == 2)
                    {
                        fileName = s[0] + "-icon." + s[1];
                        imageUrl = FileNameToUrl(fileName);
                    }
                }
            }

            imageLoader.gameObjectName = fileName;
            WebRequestUtil.DownloadAllTypeImage(fileName, imageUrl, CacheDir, (texture, textureBytes) =>
            {
                if (texture == null)
                    return;
                // The loader is shown even when the name check below skips the texture, which
                // keeps the row clickable.
                imageLoader.visible = true;
                if (imageLoader.gameObjectName == fileName)
                {
                    imageLoader.texture = new NTexture(texture.texture);
                }

                if (roleType != RoleType.BACKGROUND)
                {
                    StoreAssetToBuildIn(fileName, texture, textureBytes);
                }

                // Caches the texture and its bytes in AppProxy under the file name as it stands
                // here.
                _appProxy.AddTextures(AppProxy.TextureDataType.texture, fileName, texture);
                _appProxy.AddTexturesBytes(AppProxy.TextureDataType.textureBytes, fileName, textureBytes);
            }, cacheDir);
        }

        /// <summary>
        /// The text after the first dot selects the storage type: "svg" becomes ImageVector/SVG,
        /// anything else ImageBitmap/PNG; a name without a dot makes clips[1] throw.
        /// </summary>
        private void StoreAssetToBuildIn(string fileName, TextureAsset textureAsset, byte[] data)
        {
            string[] clips = fileName.Split('.', System.StringSplitOptions.None);
            string assetType = clips[1].ToLower();
            bool isSvg = assetType.Trim().Equals("svg");
            TypeItem _store_type = isSvg ? AssetType.ImageVector : AssetType.ImageBitmap;
            DataFormat _store_format = isSvg ? DataFormat.SVG : DataFormat.PNG;
            uiContext.storage.builtinHelper._store(_store_type, _store_format, data, fileName,
                textureAsset);
        }

        /// <summary>
        /// Points the working map at the cached data of the current panel type; SetSearchContent
        /// and RenderListItem read it through typeRoleInfoDic.
        /// </summary>
        private void InitSpritesExx()
        {
            typeRoleInfoDic = datasKvs[curPanelType];
            List<RoleInfo> curInfos = typeRoleInfoDic[selectType];
        }

        /// <summary>
        /// Makes the hovered row current, both for the animation in OnUpdate and for
        /// ClickSpriteItemEx and WaitToPlayAudio, which read curRoleInfo instead of the clicked
        /// row's data.
        /// </summary>
        private void OnItemOver(EventContext context)
        {
            GButton item = (GButton) context.sender;
            string id = item.text;
            curRoleInfoItem = item;
            if (curPanelType == RoleType.SPRITE)
            {
                isPlayAnimation = true;
            }

            curRoleInfo = (RoleInfo) item.data;
        }

        private void OnItemOut(EventContext context)
        {
            GButton item = (GButton) context.sender;
            string id = item.text;
            isPlayAnimation = false;
        }

        private void ClickSpriteItem(EventContext context)
        {
            GObject item = (GObject) context.data;
            string id = item.text;
            string jsonStr = curRoleInfo.Json;
            IDEGUI.ProjectLoader.LoadProjectSb2(JObject.Parse(jsonStr), uiContext).Forget();
            Window.Hide();
        }

        /// <summary>
        /// Handles a pick: for SPRITE it loads the item's JSON as an sb2 project, for SPRITE3 and
        /// BACKGROUND it turns the full-size image into a costume, and for VOICE it adds the sound,
        /// then hides the window.
        /// </summary>
        private void ClickSpriteItemEx(EventContext context)
        {
            if (curPanelType == RoleType.VOICE && isSoundPlayClick)
            {
                isSoundPlayClick = false;
                return;
            }

            GObject item = (GObject) context.data;
            if (curPanelType != RoleType.VOICE)
            {
                GLoader loader = item.asCom.GetChild("icon").asLoader;
                // A hidden icon means the thumbnail has not loaded, so a message box reports that
                // the item is still loading and nothing is added.
                if (!loader.visible)
                {
                    UIModule.MsgBox("提示", "资源还在加载中", MsgBoxType.OK);
                    return;
                }
            }

            string id = item.text;
            switch (curPanelType)
            {
                case RoleType.SPRITE:
                    string jsonStr = curRoleInfo.Json;
                    IDEGUI.ProjectLoader.LoadProjectSb2(JObject.Parse(jsonStr), uiContext).Forget();
                    break;
                case RoleType.SPRITE3:
                case RoleType.BACKGROUND:
                    string fileName = curRoleInfo.Md5(0);
                    // The URL is built from the plain name before the "big_" prefix, so "abc.png"
                    // is downloaded as "abc.png" but cached under "big_abc.png", apart from the
                    // thumbnail entry.
                    string imageUrl = FileNameToUrl(fileName);
                    TextureAsset originTextureAsset = null;
                    fileName = "big_" + fileName;
                    TextureAsset finalTextureAsset =
                        _appProxy.GetTexturesData(AppProxy.TextureDataType.bigTexture, fileName);
                    var finalBytes = _appProxy.GetTexturesBytes(AppProxy.TextureDataType.bigTexture, fileName);
                    // The cache is used only if both the texture and its bytes are present, since
                    // the costume data needs both.
                    if (finalTextureAsset != null && finalBytes != null)
                    {
                        originTextureAsset = finalTextureAsset;
                        byte[] originBytes = finalBytes;
                        CostumeData data = FlatBuffersTranslater.TranslateToCostumeData(curRoleInfo,
                            originTextureAsset, originBytes, curPanelType == RoleType.BACKGROUND);
                        uiContext.targetManager.AddCostumeToCurrentTarget(data);
                        uiContext.uiManager.RolesEditorPanel.UpdateList(RoleEditorPanelView.ItemType.Backgrounds);
                        break;
                    }

                    // This runs only when the cache above had no full-size image.
                    SetLoadImage(fileName, imageUrl, (textureInfo, originBytes) =>
                    {
                        CostumeData data = FlatBuffersTranslater.TranslateToCostumeData(curRoleInfo, textureInfo,
                            originBytes, curPanelType == RoleType.BACKGROUND);
                        uiContext.targetManager.AddCostumeToCurrentTarget(data);
                        uiContext.uiManager.RolesEditorPanel.UpdateList(RoleEditorPanelView.ItemType.Backgrounds);
                    });
                    break;
                case RoleType.VOICE:
                    SoundData soundData = FlatBuffersTranslater.TranslateToSoundData(curRoleInfo);
                    uiContext.targetManager.AddSoundToCurrentTarget(soundData);
                    break;
            }

            // Runs right after the download starts, so the window closes while SetLoadImage is
            // still working.
            Window.Hide();
        }

        /// <summary>
        /// Shows a loading indicator for the download, reports a failed download with a hint, and
        /// on success runs the callback before caching the full-size texture and bytes so the next
        /// pick of this item skips the download.
        /// </summary>
        private void SetLoadImage(string fileName, string imageUrl, Action<TextureAsset, byte[]> callback)
        {
            MiniLoading loading = new MiniLoading();
            loading.Display(IDEGUI.UIManager.GlobalContext);
            WebRequestUtil.DownloadAllTypeImage(fileName, imageUrl, CacheDir, (texture, textureBytes) =>
            {
                loading.Dispose();
                if (texture == null)
                {
                    VeryFacade.Instance.ShowHint("操作失败，请检查网络后重试");
                    return;
                }

                callback(texture, textureBytes);

                _appProxy.AddTextures(AppProxy.TextureDataType.bigTexture, fileName, texture);
                _appProxy.AddTexturesBytes(AppProxy.TextureDataType.bigTextureBytes, fileName, textureBytes);
            }, "");
        }

        /// <summary>
        /// Records the tag key stored by InitTagsUIEx; unless the click came from InputChange, it
        /// also reloads the working map and clears the search so the list shows the whole tag.
        /// </summary>
        private void ClickTagItem(EventContext context)
        {
            GObject item = (GObject) context.data;
            selectType = (string) item.data;
            if (isFromInput)
                return;
            InitSpritesExx();
            ClearInput();
        }

        /// <summary>
        /// args[0] must be the IDE Context and args[1] the RoleType; the modal wait covers the data
        /// load, and OnUpdate is hooked only after the list is filled.
        /// </summary>
        public override async void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            base.OnRegister(args);
            isFromInput = false;
            curPanelType = (RoleType) args[1];
            title_text.text = titleKeyValues[curPanelType];
            uiContext = (Context) args[0];
            curPanelType = (RoleType) args[1];
            if (tagList != null)
            {
                tagList.RemoveChildrenToPool();
            }

            UIModule.ShowModalWait();

            searchInput.text = String.Empty;
            btn_clear.visible = false;
            InputFocusOut();
            // InitTagsUIEx indexes tagsKVs[curPanelType], so this await must complete before it
            // runs.
            await InitTagsDataEx();
            InitTagsUIEx();
            InitSpritesExx();
            ClearInput();
            UIModule.CloseModalWait();
            AppModule.onUpdate += OnUpdate;
        }

        private GTextInput searchInput;
        private GButton btn_clear;
        private RoleInfos allRoleInfos;
        /// <summary>
        /// Set by OnItemOver; read by the click handler, the sound preview and the frame animation.
        /// </summary>
        private RoleInfo curRoleInfo;
        /// <summary>
        /// Chooses the row template, renderer, click behaviour and data cache; set from args[1] in
        /// OnRegister.
        /// </summary>
        public RoleType curPanelType;
        private Context uiContext;
        private GComponent curRoleInfoItem = null;
        /// <summary>
        /// Play button of the preview in progress; OnUpdate resets it to idle when playback ends.
        /// </summary>
        private GComponent curPlayItem = null;
        private bool isSoundReady = false;
        /// <summary>
        /// True between a play-button press and the list click that follows it.
        /// </summary>
        private bool isSoundPlayClick = false;
        private int curFrameIndex = 0;
        /// <summary>
        /// Real time of the last frame change; OnUpdate compares against it for the 0.3 s step.
        /// </summary>
        private float timeSince = 0f;

        /// <summary>
        /// Unhooks OnUpdate, stops the animation and releases the list rows; on image panels each
        /// pooled icon loses its texture and is hidden, so reused rows start blank.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            base.OnRemove();
            AppModule.onUpdate -= OnUpdate;
            isPlayAnimation = false;
            if (spriteList != null)
            {
                if (curPanelType != RoleType.VOICE)
                {
                    var childrens = spriteList.GetChildren();
                    for (int i = 0; i < childrens.Length; i++)
                    {
                        if (childrens[i] != null)
                        {
                            childrens[i].asCom.GetChild("icon").asLoader.texture = null;
                            childrens[i].asCom.GetChild("icon").visible = false;
                        }
                    }
                }

                // numItems is zeroed before the rows go back to the pool, so the virtual list
                // holds no item count for rows that no longer exist.
                spriteList.numItems = 0;
                spriteList.RemoveChildrenToPool();
            }

            if (tagList != null)
            {
                tagList.RemoveChildrenToPool();
            }

            curPlayItem = null;
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        /// <summary>
        /// Only reads the notification name; no notification leads to any action.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            string name;
            name = notification.Name;
        }
    }
}
