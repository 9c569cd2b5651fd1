/*
 * Builds the scene-jump list inside a popup window, with one entry per course node, so the learner
 * can jump between scenes. It also reacts to PureMVC history-video notifications. OnCreate caches
 * the list, title and controllers, and OnRegister then clears the list back to the pool and
 * rebuilds it through InitNormalCourse for linear courses or InitBranchCourse for branching ones.
 * Both builders call InitItem for each visible node, and its click handler either opens a history
 * video through TryHistoryVideo or writes the scene id into the window result. Each item's data
 * holds its scene id, which SetItemVideoState and UpdateScreenLock use to find and refresh items
 * later, and OnRemove clears the icon loader URLs.
 */
using FairyGUI;
using Dravilix.Morton3D.Player.Config;
using Dravilix.Morton3D.Runtime;
using PureMVC.Interfaces;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using System.Collections.Generic;
using System.Linq;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using CourseNode = Dravilix.Morton3D.Player.Config.CourseNode;
using Object = UnityEngine.Object;

namespace Scripts.Hotfix
{
    public class MortonJumpSceneViewController : MediatorViewController
    {
        /// <summary>
        /// Set in OnRegister from the facade. Every other method reaches the player, course and
        /// learning data through it, so they assume registration has already happened.
        /// </summary>
        private CourseProxy mProxy;
        private Scene mCurrentScene;
        /// <summary>
        /// Scene whose history video was last requested. TryHistoryVideo skips resending the show
        /// notification while it matches, and both the hide notification and OnRegister reset it to
        /// null.
        /// </summary>
        private Scene mLastHistoryVideoScene;
        /// <summary>
        /// Null when the view component is not a PopupWindow, yet OnCreate and the click handler
        /// dereference it.
        /// </summary>
        private PopupWindow Window => ViewComponent as PopupWindow;
        GList sceneJumperGList;
        GTextField txt_sceneName;
        Controller mUIStyleCtrl;
        Controller mNoNodesCtrl;
        Controller mShowBackCtrl;  // 分屏&&支持SoH5 控制“返回线下”按钮的显隐
        /// <summary>
        /// Static, so the URL captured from the first icon_small loader that any instance sees is
        /// shared and later reused for nodes with no picture.
        /// </summary>
        static string _iconSmallDefaultUrl = null;

        /// <summary>
        /// Set only by InitBranchCourse when the rebuilt list ends with no children. OnRegister
        /// turns it into the noNodes page.
        /// </summary>
        bool m_is_no_nodes = false;
        /// <summary>
        /// Null at first, so AddItemFromPool uses the list's default item. Afterwards it holds the
        /// resource URL of the first item created, and the builders pass that back.
        /// </summary>
        string poolItemUrl;

        public MortonJumpSceneViewController(GComponent view, VeryMediator mediator) : base(view, mediator)
        {

        }
        private static readonly string[] notificationInterests = new string[] { "EVT_HISTORYVIDEO_SHOW", "EVT_HISTORYVIDEO_HIDE" };
        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        /// <summary>
        /// Each case expects a different body shape: a dictionary for show and a bare CourseNode
        /// for hide. A body of any other type is ignored.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "EVT_HISTORYVIDEO_SHOW":
                    var body = notification.Body as System.Collections.Generic.Dictionary<string, object>;
                    if (body != null)
                    {
                        // Both keys must be present, because the dictionary indexer throws
                        // KeyNotFoundException for a missing key. The remembered scene then stops
                        // TryHistoryVideo from resending a show request for the same scene.
                        var course = body["userData"] as CourseNode;
                        var videoUrl = body["videoUrl"] as string;
                        mLastHistoryVideoScene = course.scene;
                        mProxy.LearningProxy.TrackClassVideoNodeShow(course.id, videoUrl);
                        SetItemVideoState(course, true);
                    }
                    break;
                case "EVT_HISTORYVIDEO_HIDE":
                    var courseNode = notification.Body as CourseNode;
                    if (courseNode != null)
                    {
                        mLastHistoryVideoScene = null;
                        SetItemVideoState(courseNode, false);
                    }
                    break;
                // Re-reads the screen-lock state only for items whose state page names an unlocked
                // page. Locked items keep their badge as it is.
                case "CMD_LOCK_SCREEN":
                    var items = (sceneJumperGList as GComponent).GetChildren();
                    foreach (var item in items)
                    {
                        var ctrlItem = item.asCom.GetController("state");
                        if (ctrlItem.selectedPage == "unlocked" || ctrlItem.selectedPage == "unlockedFull")
                        {
                            UpdateScreenLock(item);
                        }
                    }
                    break;
            }
        }

        public override void OnCreate()
        {
            // Caches the list, title and controllers that OnRegister and the builders use, so it
            // has to run before them.
            var content = (Window.contentPane).GetChild("sceneJumpers").asCom;
            sceneJumperGList = content.GetChild("SceneList").asList;
            txt_sceneName = content.GetChild("Title").asTextField;
            mUIStyleCtrl = content.GetController("uiStyle");
            mNoNodesCtrl = content.GetController("noNodes");
            mShowBackCtrl = Window.contentPane.GetController("showBack");
        }

        public override void OnRegister(params object[] args)
        {
            mProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;

             // In preview launches a missing player ends registration early and leaves the list as
             // it was. In other launch modes Player is used without this check.
             if (VeryFS.Framework.App.AppModule.LaunchArgument is PrewMortonArgument|| AppProxy.IsPreview)
            {
                if (mProxy.Player == null)
                {
                    return;
                }
            }

            // Captured once per registration. TryHistoryVideo does nothing while it is null.
            mCurrentScene = mProxy.Player.Course.GetScene(mProxy.Player.Course.currentSceneId);
            mLastHistoryVideoScene = null;
            mShowBackCtrl.selectedIndex = 0;

            if (mProxy.LearningProxy != null)
                txt_sceneName.text = mProxy.LearningProxy.ChapterData == null ? "Empty" : mProxy.LearningProxy.ChapterData.name;

            // Recycles the items of a previous build before rebuilding, and clears the flag that
            // only InitBranchCourse sets.
            sceneJumperGList.RemoveChildrenToPool();
            m_is_no_nodes = false;
            if (mProxy.Player.Course.isBranch)
            {
                InitBranchCourse();
            }
            else
            {
                InitNormalCourse();
            }

            mUIStyleCtrl.selectedIndex = 0;
            if (m_is_no_nodes)
            {
                mNoNodesCtrl.selectedIndex = 1;
            }
            else
                mNoNodesCtrl.selectedIndex = 0;

            var course = Facade.RetrieveProxy("CourseProxy") as CourseProxy;

            if (course != null && course.CurQuestion != null)
            {
                var template = course.CurQuestion.template as CreationMortonQuestionTemplate;
                if (template != null && template.StoryMode == false)
                    mUIStyleCtrl.selectedIndex = 0;
            }

            // The showBack page switches to 1 only when the learning action object is SoH5 on a
            // mobile platform; otherwise it stays at the 0 set above.
            if (course != null && course.LearningProxy.ActionObject is SoH5 && UnityEngine.Application.isMobilePlatform)
            {
                mShowBackCtrl.selectedIndex = 1;
            }
        }

        /// <summary>
        /// 切换课程时清理，释放URL资源
        /// </summary>
        public override void OnRemove()
        {
            // Empties the loader URLs of both the nested icon_full loader and icon_small on every
            // item, so pooled items no longer hold the scene images.
            for (var i = 0; i < sceneJumperGList.numChildren; i++)
            {
                var item = sceneJumperGList.GetChildAt(i).asCom;
                if (item == null)
                    continue;

                var full = item.GetChild("icon_full").asCom;
                if (full != null)
                {
                    full.GetChild("icon_full").asLoader.url = string.Empty;
                }
                var small = item.GetChild("icon_small");
                if (small != null)
                {
                    small.asLoader.url = string.Empty;
                }
            }
        }

        /// <summary>
        /// Lists a linear course by following each node's first child from the start node. The walk
        /// stops at an End node or at a node with no children, and that node is not listed.
        /// </summary>
        void InitNormalCourse()
        {
            var node = mProxy.Player.Course.startNode;
            if (node.children.Count > 0)
            {
                var next = node.children[0];
                GObject listItem = null;
                var preItem = node;
                // index counts listed items, and nowIndex stays -2 when the current scene is not
                // listed. actIndex records the index of the last listed item before a hidden
                // current node, or -1.
                var index = -1;//全局标识，用于say list显示
                var nowIndex = -2;
                var actIndex = -1;
                while (next.nodeType != CourseNode.Type.End && next.children.Count > 0)
                {
                    // Hidden nodes get no list item; if the current scene is hidden, the item
                    // before it stands in as current. Example: A, B (hidden, current), C, End
                    // gives A index 0, actIndex 0 and C index 1, so A is marked Now and C
                    // preIsNow.
                    if (next.hideInSelectList)
                    {
                        if (mProxy.Player.Course.currentSceneId == next.sceneId)
                        {
                            actIndex = index;
                        }
                        next = next.children[0];
                        continue;
                    }
                    index++;
                    listItem = sceneJumperGList.AddItemFromPool(poolItemUrl);
                    poolItemUrl = string.IsNullOrEmpty(poolItemUrl) ? listItem.resourceURL : poolItemUrl;
                    InitItem(next, listItem, preItem);
                    var iteminfo = listItem.asCom;
                    // Offline builds override the state chosen by InitItem with unlocked2 for the
                    // first unlocked node after a locked one. preItem starts as the start node.
                    if (AppDefines.IsOfflineVersion && preItem != null && preItem.scene != null)
                    {

                        if (!preItem.scene.isUnlocked && next.scene.isUnlocked)
                        {
                            iteminfo.GetController("state").SetSelectedPage("unlocked2");
                        }
                    }

                    preItem = next;
                    var isNow = mProxy.Player.Course.currentSceneId == next.sceneId;
                    if (isNow)
                    {
                        nowIndex = index;
                    }
                    next = next.children[0];
                    // nowIndex is updated before these pages are set, so preIsNow is true on the
                    // item right after the current one.
                    iteminfo.GetController("first").SetSelectedPage(index == 0 ? "true" : "false");
                    var ctrl = iteminfo.GetController("Now");
                    ctrl.SetSelectedPage(isNow ? "true" : "false");
                    iteminfo.GetController("preIsNow").SetSelectedPage(index - 1 == nowIndex ? "true" : "false");
                }
                if (actIndex != -1)
                {
                    //say list显示
                    var item = sceneJumperGList.GetChildAt(actIndex).asCom;
                    item.GetController("Now").SetSelectedPage("true");
                    if (actIndex + 1 < sceneJumperGList.numChildren)
                    {
                        item = sceneJumperGList.GetChildAt(actIndex + 1).asCom;
                        item.GetController("preIsNow").SetSelectedPage("true");
                    }
                }
                // Falls back to the item before the hidden current node, then to the top when the
                // current scene was found nowhere.
                if (nowIndex == -2)
                    nowIndex = actIndex;
                if (nowIndex == -1)
                    nowIndex = 0;
                // There is nothing to scroll when every node was hidden or the walk ended at once.
                if (sceneJumperGList.numChildren == 0)
                    return;
                UnityEngine.Debug.LogFormat("InitNormalCourse {0}", nowIndex);
                sceneJumperGList.ScrollToView(nowIndex);
            }
        }

        /// <summary>
        /// Lists a branching course from the nodes LearningProxy reports on the unlocked path. It
        /// then appends an unknown item whose fill shows the share of locked nodes.
        /// </summary>
        void InitBranchCourse()
        {
            var node = mProxy.Player.Course.startNode;
            if (node.children.Count > 0)
            {
                GObject listItem = null;

                var unlockedNodes = new List<CourseNode>();
                var lockedNodes = new List<CourseNode>();
                mProxy.LearningProxy.VisitUnlockedPath(unlockedNodes, true);
                mProxy.LearningProxy.VisitLockedLongestPath(lockedNodes, false);
                bool allUnlocked = false;
                // When the prepare-course launch data has nodeNavigationLock 0, the unlocked list
                // is replaced by every non-Start node of the course, ordered by sequenceNo.
                if (AppModule.LaunchArgument is PrepareCourseArgument pArg)
                {
                    if (pArg.data != null && pArg.data.nodeNavigationLock == 0)
                    {
                        allUnlocked = true;
                    }
                }
                if (allUnlocked)
                {
                    unlockedNodes = new List<CourseNode>();

                    unlockedNodes.AddRange(mProxy.Player.Course.nodes.Where(n => n.nodeType != CourseNode.Type.Start)
                        .OrderBy(n => n.sequenceNo));

                }
                var index = -1;//全局标识，用于say list显示
                var nowIndex = -2;
                var actIndex = -1;
                // Ends as the last node the loop visited, including a hidden node or the End node
                // that stopped the loop. It stays null when unlockedNodes is empty.
                CourseNode itemFirst = null;
                CourseNode preItem = node;
                for (var i = 0; i < unlockedNodes.Count; i++)
                {
                    var course = unlockedNodes[i];
                    itemFirst = course;
                    // Hidden is checked before End, so a hidden End node is skipped rather than
                    // ending the loop.
                    if (course.hideInSelectList)
                    {
                        if (mProxy.Player.Course.currentSceneId == course.sceneId)
                        {
                            actIndex = index;
                        }
                        continue;
                    }
                    if(course.nodeType== CourseNode.Type.End)
                    {
                        break;
                    }
                    index++;
                    listItem = sceneJumperGList.AddItemFromPool(poolItemUrl);
                    poolItemUrl = string.IsNullOrEmpty(poolItemUrl) ? listItem.resourceURL : poolItemUrl;
                    InitItem(course, listItem, preItem);
                    preItem = course;
                    var isNow = mProxy.Player.Course.currentSceneId == course.sceneId;
                    if (isNow)
                    {
                        nowIndex = index;
                    }
                    var iteminfo = listItem.asCom;
                    iteminfo.GetController("first").SetSelectedPage(index == 0 ? "true" : "false");
                    var ctrl = iteminfo.GetController("Now");
                    ctrl.SetSelectedPage(isNow ? "true" : "false");
                    iteminfo.GetController("preIsNow").SetSelectedPage(index - 1 == nowIndex ? "true" : "false");
                }
                // The unknown item is appended unless the last visited node was End. preIsNow is
                // passed as true when the last listed item is the current one.
                if (itemFirst == null || itemFirst.nodeType != CourseNode.Type.End)
                {
                    listItem = sceneJumperGList.AddItemFromPool(poolItemUrl);
                    poolItemUrl = string.IsNullOrEmpty(poolItemUrl) ? listItem.resourceURL : poolItemUrl;
                    InitUnknownItem(listItem, unlockedNodes, lockedNodes, index == nowIndex);
                }
                if (actIndex != -1)
                {
                    //say list显示
                    var item = sceneJumperGList.GetChildAt(actIndex).asCom;
                    item.GetController("Now").SetSelectedPage("true");
                    if (actIndex + 1 < sceneJumperGList.numChildren)
                    {
                        item = sceneJumperGList.GetChildAt(actIndex + 1).asCom;
                        item.GetController("preIsNow").SetSelectedPage("true");
                    }
                }

                // Example: when unlockedNodes holds only an End node, the loop breaks at once,
                // adds no unknown item and leaves zero children, so m_is_no_nodes becomes true.
                // With an empty unlockedNodes none of this runs and the flag stays false.
                if (unlockedNodes.Count > 0)
                {
                    if (nowIndex == -2)
                        nowIndex = actIndex;
                    if (nowIndex == -1)
                        nowIndex = 0;
                    if (sceneJumperGList.numChildren == 0)
                    {
                        m_is_no_nodes = true;
                        return;
                    }

                    sceneJumperGList.ScrollToView(nowIndex);
                }
            }
        }

        /// <summary>
        /// Fills one list item from a node: it stores the scene id in data for later lookups, sets
        /// the name, icon and state pages, and attaches the click handler. previous is only passed
        /// on to share-node tracking.
        /// </summary>
        void InitItem(CourseNode data, GObject listItem, CourseNode previous)
        {
            var sceneId = data.sceneId;
            listItem.data = sceneId;    // 关联scene id
            var com = listItem.asCom;
            // A blank node name falls back to the literal placeholder text.
            com.GetChild("itemName").text = string.IsNullOrEmpty(data.nodeName) ? "节点名字未配置" : data.nodeName;
            com.GetController("oldScratch").SetSelectedPage("false");
            com.GetController("playing").selectedIndex = 0;    // 默认不是正在by主动显示scene视频中
            var splot_flag = com.GetChild("splot_flag");
            var icon_small = com.GetChild("icon_small");
            // The default is taken before this method overwrites the loader URL, so it reflects
            // the untouched item.
            if (icon_small != null && _iconSmallDefaultUrl == null)
            {
                _iconSmallDefaultUrl = icon_small.asLoader.url;
            }

            // A NodePictureMap entry wins: its URL gets an http prefix and the _mistake suffix. An
            // empty entry, or no entry, falls back to the scene icon's resource path.
            if (data.sceneIcon != null || mProxy.Player.Course.NodePictureMap.Keys.Contains(sceneId))
            {
                string restoreUrl = string.Empty;
                if (mProxy.Player.Course.NodePictureMap.Keys.Contains(sceneId))
                {
                    restoreUrl = mProxy.Player.Course.NodePictureMap[sceneId];

                    if (!string.IsNullOrEmpty(restoreUrl))
                    {
                        restoreUrl = WebAPI.AddHttpPrefix(restoreUrl) + "_mistake";
                    }
                }

                if (string.IsNullOrEmpty(restoreUrl) && data.sceneIcon != null)
                {
                    restoreUrl = data.sceneIcon.GetResourcePath();
                }

                var com1 = com.GetChild("icon_full").asCom;
                if (com1 != null)
                {
                    com1.GetChild("icon_full").asLoader.url = restoreUrl;
                }

                if (icon_small != null)
                {
                    icon_small.asLoader.url = restoreUrl;
                }
            }
            else
            {
                // With no picture at all, only icon_small is reset to the default; icon_full is
                // not touched.
                if (icon_small != null)
                {
                    icon_small.asLoader.url = _iconSmallDefaultUrl;
                }
            }
            // Same check as in InitBranchCourse: nodeNavigationLock 0 in the prepare-course launch
            // data treats every scene as unlocked.
            bool allUnlocked = false;
            if (AppModule.LaunchArgument is PrepareCourseArgument pArg)
            {
                if (pArg.data != null && pArg.data.nodeNavigationLock == 0)
                {
                    allUnlocked = true;
                }
            }
            var sceneInfo = mProxy.Player.Course.GetScene(sceneId);
            var ctrlItem = com.GetController("state");
            if (!sceneInfo.isUnlocked && !allUnlocked)
                ctrlItem.SetSelectedPage("locked");
            else
            {
                // Scenes whose subPageType equals the literal get the unlockedfull page with
                // splot_flag shown, so the item template must contain splot_flag.
                if (sceneInfo.subPageType == "剧情")
                {
                    ctrlItem.SetSelectedPage("unlockedfull");
                    splot_flag.visible = true;
                }
                else
                {
                    ctrlItem.SetSelectedPage("unlocked");
                    splot_flag.visible = false;
                }
            }
            // The non-short-circuit | gives the same result as || here because both operands are
            // bool.
            if (sceneInfo.isUnlocked | allUnlocked)
            {
                // Set replaces any handler left on a pooled item. Clicking the current scene does
                // nothing, and a click taken by TryHistoryVideo does not close the window.
                // Otherwise the scene id becomes the window result before Hide.
                listItem.onClick.Set(() =>
                {
                    if (mProxy.LearningProxy.CurrentSceneId == sceneId)
                    {
                        return; 
                    }

                    mProxy.LearningProxy.TrackClassNodeClickEvent(mProxy.Player.Course.GetNodeBySceneId(sceneId)?.id ?? -1);

                    if (TryHistoryVideo(data, sceneInfo, sceneId))
                    {
                        return;
                    }
                    mProxy.Player.Course.IsClickNode = true;
                    Window.result = sceneId;
                    Window.Hide();
                    // While the screen is locked, jumping also resumes the stage's tree runner and
                    // asks the lock-node view to close.
                    if (mProxy.lockScreenData.LockScreen)
                    {
                        AVGStage.Instance.PauseTreeRunner = false;
                        Facade.SendNotification("EVT_CLOSE_LOCK_NODE_VIEW");
                    }
                });

                if (data.isShareNode)
                {
                    mProxy.LearningProxy.TrackShareNodeShow(data, previous);
                }
                //更新锁屏状态
                UpdateScreenLock(listItem);
            }
            else
            {
                // Locked items only show the localized locked hint.
                listItem.onClick.Set(() =>
                {
                    Facade.ShowHint("LevelLocked".Str());
                });
            }
        }

        /// <summary>
        /// Turns a pooled item into the trailing unknown entry with no click action. Its fill shows
        /// locked / (locked + unlocked), so 3 locked and 1 unlocked give 0.75; with both lists
        /// empty the float division yields NaN.
        /// </summary>
        void InitUnknownItem(GObject listItem, List<CourseNode> unlockedNodes, List<CourseNode> lockedNodes, bool preIsNow)
        {
            var com = listItem.asCom;
            listItem.onClick.Clear();
            var ctrlItem = com.GetController("state");
            ctrlItem.SetSelectedPage("unknown");
            UnityEngine.Debug.Log("locked count=" + lockedNodes.Count + ",unlocked=" + unlockedNodes.Count);
            float lockRate = (float)lockedNodes.Count / (lockedNodes.Count + unlockedNodes.Count);
            com.GetController("Now").SetSelectedPage("false");
            com.GetChild("unknown").asCom.GetChild("fill").asImage.fillAmount = lockRate;
            com.GetController("preIsNow").SetSelectedPage(preIsNow ? "true" : "false");
            // Marked first when no unlocked node exists, since it is then the only entry in the
            // cleared list.
            com.GetController("first").SetSelectedPage(unlockedNodes.Count == 0 ? "true" : "false");
            com.GetController("playing").selectedIndex = 0;    // 默认不是正在by主动显示scene视频中
        }

        /// <summary>
        /// Returns true when a history video takes the click. That needs a custom scratch action
        /// object, a current scene from registration, a video page that is not the current scene, a
        /// finished chapter or an unlocked next scene, and exactly one SoVideo.
        /// </summary>
        bool TryHistoryVideo(CourseNode data, Scene sceneInfo, int sceneId)
        {
            var isLearningForHistory = mProxy.LearningProxy.IsActionObjectCustomScratchType();
            if (mCurrentScene != null && isLearningForHistory)
            {
                var nodeName = string.IsNullOrEmpty(data.nodeName) ? "节点名字未配置" : data.nodeName;

                // 曾经打开的章可以点击视频。
                var nextScene = data.children.Count > 0 ? mProxy.Player.Course.GetNextScene(sceneId) : null;
                bool isFinished = mProxy.LearningProxy.ChapterData != null ? mProxy.LearningProxy.ChapterData.finished : false;

                UnityEngine.Debug.Log($"[HistoryVideo]scene type={sceneInfo.pageType.ToString()}, chapterfinished={isFinished}, nextScene={nextScene != null && nextScene.isUnlocked}");

                if ((isFinished == true || (nextScene != null && nextScene.isUnlocked))
                    && sceneInfo.pageType == Scene.PageType.Video
                    && mProxy.Player.Course.currentSceneId != sceneId)
                {
                    var videos = sceneInfo.Find<SoVideo>();
                    UnityEngine.Debug.Log($"[HistoryVideo]videos count={videos.Length}");
                    if (videos.Length == 1)    // 不用判断子课程 必需单个视频才能点击
                    {
                        // For a scene whose video was already requested, the click is still
                        // consumed but no second show notification is sent.
                        if (mLastHistoryVideoScene != sceneInfo)
                        {
                            mLastHistoryVideoScene = sceneInfo;
                            // The body is a two-element array holding the video and its node.
                            Facade.SendNotification("EVT_SHOW_HISTORYVIDEO", new object[2] { videos[0], data });


                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the item whose data equals the node's scene id and switches its playing page. When
        /// no item matches, nothing changes.
        /// </summary>
        void SetItemVideoState(CourseNode course, bool playing)
        {
            var items = (sceneJumperGList as GComponent).GetChildren();
            GObject item = null;
            for (int i = 0; i < items.Length; i++)
            {
                var tmp_item = items[i];
                if (tmp_item.data.Equals(course.sceneId))
                {
                    item = tmp_item;
                    break;
                }
            }
            var com = item as GComponent;
            if (com != null)
            {
                com.GetController("playing").selectedIndex = playing ? 1 : 0;
            }
        }
        /// <summary>
        /// Needs listItem.data to hold a scene id, as InitItem stores it, because of the int cast.
        /// The lock page and position are reset first so a pooled item does not keep old values,
        /// and they stay reset when no learning unit exists.
        /// </summary>
        void UpdateScreenLock(GObject listItem)
        {
            GComponent item = listItem.asCom;
            int sceneId = (int)listItem.data;

            CourseNode data = mProxy.Player.Course.GetNodeBySceneId(sceneId);
            if (data == null)
            {
                return;
            }

            AppProxy appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            UnitItemMoton unit = appProxy.GetLearningUnit();

            Controller screenLock = item.GetController("screenLock");
            screenLock.SetSelectedPage("false");
            //当前或结束添加判断锁定状态的位置都为0，分别显示当前和结束位置
            item.GetController("screenLockPos").SetSelectedPage("normal");

            if (unit != null)
            {
                int classId = unit.classId;
                int unitId = unit.unitId;
                int chapterId = mProxy.LearningProxy.ChapterId;
                // The lock state is looked up by class, unit, chapter and node id.
                screenLock.SetSelectedPage(mProxy.lockScreenData.IsNodeLocked(classId, unitId, chapterId, data.id) ? "true" : "false");

                var isNow = mProxy.Player.Course.currentSceneId == data.sceneId;
                var ctrlItem = item.GetController("state");
                // full is applied after now, so an unlockedfull item that is also current shows
                // the full position.
                if (isNow) item.GetController("screenLockPos").SetSelectedPage("now");
                if (ctrlItem.selectedPage == "unlockedfull") item.GetController("screenLockPos").SetSelectedPage("full");
            }
        }
    }
}
