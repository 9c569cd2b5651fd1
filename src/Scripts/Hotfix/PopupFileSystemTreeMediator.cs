/*
 * Shows a project folder as a FairyGUI tree inside the Python IDE and turns clicks, right clicks,
 * drags and menu choices into file system changes. The tree is built from disk by CreateTreeNodes
 * when the mediator is registered or a refresh notification arrives. Creating, renaming, moving
 * and deleting go through commandManager as commands whose callbacks patch the matching tree
 * nodes, so Ctrl/Cmd+Z and Ctrl/Cmd+Shift+Z replay the same callbacks. Each node carries
 * FileSystemTreeNodeData holding its path, and lookups by path walk the tree. curOptNode holds the
 * node that the open menu or rename input acts on, curDragNode and targetDragOverNode hold drag
 * state, and clicks, menus and drags are ignored while isIDERunning is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FairyGUI;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Path = System.IO.Path;

namespace Scripts.Hotfix
{
    /// <summary>
    /// OnCreate looks up the controllers and children and wires the handlers. OnRegister reads
    /// FileTreeParams and builds the tree, using controllers such as quickInput that OnCreate
    /// found, so OnCreate must already have run. OnRemove undoes the per-registration state.
    /// </summary>
    [View("PopupFileSystemTree.PythonIDE", ViewLayer.PythonIDE)]
    public class PopupFileSystemTreeMediator : VeryMediator
    {
        /// <summary>
        /// Returned as is by ListNotificationInterests; each name here has a case in
        /// HandleNotification, and the literal homework-commit name is handled the same way as the
        /// hide notification.
        /// </summary>
        private static readonly string[] notificationInterests = new[]
        {
            IDENotification.IDE_QUIT,
            IDENotification.EVENT_LEAVE_QUESTION,
            IDENotification.EVT_PYTHON_SOFT_UPDATE_DIR,
            IDENotification.EVT_UPDATE_SOFT_THEME,
            IDENotification.EVT_PYTHON_EXPAND_FOLDER,
            IDENotification.EVT_PYTHON_HIDE_FILESYSTEM_TREE,
            "EVENT_COMMIT_HOMEWORK",
            IDENotification.EVT_PYTHON_SOFT_STOP_RUN,
            IDENotification.EVT_PYTHON_SOFT_START_RUN,
            IDENotification.EVT_PYTHON_IDE_FOCUS,
            IDENotification.EVT_PYTHON_QUICK_INPUT_VIEW_SHOW,
            IDENotification.EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE,
            IDENotification.EVT_IDE_NO_OPEN_CODE_FILE,
            IDENotification.EVT_FILE_SYSTEM_TREE_UPDATE_SELECTED,
        };

        public override string MediatorName => "PopupFileSystemTreeMediator";

        /// <summary>
        /// Null when the view component is not a PopupWindow, so every use assumes the mediator is
        /// bound to one.
        /// </summary>
        private PopupWindow window => base.ViewComponent as PopupWindow;

        /// <summary>
        /// Set and cleared by the start-run and stop-run notifications, and reset to false on
        /// register and remove; while it is true, enableOptFilesys is false.
        /// </summary>
        private bool isIDERunning = false;
        /// <summary>
        /// Holds the undo and redo history of every file command run from this tree. OnKeyDown
        /// drives Undo and Redo, and the same history is kept across refreshes and re-registration.
        /// </summary>
        private CommandManager commandManager = new CommandManager();

        private List<GTreeNode> selectedNodes = new List<GTreeNode>();

        private GTreeNode _curOptNode;
        /// <summary>
        /// Node that the open menu, rename input or new-item action works on. Assigning a different
        /// node turns the old node's selected controller off and the new one's on; assigning the
        /// same node does nothing, and assigning null only clears the old one.
        /// </summary>
        private GTreeNode curOptNode
        {
            get => _curOptNode;
            set
            {
                if (_curOptNode == value)
                {
                    return;
                }

                SetSelectedNodeState(_curOptNode, false);
                _curOptNode = value;
                SetSelectedNodeState(_curOptNode, true);
            }
        }

        /// <summary>
        /// Gate checked by clicks, right clicks, long presses, the menu, drags and drops, so all of
        /// these do nothing while a program runs.
        /// </summary>
        private bool enableOptFilesys => !isIDERunning;

        private GTreeNode _curDragNode;
        /// <summary>
        /// Assigning a new drag node recomputes curDraNodeFolderDepth from it, so the depth always
        /// belongs to the current drag node; null gives a depth of 0.
        /// </summary>
        private GTreeNode curDragNode
        {
            get => _curDragNode;
            set
            {
                if (_curDragNode == value)
                {
                    return;
                }

                _curDragNode = value;
                curDraNodeFolderDepth = GetNodeFolderDepth(_curDragNode);
            }
        }
        private int curDraNodeFolderDepth = 0;

        /// <summary>
        /// Deepest node.level a folder may reach. EnableDropToNode refuses drops that would push
        /// the moved folder tree past it, and ShowMenu gives folders at this level or deeper menu
        /// type 3.
        /// </summary>
        private const int maxFolderLevel = 5;

        private Controller rename;
        private Controller menu;
        private Controller folderState;
        
        private Controller theme;

        private Controller quickInput;
        private Controller webTasktarget;

        private GComponent treeComp;
        private GComponent menuComp;
        private GComponent inputComp;

        private GObject selectMask;

        private GObject menuBg;
        private GTextInput inputRename;
        private GTree tree;

        private Transition treeAnim;

        private Vector2 curDragNodeStartPos;
        private GButton treeItemThumbnail;
        private GButton treeExpandBtn;
        /// <summary>
        /// Folder cell the pointer last rolled over while dropping onto it was allowed; its
        /// rollCtrl stays at 1 until ClearDrageOverNode resets it.
        /// </summary>
        private GTreeNode targetDragOverNode;

        /// <summary>
        /// Scratch list filled by GetAllImgInPath and emptied again before that method returns.
        /// </summary>
        private List<string> allImgs = new List<string>();

        /// <summary>
        /// Root folder from the params; SearchTreeNode removes its FullName from node paths to get
        /// root-relative names.
        /// </summary>
        private DirectoryInfo _rootDirInfo;
        /// <summary>
        /// Set from the params. When true, the blacklist is not filled, and new or imported files
        /// are reported through UniversalEventTrack.
        /// </summary>
        private bool _isFreeCreation;

        /// <summary>
        /// Shared work stack for GetNodeFolderDepth, RecursiveDisposeNode and the rename callback;
        /// each of them pops it until it is empty, so it holds nothing between calls.
        /// </summary>
        private Stack<GTreeNode> tempNodeStack = new Stack<GTreeNode>();
        
        /// <summary>
        /// Full file paths built in OnRegister. IsInFileBlackList compares exact strings, and a
        /// listed file cannot be dragged and opens no menu.
        /// </summary>
        private List<string> fileBlacklist = new List<string>();
        /// <summary>
        /// Replaced by the list passed in the params. CreateTreeNodes leaves out each file whose
        /// path, with backslashes turned into '/', is in this list.
        /// </summary>
        private List<string> _fileInvisibleList = new List<string>();
        
        // 长按相关参数
        private float longPressHoldTime = 0.6f; // 长按需要持续的时间（单位：秒）
        private int holdRangeRadius =  10;   // 允许的轻微移动范围（单位：像素）

        public override void OnCreate()
        {
            window.MakeFullScreen();
            window.onShowAnimation = null;
            // Key presses on the content pane reach OnKeyDown, which handles undo and redo.
            this.window.contentPane.onKeyDown.Add(OnKeyDown);

            var contentPane = this.window.contentPane;
            this.rename = contentPane.GetController("rename");
            this.menu = contentPane.GetController("menu");
            this.folderState = contentPane.GetController("folderState");
            this.theme = contentPane.GetController("theme");

            this.treeAnim = contentPane.GetTransition("Anim");
            this.quickInput = contentPane.GetController("quickInput");
            this.webTasktarget = contentPane.GetController("webTaskTarget");

            // All three controllers start at index 0: the rename input is hidden, the menu is
            // closed and the tree is folded.
            this.rename.selectedIndex = 0;
            this.menu.selectedIndex = 0;
            this.folderState.selectedIndex = 0;
            this.treeExpandBtn = contentPane.GetChild("btnExpand").asButton;

            // The expand button unfolds the tree and the fold button below folds it; both go
            // through SetFolderState, which plays the tree animation.
            this.treeExpandBtn.onClick.Add(() => { this.SetFolderState(true); });
            
            this.treeComp = contentPane.GetChild("directoryTree").asCom;
            var platFormCtrl = this.treeComp.GetController("platform");
            
            this.tree = this.treeComp.GetChild("tree").asTree;
            platFormCtrl.selectedIndex = 0;
            this.webTasktarget.selectedIndex = 0;

            // FairyGUI calls RenderTreeNode for each node that gets a cell, and that is where
            // per-node controllers and handlers are set.
            this.tree.treeNodeRender = RenderTreeNode;
            this.treeItemThumbnail = this.treeComp.GetChild("treeItemThumbnail").asButton;
            // The drag thumbnail takes no pointer events, so while it follows the pointer the tree
            // cells below it still get their rollover and touch events.
            this.treeItemThumbnail.touchable = false;
            this.treeItemThumbnail.visible = false;

            var closeButton = this.treeComp.GetChild("btnFold").asButton;
            closeButton.onClick.Add(() =>
            {
                this.SetFolderState(false);
            });

            this.inputComp = contentPane.GetChild("inputComp").asCom;
            this.inputRename = inputComp.GetChild("inputRename").asTextInput;
            inputRename.onSubmit.Add(this.OnSubmitRename);
            this.inputRename.onFocusOut.Add(() =>
            {
                Debug.LogWarning("[TextInput] onFocusOut");
            });


            this.menuComp = contentPane.GetChild("menuComp").asCom;
            // ShowMenu uses this background's width and height to keep the menu inside the tree
            // and the pane.
            this.menuBg = this.menuComp.GetChild("n27");

            var newFolderBtn = this.menuComp.GetChild("btnNewFolder").asButton;
            var newFileBtn = this.menuComp.GetChild("btnNewFile").asButton;
            var importBtn = this.menuComp.GetChild("btnImportFile").asButton;
            var renameBtn = this.menuComp.GetChild("btnRename").asButton;
            var downloadBtn = menuComp.GetChild("btnDownload").asButton;
            var deleteBtn = this.menuComp.GetChild("btnDelete").asButton;

            newFolderBtn.onClick.Add(this.OnClickNewFolder);
            newFileBtn.onClick.Add(this.OnClickNewFile);
            renameBtn.onClick.Add(this.OnClickRename);
            downloadBtn.onClick.Add(this.OnClickDownload);
            deleteBtn.onClick.Add(this.OnClickDelete);
            importBtn.onClick.Add(this.OnClickImportFile);

            // The input mask, the menu mask and the tree's select mask all route to OnMaskClick,
            // so a click outside the input or menu submits a pending rename and closes the menu.
            var inputMask = contentPane.GetChild("inputMask");
            inputMask.onClick.Add(() => this.OnMaskClick());

            var menuMask = contentPane.GetChild("menuMsk");
            menuMask.onClick.Add(() => this.OnMaskClick());

            selectMask = this.treeComp.GetChild("selectMask");
            selectMask.onClick.Add(() => this.OnMaskClick());
        }

        /// <summary>
        /// Needs args[0] to be a FileTreeParams with a non-empty rootDirPath; otherwise the window
        /// hides and no tree is built. The cast throws if args[0] has another type.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            if (args == null || args.Length == 0)
            {
                this.Hide();
                return;
            }

            var fileTreeParams = ((FileTreeParams)args[0]);
            var rootDirPath = fileTreeParams.rootDirPath;
            if (string.IsNullOrEmpty(rootDirPath))
            {
                this.Hide();
                return;
            }

            _rootDirInfo = new DirectoryInfo(rootDirPath);
            _isFreeCreation = fileTreeParams.isFreeCreation;
            
            var blackFilePath = fileTreeParams.blackFilePath;
            // The blacklist is filled only outside free creation mode.
            if (!string.IsNullOrEmpty(blackFilePath) && !fileTreeParams.isFreeCreation)
            {
                // Joins the root and the relative path and turns both slash kinds into the
                // platform separator, so the result can be compared with node FullName values: on
                // Windows, root C:\proj and src/main.py become C:\proj\src\main.py.
                blackFilePath =
                    $"{rootDirPath}{Path.DirectorySeparatorChar}{blackFilePath}".Replace('\\', Path.DirectorySeparatorChar)
                        .Replace('/', Path.DirectorySeparatorChar);
                fileBlacklist.Add(blackFilePath);
                Debug.Log("[FileSystem] Add Blacklist: " + blackFilePath);
            }

            _fileInvisibleList = fileTreeParams.invisibleFilePaths;

            // The quick input view starts closed on each registration.
            this.quickInput.SetSelectedPage("close");

            isIDERunning = false;

            // Builds the tree and applies the saved theme; this is the only call that passes
            // updateTheme as true.
            RefreshTree(rootDirPath, true);
        }

        /// <summary>
        /// Clears per-registration state: controllers, nodes, drag and menu state, blacklist and
        /// invisible list. The command history in commandManager is kept.
        /// </summary>
        public override void OnRemove()
        {
            this.resetCtrls();
            this.ClearData();
            this.treeItemThumbnail.visible = false;
            this.isIDERunning = false;
            fileBlacklist.Clear();
            _fileInvisibleList.Clear();
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        /// <summary>
        /// Body is cast to the type each case expects, so a notification whose body has another
        /// type throws here.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case IDENotification.EVENT_LEAVE_QUESTION:
                case IDENotification.IDE_QUIT:
                    this.Hide();
                    break;

                case IDENotification.EVT_PYTHON_SOFT_UPDATE_DIR:
                    // The body is the folder to rebuild from; an empty path leaves the tree empty,
                    // because RefreshTree clears the tree before it checks the path.
                    string filePath = (string)notification.Body;
                    this.RefreshTree(filePath);
                    break;

                case IDENotification.EVT_UPDATE_SOFT_THEME:
                    bool isDarkMode = (bool)notification.Body;
                    UpdateTheme(isDarkMode);
                    break;

                case IDENotification.EVT_PYTHON_EXPAND_FOLDER:
                    // Unfolds with the default argument and does nothing if the tree is already
                    // unfolded.
                    this.SetFolderState();
                    break;

                case IDENotification.EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE:
                    bool isVisible = (bool)notification.Body;
                    SetWindowVisible(isVisible);
                    break;

                case IDENotification.EVT_PYTHON_HIDE_FILESYSTEM_TREE:
                case "EVENT_COMMIT_HOMEWORK":
                    this.Hide();
                    break;
                case IDENotification.EVT_PYTHON_SOFT_STOP_RUN:
                    this.isIDERunning = false;
                    break;
                case IDENotification.EVT_PYTHON_SOFT_START_RUN:
                    this.isIDERunning = true;
                    break;

                case IDENotification.EVT_PYTHON_IDE_FOCUS:
                    this.OnMaskClick();
                    break;
                case IDENotification.EVT_PYTHON_QUICK_INPUT_VIEW_SHOW:
                    // Only the Normal open type opens the quick input page; any other value closes
                    // it.
                    bool isQuickInputOpen = ((QuickInputOpenType)notification.Body) == QuickInputOpenType.Normal;
                    OnQuickInputViewShow(isQuickInputOpen);
                    break;
                
                case IDENotification.EVT_IDE_NO_OPEN_CODE_FILE:
                    bool isShowFileTree = (bool)notification.Body;
                    // A false body leaves the tree as it is.
                    if (isShowFileTree)
                    {
                        SetFolderState();
                    }

                    break;

                // SetSelected accepts either a full file path or a path relative to the root.
                case IDENotification.EVT_FILE_SYSTEM_TREE_UPDATE_SELECTED:
                    SetSelected(notification.Body as string);
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the tree under tree.rootNode from the folder at path. The old root data is
        /// disposed and replaced by fresh data marked as the default folder, which EnableDragNode,
        /// ShowMenu and OnClickDelete treat as not draggable, with its own menu type, and not
        /// deletable.
        /// </summary>
        private void InitTree(string path)
        {
            DisposeNode(tree.rootNode);
            var rootData = new FileSystemTreeNodeData(new DirectoryInfo(path));
            rootData.isDefaultFolder = true;
            tree.rootNode.data = rootData;
            // Set replaces any handler from an earlier refresh. A single right-button touch end on
            // the tree with no node under it and no node being worked on opens the root's menu
            // through OnLongPressItem.
            tree.onTouchEnd.Set(contextEvent =>
            {
                var node = (contextEvent.sender as GObject)?.treeNode;
                if (node == null && curOptNode == null && contextEvent.inputEvent.button == 1 &&
                    contextEvent.inputEvent.clickCount == 1)
                {
                    OnLongPressItem(contextEvent, tree.rootNode);
                }
            });

            // CreateTreeNodes returns a detached folder node for path, and its children are moved
            // under the real root. Each AddChild takes the child off topNode, so numChildren falls
            // and index 0 is always the next one. A missing folder gives null and an empty tree.
            var topNode = CreateTreeNodes(path);
            while (topNode != null && topNode.numChildren > 0)
            {
                var childNode = topNode.GetChildAt(0);
                tree.rootNode.AddChild(childNode);
            }
        }

        /// <summary>
        /// ClearData runs first so that no drag, menu or node state from the old tree points into
        /// the new one.
        /// </summary>
        private void RefreshTree(string path, bool updateTheme = false)
        {
            ClearData();
            if (string.IsNullOrEmpty(path))
            {
                Debug.LogError("[File system] path is null ！");
                return;
            }

            InitTree(path);
            if (updateTheme)
            {
                // A stored PythonTheme of 1 means dark mode; any other value, including no stored
                // value, which reads as 0, means light.
                var isDarkMode = PlayerPrefs.GetInt("PythonTheme") == 1;
                UpdateTheme(isDarkMode);
            }
        }

        /// <summary>
        /// Depth-first search for the first file node whose FullName, or whose path relative to the
        /// root, equals fileName. Folders never match and are only searched through; null means no
        /// file matched.
        /// </summary>
        private GTreeNode SearchTreeNode(GTreeNode treeNode, string fileName)
        {
            if (treeNode == null && string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            if (!treeNode.isFolder)
            {
                var nodeData = treeNode.data as FileSystemTreeNodeData;
                if (nodeData != null)
                {
                    if (nodeData.FullName.Equals(fileName))
                    {
                        return treeNode;
                    }

                    // Removing the root's FullName and the leading separators gives the relative
                    // form: with root C:\proj, the file C:\proj\src\main.py is matched by
                    // src\main.py. The separators in fileName must be the same as those in
                    // FullName.
                    var nodeName = nodeData.FullName.Replace(_rootDirInfo.FullName, string.Empty);
                    nodeName = nodeName.TrimStart(new char[] { '\\', '/' });
                    if (nodeName.Equals(fileName))
                    {
                        return treeNode;
                    }
                }
            }
            else
            {
                for (int i = 0; i < treeNode.numChildren; i++)
                {
                    var subChildNode = treeNode.GetChildAt(i);
                    var node = SearchTreeNode(subChildNode, fileName);
                    if (node != null)
                    {
                        return node;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Clears every selected mark and then marks the file found for fileName; when no file
        /// matches, nothing is left selected.
        /// </summary>
        private void SetSelected(string fileName)
        {
            var targetNode = SearchTreeNode(tree.rootNode, fileName);
            ClearAllSlecetdNode();
            if (targetNode != null)
            {
                // ExpandToLeaf opens the parent folder and every folder below it; top-level files
                // skip this because their parent is the root.
                if (targetNode.parent != tree.rootNode)
                    ExpandToLeaf(targetNode.parent);
                tree.SelectNode(targetNode);
                SetSelectedNodeState(targetNode,true);
            }
        }

        /// <summary>
        /// folderState index 1 means unfolded and 0 means folded. Asking for the current state
        /// returns early without a notification. On unfold the controller changes before the
        /// animation plays; on fold it changes only when the reversed animation ends. The
        /// folder-state notification is sent at once in both cases.
        /// </summary>
        private void SetFolderState(bool expand = true)
        {
            var index = expand ? 1 : 0;
            if (this.folderState.selectedIndex == index)
            {
                return;
            }

            if (expand)
            {
                this.folderState.selectedIndex = index;
                this.treeAnim.Play();
            }
            else
            {
                this.treeAnim.PlayReverse(() => { this.folderState.selectedIndex = index; });
            }

            VeryFacade.Instance.SendNotification(IDENotification.EVT_PYTHON_FOLDER_STATE_CHANGE, expand);
        }

        #region ui_controller

        /// <summary>
        /// Dark mode sets every theme controller to 1 and light mode sets them to 0, first on the
        /// pane and its child components, then on each tree cell.
        /// </summary>
        private void UpdateTheme(bool isDarkMode)
        {
            //--调用各子ui_controller的切换主题方法
            SetItemTheme(theme, isDarkMode);
            SetItemTheme(menuComp.GetController("theme"), isDarkMode);
            SetItemTheme(inputComp.GetController("theme"), isDarkMode);
            SetItemTheme(treeComp.GetController("theme"), isDarkMode);
            SetItemTheme(treeItemThumbnail.GetController("theme"), isDarkMode);
            SetItemTheme(treeExpandBtn.GetController("theme"), isDarkMode);

            //--- 遍历文件树，切换文件树中的各节点主题
            var node = new Stack<GTreeNode>();
            // Iterative walk with a local stack that visits every node below the root; a node
            // without a cell skips the theme step, but its children are still pushed.
            node.Push(tree.rootNode);
            while (node.Any())
            {
                var nodeResult = node.Pop();
                if (nodeResult == null)
                {
                    continue;
                }


                if (nodeResult.cell != null)
                {
                    SetItemTheme(nodeResult.cell.GetController("theme"), isDarkMode);
                }


                for (int i = 0; i < nodeResult.numChildren; i++)
                {
                    node.Push(nodeResult.GetChildAt(i));
                }
            }
        }

        private void SetItemTheme(Controller ctrl, bool isDarkMode)
        {
            if (ctrl == null)
                return;
            ctrl.selectedIndex = isDarkMode ? 1 : 0;
        }

        /// <summary>
        /// Makes the drag thumbnail look like the dragged row by copying the row's text and its
        /// type and hasChild controller pages.
        /// </summary>
        private void SetItemThumbnail(GButton btn, GTreeNode node)
        {
            if (btn == null || node == null || node.cell == null)
                return;
            btn.text = node.text;

            var nodeTypeCtrl = node.cell.GetController("type");

            var btnTypeCtrl = btn.GetController("type");
            btnTypeCtrl.selectedIndex = nodeTypeCtrl.selectedIndex;

            var nodeHasChildCtrl = node.cell.GetController("hasChild");

            var btnHasChildCtrl = btn.GetController("hasChild");
            btnHasChildCtrl.selectedIndex = nodeHasChildCtrl.selectedIndex;
        }



        /// <summary>
        /// hasChild is 1 when the node has any children and 0 otherwise; RemoveTreeNode calls this
        /// when a folder becomes empty.
        /// </summary>
        private void UpdateTreeNodeCtrl(GTreeNode node)
        {
            if (node == null || node.cell == null)
                return;
            var hasChildCtrl = node.cell.GetController("hasChild");
            hasChildCtrl.selectedIndex = node.numChildren > 0 ? 1 : 0;
        }

        /// <summary>
        /// Puts every per-node controller back to 0 before RenderTreeNode sets them, so nothing
        /// from an earlier render of this cell remains.
        /// </summary>
        private void ResetTreeNodeCtrl(GTreeNode node)
        {
            if (node == null || node.cell == null)
                return;
            node.cell.GetController("hasChild").selectedIndex = 0;
            node.cell.GetController("selected").selectedIndex = 0;
            node.cell.GetController("rollCtrl").selectedIndex = 0;
            node.cell.GetController("hasChild").selectedIndex = 0;
            node.cell.GetController("leaf").selectedIndex = 0;
            node.cell.GetController("dragMove").selectedIndex = 0;
        }

        // 取消所有节点的选中状态
        private void ClearAllSlecetdNode()
        {
            // Starts at the root, whose own cell is not touched.
            RecursiveUnSelectNode(tree.rootNode);
        }

        /// <summary>
        /// Clears the selected controller of each direct child, then repeats inside each child
        /// folder, so every node below treeNode ends up unselected.
        /// </summary>
        private void RecursiveUnSelectNode(GTreeNode treeNode)
        {
            if (treeNode == null)
            {
                return;
            }

            for (int i = 0; i < treeNode.numChildren; ++i)
            {
                var subNode = treeNode.GetChildAt(i);
                SetSelectedNodeState(subNode, false);
            }
        

            if (treeNode.isFolder)
            {
                for (int i = 0; i < treeNode.numChildren; i++)
                {
                    RecursiveUnSelectNode(treeNode.GetChildAt(i));
                }
            }
        }

        /// <summary>
        /// Index 1 draws the node as selected and 0 as not; nodes without a cell are skipped.
        /// </summary>
        private void SetSelectedNodeState(GTreeNode node, bool selected)
        {
            if (node == null || node.cell == null)
                return;
            node.cell.GetController("selected").selectedIndex = selected ? 1 : 0;
        }

        /// <summary>
        /// Index 1 marks the node as the one being dragged.
        /// </summary>
        private void SetDragedNodeState(GTreeNode node, bool draged)
        {
            if (node == null || node.cell == null)
                return;
            node.cell.GetController("dragMove").selectedIndex = draged ? 1 : 0;
        }

        #endregion

        #region tree_item

        /// <summary>
        /// Called by FairyGUI for each rendered node. It resets and sets the cell's controllers
        /// from the node data and the saved theme, refreshes the hasChild mark of the node and its
        /// parent, and installs the click and drag handlers. Each handler is installed with Set, so
        /// rendering the node again replaces its handlers instead of adding more.
        /// </summary>
        private void RenderTreeNode(GTreeNode node, GComponent obj)
        {
            ResetTreeNodeCtrl(node);
            Controller type = node.cell.GetController("type");
            FileSystemTreeNodeData nodeData = node.data as FileSystemTreeNodeData;

            //set theme
            var isDarkMode = PlayerPrefs.GetInt("PythonTheme") == 1;
            SetItemTheme(node.cell.GetController("theme"), isDarkMode);

            //set type
            if (!node.isFolder)
            {
                var file = nodeData.fileInfo;
                var extension = Path.GetExtension(file.Name);
                var fileType = FileSystemOperationUtils.GetFileType(extension);

                //txt: ctrl=0， audio: ctrl=2， image: ctrl=3， python: ctrl=4， other: ctrl=5
                switch (fileType)
                {
                    case FileSystemFileType.Txt:
                        type.selectedIndex = 0;
                        break;
                    case FileSystemFileType.Audio:
                        type.selectedIndex = 2;
                        break;
                    case FileSystemFileType.Img:
                        type.selectedIndex = 3;
                        break;
                    case FileSystemFileType.Python:
                        type.selectedIndex = 4;
                        break;
                    default:
                        type.selectedIndex = 5;
                        break;
                }
            }
            else
            {
                // 0-text, 1-folder
                var folder= nodeData.directoryInfo;
                // Every folder uses type 1, whatever it holds.
                type.selectedIndex = 1;
            }

            // The shown text is the node data's showName.
            node.text = nodeData.showName;
            UpdateTreeNodeCtrl(node);
            // The parent's hasChild mark is refreshed too, so it shows a child once one is
            // rendered under it.
            UpdateTreeNodeCtrl(node.parent);

            node.cell.onClick.Set(OnClickItem);
            node.cell.onRightClick.Set(OnRightClickItem);

            node.cell.touchable = true;
            // Touch begin resets the long-press flag and, if this node may be dragged, stores the
            // start point and fills the thumbnail. The drag itself starts only on the first move.
            node.cell.onTouchBegin.Set(context =>
            {
                nodeData.isLongPressed = false;
                if (!EnableDragNode(node))
                    return;
                
                curDragNodeStartPos = context.inputEvent.position;
                SetItemThumbnail(treeItemThumbnail, node);
            });

            // The first move over a draggable node makes it curDragNode, which also computes its
            // folder depth, marks it as dragged and shows the thumbnail; later moves keep the
            // thumbnail at the pointer.
            node.cell.onTouchMove.Set(context =>
            {
                if (!EnableDragNode(node))
                    return;
                // After a long press on this node, which opens its menu, a move cancels the drag,
                // hides the thumbnail and clears the drop target.
                if (nodeData.isLongPressed)
                {
                    this.treeItemThumbnail.visible = false;
                    SetDragedNodeState(curDragNode, false);
                    ClearDragNode(true);
                    return;
                }

                if (curDragNode == null)
                {
                    curDragNode = node;
                    SetDragedNodeState(curDragNode, true);
                }

                if (!this.treeItemThumbnail.visible)
                {
                    this.treeItemThumbnail.visible = true;
                }

                // The pointer position is global, so it is turned into pane coordinates; the
                // thumbnail is placed with its vertical middle at the pointer.
                var localVec2 = this.window.contentPane.GlobalToLocal(
                    new Vector2(context.inputEvent.position.x, context.inputEvent.position.y));
                treeItemThumbnail.SetXY(localVec2.x, localVec2.y - treeItemThumbnail.height / 2f);
            });

            // On release the dragged look and the thumbnail are removed. The move runs only if the
            // last rolled-over folder still accepts the drop, and drag state is cleared in either
            // case.
            node.cell.onTouchEnd.Set(context =>
            {
                if (!EnableDragNode(node))
                    return;
                SetDragedNodeState(curDragNode, false);
                this.treeItemThumbnail.visible = false;
                if (EnableDropToNode(targetDragOverNode))
                {
                    OnMoveTreeItem(context, curDragNode, targetDragOverNode);
                }

                ClearDragNode();
            });

            // Rolling over a folder that accepts the current drag makes it the drop target and
            // highlights it through rollCtrl; outside a drag EnableDropToNode is false, so nothing
            // changes.
            node.cell.asButton.onRollOver.Set(context =>
            {
                if (!EnableDropToNode(node))
                    return;
                targetDragOverNode = node;
                SetCompCtrlState(node.cell, "rollCtrl", 1);
            });

            // Leaving such a folder clears the drop target and its highlight.
            node.cell.asButton.onRollOut.Set(context =>
            {
                if (!EnableDropToNode(node))
                    return;
                ClearDrageOverNode();
            });
        }

        /// <summary>
        /// A drop needs file operations allowed, a dragged node below level 0, and a target folder
        /// that differs from the dragged node, is not already its parent, is not inside the dragged
        /// folder and leaves room for the dragged folder tree within maxFolderLevel.
        /// </summary>
        private bool EnableDropToNode(GTreeNode targetNode)
        {
            if (!enableOptFilesys || curDragNode == null || curDragNode.level < 1 || targetNode == null || !targetNode.isFolder)
            {
                return false;
            }

            if (curDragNode == targetNode)
            {
                return false;
            }

            // curDraNodeFolderDepth counts the folder levels of the dragged folder tree and is 0
            // for a file. A folder with one subfolder has depth 2: dropped on a folder at level 4
            // it gives 4 + 2 = 6, which is over 5 and refused; at level 3 it gives 5 and is
            // allowed.
            if (targetNode.level + curDraNodeFolderDepth > maxFolderLevel)
                return false;

            if (curDragNode.parent == targetNode)
                return false;

            // A target deeper than the dragged node may be inside it. The walk climbs from the
            // target's parent while each ancestor is at least as deep as the dragged node; meeting
            // the dragged node means the target is inside it and the drop is refused, and running
            // out of ancestors also refuses it.
            if (curDragNode.level < targetNode.level)
            {
                var node = targetNode.parent;
                while (node != null && curDragNode.level <= node.level)
                {
                    if (node == curDragNode)
                        return false;
                    node = node.parent;
                }

                if (node == null)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// A node may be dragged only when file operations are allowed, it has a parent and a cell,
        /// the right mouse button is not held, it is not the default folder and its path is not
        /// blacklisted.
        /// </summary>
        private bool EnableDragNode(GTreeNode node)
        {
            var nodeData = node.data as FileSystemTreeNodeData;
            return enableOptFilesys && node != null && node.parent != null && node.cell != null && !Input.GetMouseButton(1) &&
                   !nodeData.isDefaultFolder && !IsInFileBlackList(nodeData.FullName);
        }

        /// <summary>
        /// 计算以当前文件夹为根节点的文件夹树的深度
        /// </summary>
        private int GetNodeFolderDepth(GTreeNode node)
        {
            // Files and null give 0.
            if (node == null || !node.isFolder)
                return 0;
            // Visits every folder below node with the shared stack and keeps the deepest level
            // met; the result counts the levels from node down to that folder. A folder at level 2
            // with a subfolder at level 3 gives 3 - 2 + 1 = 2, and a folder with no subfolders
            // gives 1.
            int folderDepth = node.level;
            tempNodeStack.Push(node);
            while (tempNodeStack.Any())
            {
                var nodeResult = tempNodeStack.Pop();
                if (nodeResult.level > folderDepth)
                {
                    folderDepth = nodeResult.level;
                }

                for (int i = 0; i < nodeResult.numChildren; i++)
                {
                    var cNode = nodeResult.GetChildAt(i);
                    if (cNode.isFolder)
                    {
                        tempNodeStack.Push(cNode);
                    }
                }
            }

            return folderDepth - node.level + 1;
        }

        /// <summary>
        /// 比较两个字符串，先比较前缀，再比较后面的数字（如果存在的话）
        /// case1:'admin1.txt' , admin2.txt  -- admin1.txt，admin2.txt
        /// case2:'file1.txt', 'file10.txt' -- file1.txt，file10.txt
        /// case3:'file_10.txt', 'file_1.txt' -- file_1.txt，file_10.txt
        /// </summary>
        private int CompareStrings(string a, string b)
        {
            //判断a,b null 
            if (a == null && b == null) return 0;
            // Null sorts before any string.
            if (a == null) return -1;
            if (b == null) return 1;


            // The pattern depends only on whether a has an extension and is used for b as well. It
            // is not anchored, and \w* is greedy and also takes digits, so group 1 holds
            // everything before the last digit and group 2 only that digit: admin12.txt splits
            // into admin1 and 2.
            var pattern = Path.HasExtension(a) ? @"(\w*)(\d+)\.(\w+)" : @"(\w*)(\d+)";
            // 匹配字符串 a 和 b，分别提取前缀和数字
            var matchA = Regex.Match(a, pattern);
            var matchB = Regex.Match(b, pattern);
            //前缀
            var prefixA = matchA.Groups[1].Success ? matchA.Groups[1].Value : null;
            var prefixB = matchB.Groups[1].Success ? matchB.Groups[1].Value : null;
            // When a name has no digit where the pattern needs one, the match fails,
            // Groups[1].Success is false and plain string.Compare decides.
            if (prefixA == null || prefixB == null)
            {
                return string.Compare(a, b);
            }

            // 比较前缀部分
            int prefixComparison = string.Compare(prefixA, prefixB);
            // With equal prefixes the numbers decide: admin1.txt against admin2.txt gives prefixes
            // admin and admin, then numbers 1 and 2, so the result is negative and admin1.txt
            // comes first.
            if (prefixComparison != 0)
            {
                return prefixComparison; // 如果前缀不同，直接返回比较结果
            }

            // 如果前缀相同，比较数字部分
            int numberA = matchA.Groups[2].Success ? int.Parse(matchA.Groups[2].Value) : -1;
            int numberB = matchB.Groups[2].Success ? int.Parse(matchB.Groups[2].Value) : -1;

            return numberA.CompareTo(numberB);
        }

        /// <summary>
        /// Builds a detached node tree for a path. An existing file with an extension becomes a
        /// single file node; a folder becomes a folder node holding its subfolders, built the same
        /// way, followed by its visible files. Anything else, such as a missing path or a file
        /// without an extension, gives null.
        /// </summary>
        private GTreeNode CreateTreeNodes(string dir)
        {
            // 是文件
            if (File.Exists(dir) && Path.HasExtension(dir))
            {
                var fileInfo = new FileInfo(dir);
                return CreateTreeNode(false, fileInfo);
            }

            if (!Directory.Exists(dir))
                return null;

            var dirInfo = new DirectoryInfo(dir);
            // CreateTreeNode returns null for names starting with '.', so such folders are skipped
            // together with everything inside them.
            var rootNode = CreateTreeNode(true, dirInfo);
            if (rootNode != null)
            {
                // Subfolders are added with reSort on, so each one is placed among the folders in
                // CompareStrings order.
                var dirInfos = dirInfo.GetDirectories();
                foreach (var childDirInfo in dirInfos)
                {
                    var node = CreateTreeNodes(childDirInfo.FullName);
                    if (node == null)
                    {
                        continue;
                    }

                    AddTreeNode(rootNode, node, true);
                    node.data = new FileSystemTreeNodeData(childDirInfo);
                }

                // Files are appended after all folders, in the order GetFiles returns them; files
                // in the invisible list or whose names start with '.' are left out.
                var fileInfos = dirInfo.GetFiles();
                for (int i = 0; i < fileInfos.Length; i++)
                {
                    var fileInfo = fileInfos[i];
                    if (!IsInFileInvisibleList(fileInfo.FullName))
                    {
                        AddTreeNode(rootNode, fileInfo, false);
                    }
                }
            }

            return rootNode;
        }

        /// <summary>
        /// Returns a node holding fresh FileSystemTreeNodeData for info, or null for a name
        /// starting with '.'; callers skip null nodes.
        /// </summary>
        private GTreeNode CreateTreeNode(bool isFolder, FileSystemInfo info)
        {
            if (info.Name.StartsWith("."))
            {
                return null;
            }

            var node = new GTreeNode(isFolder);
            node.data = new FileSystemTreeNodeData(info);
            return node;
        }

        /// <summary>
        /// 添加节点
        /// </summary>
        /// <param name="rootNode"></param>
        /// <param name="dir"></param>
        /// <returns></returns>
        private GTreeNode AddTreeNode(GTreeNode rootNode, string dir)
        {
            // Builds the subtree for dir from disk and inserts it sorted; returns null, with the
            // tree unchanged, when CreateTreeNodes gives nothing.
            var node = CreateTreeNodes(dir);
            AddTreeNode(rootNode, node, true);
            return node;
        }

        private GTreeNode AddTreeNode(GTreeNode rootNode, FileSystemInfo info, bool isFolder, bool reSort = false)
        {
            // Adds one node for info without reading its content, sorting only when reSort is set.
            var node = CreateTreeNode(isFolder, info);
            AddTreeNode(rootNode, node, reSort);
            return node;
        }

        /// <summary>
        /// 添加 node
        /// </summary>
        /// <param name="rootNode"></param>
        /// <param name="node"></param>
        private void AddTreeNode(GTreeNode rootNode, GTreeNode node, bool reSort = false)
        {
            // Inserts node under rootNode, appending unless reSort is set and rootNode already has
            // children; null arguments leave the tree unchanged.
            if (rootNode == null || node == null)
            {
                return;
            }

            if (!reSort || rootNode.numChildren < 1)
            {
                rootNode.AddChild(node);


                var nodeData = node.data as FileSystemTreeNodeData;
                var rootData = rootNode.data as FileSystemTreeNodeData;
                Debug.Log("[FileSystem] Add " + nodeData.FullName + " -> " + rootData.FullName);
                return;
            }

            //添加排序
            //0.无论新文件夹名称如何变化，新添加的文件夹依然按照文件夹进行排序且文件夹在最上方
            //1.对添加的节点的名字进行分析，如果是admin+数字 的规则，且目标节点及已添加节点存在admin*的文件的情况下，
            //按照新文件的序号插入到对应admin*文件上或者下，如果序号已经存在，则顺势往下排列，直到找到空的*文件夹
            var addIndex = rootNode.numChildren;
            var fileData = node.data as FileSystemTreeNodeData;
            var fileName = Path.GetFileName(fileData.FullName);
            // Scans children from the last one up and stops at the first that should stay above
            // node, so addIndex ends just after it; folders go before every file, and a file never
            // goes above a folder. With children folder A, a1.txt and a3.txt (as their texts) and
            // a new file a2.txt, a3.txt compares greater and sets index 2, then a1.txt stops the
            // scan, so a2.txt lands at index 2.
            for (int i = rootNode.numChildren - 1; i >= 0; i--)
            {
                var childNode = rootNode.GetChildAt(i);
                if (childNode.isFolder != node.isFolder)
                {
                    // 文件不插文件夹前面，文件夹插在文件前面
                    if (!node.isFolder)
                        break;
                    addIndex = i;
                    continue;
                }

                // Children are compared by their shown text, while the new node is compared by the
                // file name taken from its path.
                if (CompareStrings(fileName, childNode.text) >= 0)
                {
                    break;
                }

                addIndex = i;
            }


            rootNode.AddChildAt(node, addIndex);
            //Log Info
            var rootNodeData = rootNode.data as FileSystemTreeNodeData;
            Debug.Log("[FileSystem] Add " + fileData.FullName + " -> " + rootNodeData.FullName);
        }

        /// <summary>
        /// 删除 UI Node
        /// </summary>
        private void RemoveTreeNode(GTreeNode rootNode, GTreeNode node, bool recursionChildren = false)
        {
            // Detaches node from rootNode after disposing its data, or with recursionChildren the
            // data of its whole subtree, and then drops its children.
            var nodeData = node.data as FileSystemTreeNodeData;
            var rootData = rootNode.data as FileSystemTreeNodeData;
            Debug.Log("[FileSystem] Remove " + nodeData.FullName + " -> " + rootData.FullName);

            if (recursionChildren)
                RecursiveDisposeNode(node);
            else
                DisposeNode(node);

            node.RemoveChildren();
            rootNode.RemoveChild(node);
            // A folder left empty is collapsed and loses its hasChild mark.
            if (rootNode.numChildren == 0)
            {
                rootNode.expanded = false;
                UpdateTreeNodeCtrl(rootNode);
            }
        }

        /// <summary>
        /// Disposes the data of node and of every node below it, clearing the shared stack first.
        /// </summary>
        private void RecursiveDisposeNode(GTreeNode node)
        {
            if (node == null)
                return;
            tempNodeStack.Clear();
            tempNodeStack.Push(node);
            while (tempNodeStack.Any())
            {
                var nodeResult = tempNodeStack.Pop();
                for (int i = 0; i < nodeResult.numChildren; i++)
                    tempNodeStack.Push(nodeResult.GetChildAt(i));
                DisposeNode(nodeResult);
            }
        }

        /// <summary>
        /// Only disposes the node's data; the node stays in the tree.
        /// </summary>
        private void DisposeNode(GTreeNode node)
        {
            if (node == null)
                return;
            var nodeData = node.data as FileSystemTreeNodeData;
            nodeData?.Dispose();
        }

        /// <summary>
        /// Expands node and every folder below it; a file ends the recursion.
        /// </summary>
        private void ExpandToLeaf(GTreeNode node)
        {
            if (!node.isFolder)
            {
                return;
            }

            node.expanded = true;
            for (int i = 0; i < node.numChildren; i++)
                ExpandToLeaf(node.GetChildAt(i));
        }

        /// <summary>
        /// Missing components or controllers are ignored.
        /// </summary>
        private void SetCompCtrlState(GComponent comp, string ctrName, int state)
        {
            if (comp == null)
                return;
            var ctr = comp.GetController(ctrName);
            if (ctr != null)
            {
                ctr.selectedIndex = state;
            }
        }

        #endregion

        #region Action

        #region - ui_handler -

        /// <summary>
        /// Single click on a cell. It is ignored while file operations are off, after a long press
        /// on this node, or during a drag. Otherwise it selects the node, opens a viewer for images
        /// and audio or asks the editor to open text and Python files, and finally clears
        /// curOptNode.
        /// </summary>
        private async void OnClickItem(EventContext context)
        {
            if (!enableOptFilesys)
                return;

            var treeNode = (context.sender as GObject)?.treeNode;
            var nodeData = treeNode.data as FileSystemTreeNodeData;
            // The property pattern is false when nodeData is null or isLongPressed is true.
            if (nodeData is not { isLongPressed: false } || curDragNode != null)
                return;

            Debug.Log($"[Tree Item] Click: {treeNode.text}. level: {treeNode.level}");

            tree.SelectNode(treeNode);

            var fileInfo = (treeNode.data as FileSystemTreeNodeData)?.fileInfo;
            var extension = Path.GetExtension(fileInfo?.Name);
            extension = extension?.ToLower();
            ClearAllSlecetdNode();
            await FSTask.Delay(10);
            SetSelectedNodeState(treeNode, true);
            
            // The image viewer gets every image in the clicked file's folder along with the
            // clicked path, and the audio viewer gets the same for audio files.
            if (FileSystemOperationUtils.IsImg(extension))
            {
                var parentPath = GetParentPath(fileInfo.FullName);
                var allImgs = GetAllImgInPath(parentPath);
                
                await VeryFacade.Instance.ShowWindowAsync("PopupFileSystemImageView.PythonIDE",
                    new object[] { true, allImgs,fileInfo.FullName }, true);
            }
            else if(FileSystemOperationUtils.IsAudio(extension))
            {
                var parentPath = GetParentPath(fileInfo.FullName);
                var allAudios = GetAllAudiosInPath(parentPath);
                await VeryFacade.Instance.ShowWindowAsync("PopupFileSystemAudioView.PythonIDE",new object[]{allAudios,fileInfo.FullName}, true);
            }
            else if(FileSystemOperationUtils.IsTxt(extension)||FileSystemOperationUtils.IsPython(extension))
            {
                VeryFacade.Instance.SendNotification(IDENotification.EVT_FILE_TREE_ITEM_DOUBLE_CLICKED,fileInfo.FullName);
            }

            ClearCurNode();
        }
        
        /// <summary>
        /// Lists the full paths of image files directly in path, not in subfolders. exclude is
        /// compared with each lower-cased extension, so it drops an extension rather than a file
        /// name; the default empty value drops only files without an extension.
        /// </summary>
        private string[] GetAllImgInPath(string path,string exclude="")
        {
            allImgs.Clear();
            var directoryInfo = new DirectoryInfo(path);
            var files = directoryInfo.GetFiles();
            var ex = !string.IsNullOrEmpty(exclude) ? exclude.ToLower() : "";
            for (int i = 0; i < files.Length; i++)
            {
                var extension = Path.GetExtension(files[i].Name).ToLower();
                if (extension!=ex&&FileSystemOperationUtils.IsImg(extension))
                {
                    allImgs.Add(files[i].FullName);
                }
            }
            
            var res = allImgs.ToArray();
            allImgs.Clear();
            return res;
        }
        
        /// <summary>
        /// Same as GetAllImgInPath, for audio files, using a local list.
        /// </summary>
        private string[] GetAllAudiosInPath(string path,string exclude="")
        {
            List<string> allAudios  = new List<string>();
            var directoryInfo = new DirectoryInfo(path);
            var files = directoryInfo.GetFiles();
            var ex = !string.IsNullOrEmpty(exclude) ? exclude.ToLower() : "";
            for (int i = 0; i < files.Length; i++)
            {
                var extension = Path.GetExtension(files[i].Name).ToLower();
                if (extension!=ex&&FileSystemOperationUtils.IsAudio(extension))
                {
                    allAudios.Add(files[i].FullName);
                }
            }
            return allAudios.ToArray();
        }


        /// <summary>
        /// Right click opens the menu for a node; on a blacklisted file it only closes an open
        /// menu, without submitting a rename.
        /// </summary>
        private void OnRightClickItem(EventContext context)
        {
            if (!enableOptFilesys)
                return;

            var treeNode = (context.sender as GObject) == tree ? tree.rootNode : (context.sender as GObject)?.treeNode;
            if (treeNode == null)
                return;
            if (IsNodeInBlackList(treeNode))
            {
                OnMaskClick(false);
                return;
            }
            // The root gets the menu but is not selected in the tree.
            if (treeNode != tree.rootNode)
            {
                tree.SelectNode(treeNode);
            }
            
            ShowMenu(treeNode, context.inputEvent.position);
            Debug.Log("[Tree Item] Right Click: " + (treeNode.text ?? "Root"));
        }

        /// <summary>
        /// Opens the menu for node as a long press and sets isLongPressed, so the next click on it
        /// is ignored and a drag over it is cancelled. Nothing happens while the right button is
        /// held, during a drag, for a blacklisted file, or for the default folder while another
        /// node is being worked on.
        /// </summary>
        private void OnLongPressItem(EventContext eventContext, GTreeNode node)
        {
            if (!enableOptFilesys)
                return;

            var nodeData = node.data as FileSystemTreeNodeData;
            if (Input.GetMouseButton(1) || curDragNode != null || (curOptNode != null && nodeData.isDefaultFolder) ||
                IsNodeInBlackList(node))
            {
                return;
            }

            nodeData.isLongPressed = true;
            // The default folder is not selected; every selection mark is cleared instead.
            if (!nodeData.isDefaultFolder)
            {
                tree.SelectNode(node);
            }
            else
            {
                ClearAllSlecetdNode();
            }
            ShowMenu(node, eventContext.inputEvent.position);
            Debug.Log("[Tree Item] LongPress: " + nodeData.showName);
        }

        /// <summary>
        /// Moves sourceNode into destNode's folder through a command; dropping onto its own parent
        /// or onto a node with the same path does nothing.
        /// </summary>
        private void OnMoveTreeItem(EventContext context, GTreeNode sourceNode, GTreeNode destNode)
        {
            if (!enableOptFilesys || sourceNode == null || destNode == null || sourceNode.parent == destNode)
                return;

            var sourceData = sourceNode.data as FileSystemTreeNodeData;
            var sourcePath = sourceData.FullName;
            var destData = destNode.data as FileSystemTreeNodeData;
            var destPath = destData.FullName;
            if (sourcePath == destPath)
                return;

            // The callback does not look at isDo: it removes the node at fromPath with its whole
            // subtree, waits 100 ms, rebuilds the moved item from disk under toPath's parent,
            // expands it and its ancestors, and reports the path change as a rename.
            var cmd = new MoveFileSystemCommand(sourcePath, destPath, async (isDo, fromPath, toPath) =>
            {
                var waitDeleteNode = GetTreeNodeByPath(tree.rootNode, fromPath);
                RemoveTreeNode(waitDeleteNode.parent, waitDeleteNode, true);
                await FSTask.Delay(100);
                var parentNode = GetTreeNodeByPath(tree.rootNode, GetParentPath(toPath));
                var newNode = AddTreeNode(parentNode, toPath);
                if (newNode != null)
                {
                    ExpandToLeaf(newNode);
                }
                parentNode.ExpandToRoot();
                VeryFacade.Instance.SendNotification(IDENotification.EVT_RENAME_FILE_END, new string[] { fromPath, toPath });
            });
            commandManager.ExecuteCommand(cmd);
        }

        #endregion

        #region - tool -

        /// <summary>
        /// Opens the menu for node at a global position and makes node curOptNode, which marks it
        /// selected.
        /// </summary>
        private void ShowMenu(GTreeNode node, Vector2 position)
        {
            if (!enableOptFilesys)
                return;

            var nodeData = node.data as FileSystemTreeNodeData;
            curOptNode = node;

            if (menu.selectedIndex == 0)
            {
                menu.selectedIndex = 1;
            }

            // 0 - item node， 1 - leaf node， 2 - defalut_folder_node， 3 - Subnode reach the level limit
            var ctrlIndex = nodeData.isDefaultFolder ? 2 : node.isFolder ? node.level < maxFolderLevel ? 0 : 3 : 1;
            // The default folder gives 2, a folder above level 5 gives 0, a folder at level 5 or
            // deeper gives 3, and a file gives 1.
            menuComp.GetController("menuType").selectedIndex = ctrlIndex;
            var localMousePos = this.window.contentPane.GlobalToLocal(position);
            // Keeps the menu inside the tree width and pane height: on a tree 400 wide with a menu
            // background 150 wide, a click at x 320 puts the menu at x 250.
            localMousePos.x = Mathf.Min(localMousePos.x, this.treeComp.width - this.menuBg.width);
            localMousePos.y = Mathf.Min(localMousePos.y, this.window.contentPane.height - this.menuBg.height);
            menuComp.SetXY(localMousePos.x, localMousePos.y);
        }

        /// <summary>
        /// Depth-first search by exact, case-sensitive FullName; returns null when no node has that
        /// path.
        /// </summary>
        private GTreeNode GetTreeNodeByPath(GTreeNode treeNode, string path)
        {
            // The start node matches too, so the root folder's path finds tree.rootNode.
            if ((treeNode.data as FileSystemTreeNodeData)?.FullName == path)
                return treeNode;
            for (int i = 0; i < treeNode.numChildren; i++)
            {
                var node = treeNode.GetChildAt(i);
                var nodeData = node.data as FileSystemTreeNodeData;
                if (nodeData.FullName == path)
                    return node;
                if (node.isFolder)
                {
                    var result = GetTreeNodeByPath(node, path);
                    if (result != null)
                        return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the full path of the folder holding path, for example C:\proj\src for
        /// C:\proj\src\main.py.
        /// </summary>
        private string GetParentPath(string path)
        {
            var dirInfo = new DirectoryInfo(Path.GetDirectoryName(path));
            return dirInfo.FullName;
        }

        private void HideMenu()
        {
            if (this.menu.selectedIndex == 0)
            {
                return;
            }

            this.menu.selectedIndex = 0;
        }
        
        private void HideRename()
        {
            this.rename.selectedIndex = 0;
        }

        private void ClearCurNode()
        {
            curOptNode = null;
        }

        /// <summary>
        /// Ends a drag: optionally clears the drop target highlight, then sets curDragNode to null,
        /// which puts the depth back to 0, and resets the start point.
        /// </summary>
        private void ClearDragNode(bool clearDragover = true)
        {
            if (clearDragover)
            {
                ClearDrageOverNode();
            }

            curDragNode = null;
            curDragNodeStartPos = Vector2.zero;
        }
        
        private void ClearDrageOverNode()
        {
            if (this.targetDragOverNode != null)
            {
                this.SetCompCtrlState(targetDragOverNode.cell, "rollCtrl", 0);
                targetDragOverNode = null;
            }
        }


        private void Hide()
        {
            window.Hide();
        }

        private void SetWindowVisible(bool isVisible)
        {
            window.visible = isVisible;
        }

        #endregion

        #region - clear -

        /// <summary>
        /// Hides the rename input, folds the tree without animation and closes the menu.
        /// </summary>
        private void resetCtrls()
        {
            this.rename.selectedIndex = 0;
            this.folderState.selectedIndex = 0;

            this.HideMenu();
        }

        /// <summary>
        /// Removes all nodes under the root and clears drag and current-node state and the image
        /// scratch list.
        /// </summary>
        private void ClearData()
        {
            this.ClearDragNode(true);
            this.ClearCurNode();
            this.tree.rootNode.RemoveChildren();
            allImgs.Clear();
        }

        #endregion

        #region - menu_item_onClick -

        /// <summary>
        /// Creates a new file in curOptNode's folder through a command; on a file node it only
        /// clears curOptNode. The new path starts from the default file name inside that folder and
        /// is passed through GetNewPathByDestDirectory before the command runs.
        /// </summary>
        private void OnClickNewFile()
        {
            this.HideMenu();

            if (!curOptNode.isFolder)
            {
                this.ClearCurNode();
                return;
            }

            var folderData = curOptNode.data as FileSystemTreeNodeData;
            var folder = folderData.directoryInfo;
            var defaultName =
                $"{folder.FullName}{Path.DirectorySeparatorChar}{FileSystemOperationUtils.GetDefaultName(false)}";
            var filePath = FileSystemOperationUtils.GetNewPathByDestDirectory(defaultName, folder.FullName, false);
            // With isDo the callback adds a node for the created file, sorted into its folder, and
            // opens the folder; otherwise it closes the rename input and menu and removes the
            // node.
            var cmd = new CreateFileSystemCommand(filePath, (isDo, path) =>
            {
                if (isDo)
                {
                    // During the first run curOptNode is still the chosen folder; when it is null
                    // the folder is found from the file's parent path.
                    var parentNode = curOptNode ?? GetTreeNodeByPath(tree.rootNode, GetParentPath(path));
                    var fileInfo = new FileInfo(path);
                    var newNode = CreateTreeNode(false, fileInfo);
                    if (newNode != null)
                    {
                        AddTreeNode(parentNode, newNode, true);
                        parentNode.expanded = true;
                        // Renaming of the new node starts only when curOptNode is set, which is
                        // the case on the first run.
                        if (curOptNode != null)
                            RequestFocus(newNode);
                    }
                }
                else
                {
                    HideRename();
                    HideMenu();
                    var removeNode = GetTreeNodeByPath(tree.rootNode, path);
                    if (removeNode != null)
                    {
                        RemoveTreeNode(removeNode.parent, removeNode);
                    }
                }
            });
            commandManager.ExecuteCommand(cmd);

            // Free creation mode reports an added .py file.
            if (_isFreeCreation)
            {
                var freeCreationProxy = VeryFacade.Instance.RetrieveProxy(nameof(FreeCreationProxy)) as FreeCreationProxy;
                UniversalEventTrack.TrackFreeCreationAddFile(freeCreationProxy.CurCreationModel, ".py");
            }
        }

        /// <summary>
        /// Works like OnClickNewFile but creates a folder inside curOptNode's directoryInfo and
        /// reports nothing to UniversalEventTrack.
        /// </summary>
        private void OnClickNewFolder()
        {
            this.HideMenu();

            var folderData = curOptNode.data as FileSystemTreeNodeData;
            var folder = folderData.directoryInfo;
            var defaultName =
                $"{folder.FullName}{Path.DirectorySeparatorChar}{FileSystemOperationUtils.GetDefaultName(true)}";
            var folderPath = FileSystemOperationUtils.GetNewPathByDestDirectory(defaultName, folder.FullName, true);
            var cmd = new CreateFileSystemCommand(folderPath, (isDo, path) =>
            {
                if (isDo)
                {
                    var parentNode = curOptNode ?? GetTreeNodeByPath(tree.rootNode, GetParentPath(path));
                    var dirInfo = new DirectoryInfo(path);
                    var newNode = CreateTreeNode(true, dirInfo);
                    if (newNode != null)
                    {
                        AddTreeNode(parentNode, newNode, true);
                        parentNode.expanded = true;
                        if (curOptNode != null)
                            RequestFocus(newNode);
                    }
                }
                else
                {
                    HideRename();
                    HideMenu();
                    var removeNode = GetTreeNodeByPath(tree.rootNode, path);
                    if (removeNode != null)
                    {
                        RemoveTreeNode(removeNode.parent, removeNode);
                    }
                }
            });
            commandManager.ExecuteCommand(cmd);
        }

        /// <summary>
        /// Opens the rename input over curOptNode's title, filled with the name without extension
        /// and fully selected, then tells the IDE that a rename started; submitting goes through
        /// OnSubmitRename.
        /// </summary>
        private void OnClickRename()
        {
            this.HideMenu();
            Debug.Log("[Tree Item] Rename: " + curOptNode.text);
            this.rename.selectedIndex = 1;

            var nodeData = curOptNode.data as FileSystemTreeNodeData;
            var nodeTitle = curOptNode.cell.GetChild("title").asTextField;
            // The title position goes from cell space to global to pane space, so the input covers
            // the title.
            var globalVec = this.window.contentPane.GlobalToLocal(nodeTitle.LocalToGlobal(Vector2.zero));
            inputComp.width = nodeTitle.width;
            inputComp.height = nodeTitle.height;
            inputComp.position = globalVec;
            inputRename.text = Path.GetFileNameWithoutExtension(nodeData.info.Name);

            // The highlight color is switched only around RequestFocus and SetSelection and put
            // back straight after them.
            var oldColor = UIConfig.inputHighlightColor;
            ColorUtility.TryParseHtmlString("#C1D7FE", out var newColor);
            UIConfig.inputHighlightColor = newColor;
            inputRename.RequestFocus();
            inputRename.SetSelection(0, inputRename.text.Length);
            UIConfig.inputHighlightColor = oldColor;
            
            base.Facade.SendNotificationImmediately(IDENotification.EVT_PYTHON_IDE_RENAME_START);
        }

        /// <summary>
        /// Applies the text of the rename input to curOptNode, keeping the original extension.
        /// </summary>
        private void OnSubmitRename()
        {
            Debug.Log("[Tree Item] Rename: " + inputRename.text);
           
            this.HideRename();

            var nodeTitle = curOptNode.cell.GetChild("title").asTextField;
            // Submitting the unchanged name, an empty name, or a name with forbidden characters
            // does nothing apart from dropping the current node.
            bool hasSameName = inputRename.text == Path.GetFileNameWithoutExtension(nodeTitle.text);
            string pattern = @"[/\\:,*?""<>|]";
            Regex specialCharsRegex = new Regex(pattern);

            bool containsSpecialChars = specialCharsRegex.IsMatch(inputRename.text);
            if (containsSpecialChars)
            {
                // Each forbidden character is listed once in the hint: input a*b*c? gives *?.
                string uniqueSpecialChar = string.Join("",
                    specialCharsRegex.Matches(inputRename.text)
                        .Cast<Match>()
                        .Select(m => m.Value)
                        .Distinct());
                VeryFacade.Instance.ShowHint("文件名包含非法字符: " + uniqueSpecialChar, false);
            }

            if (hasSameName || containsSpecialChars || string.IsNullOrEmpty(inputRename.text))
            {
                ClearCurNode();
            }
            else
            {
                var pathData = curOptNode.data as FileSystemTreeNodeData;
                var sourceFileName = pathData.FullName;
                var ext = Path.GetExtension(sourceFileName);

                var info = pathData.directoryInfo;
                // For a folder the new path sits in the parent of its directory; for a file the
                // node's directoryInfo itself is used as the folder.
                var parentDir = curOptNode.isFolder ? info.Parent.FullName : info.FullName;
                // The original extension is added back: renaming main.py with input game gives
                // game.py in the same folder, which then goes through GetNewPathByDestDirectory.
                var filePath = $"{parentDir}{Path.DirectorySeparatorChar}{inputRename.text}{ext}";
                //文件路径后面追加(n)
                var newPath = FileSystemOperationUtils.GetNewPathByDestDirectory(filePath, parentDir, curOptNode.isFolder);

                // A change of letter case only, such as Game to game, keeps filePath as it is
                // instead of the adjusted path.
                if (pathData.showName.ToLower() == inputRename.text.ToLower())
                {
                    newPath = filePath;
                }

                // The callback ignores isDo. When the paths differ it points the node's data at
                // toPath, updates its text, and rewrites the path of every node below by replacing
                // fromPath with toPath. Each file met, including the node itself when it is a
                // file, sends EVT_RENAME_FILE_END with the top-level fromPath and toPath.
                var cmd = new RenameFileSystemCommand(sourceFileName, newPath, (isDo, fromPath, toPath) =>
                {
                    if (fromPath == toPath)
                        return;
                    // When curOptNode is null the node is found by fromPath.
                    var node = curOptNode ?? GetTreeNodeByPath(tree.rootNode, fromPath);
                    pathData.info = node.isFolder ? (FileSystemInfo)new DirectoryInfo(toPath) : new FileInfo(toPath);
                    node.text = pathData.showName;
                    tempNodeStack.Clear();
                    tempNodeStack.Push(node);
                    while (tempNodeStack.Any())
                    {
                        var nodeResult = tempNodeStack.Pop();
                        if (nodeResult != node)
                        {
                            var childPathData = nodeResult.data as FileSystemTreeNodeData;
                            // Replace swaps every occurrence of fromPath in the child path:
                            // renaming C:\a\old to C:\a\new turns C:\a\old\x.py into
                            // C:\a\new\x.py.
                            var childPath = childPathData.FullName.Replace(fromPath, toPath);
                            childPathData.info = nodeResult.isFolder
                                ? (FileSystemInfo)new DirectoryInfo(childPath)
                                : new FileInfo(childPath);
                        }

                        if (!nodeResult.isFolder)
                        {
                            VeryFacade.Instance.SendNotification(IDENotification.EVT_RENAME_FILE_END,
                                new string[] { fromPath, toPath });
                        }
                        else
                        {
                            for (int i = 0; i < nodeResult.numChildren; i++)
                            {
                                tempNodeStack.Push(nodeResult.GetChildAt(i));
                            }
                        }
                    }
                });

                commandManager.ExecuteCommand(cmd);
                // The input is emptied and curOptNode cleared after the command has run.
                inputRename.text = string.Empty;
                ClearCurNode();
            }
        }

        /// <summary>
        /// Closes pending UI: with dealRename an open rename input is submitted, and with dealMenu
        /// an open menu is hidden and curOptNode cleared.
        /// </summary>
        private void OnMaskClick(bool dealRename = true, bool dealMenu = true)
        {
            if (dealRename && this.rename.selectedIndex == 1)
            {
                OnSubmitRename();
            }

            if (dealMenu && this.menu.selectedIndex == 1)
            {
                HideMenu();
                ClearCurNode();
            }
        }

        private async void OnClickDownload()
        {
        }

        /// <summary>
        /// Copies an imported file into parentNode's folder and adds a node for it. Images over 3
        /// MiB (3145728 bytes), audio over 5 MiB (5242880) and text over 1 MiB (1048576) are
        /// refused with a message box; other types have no size check. The copy is not recorded in
        /// commandManager, so undo does not remove it. Any exception is logged.
        /// </summary>
        private void AddImportFileNode(GTreeNode parentNode, string path)
        {
            try
            {
                var fileInfo = new FileInfo(path);
                var extension = Path.GetExtension(fileInfo?.Name);
                extension = extension?.ToLower();
                var showAlert = string.Empty;
                if (FileSystemOperationUtils.IsImg(extension))
                {
                    if (fileInfo.Length > 3145728)
                    {
                        showAlert = "请添加小于3M大小的图片文件";
                    }
                }
                else if(FileSystemOperationUtils.IsAudio(extension))
                {
                    if (fileInfo.Length > 5242880)
                    {
                        showAlert = "请添加小于5M大小的音频文件";
                    }
                }
                else if(FileSystemOperationUtils.IsTxt(extension))
                {
                    if (fileInfo.Length > 1048576)
                    {
                        showAlert = "请添加小于1M大小的文件";
                    }
                }
                if(!string.IsNullOrEmpty(showAlert)) 
                {
                    UIModule.MsgBox("文件超大，添加失败", showAlert, MsgBoxType.ButtonOK);
                    return;
                }
                
                var folderData = parentNode.data as FileSystemTreeNodeData;
                var folder = folderData.directoryInfo;
                var filePath = $"{folder.FullName}{Path.DirectorySeparatorChar}{fileInfo.Name}";
                var newFilePath = FileSystemOperationUtils.GetNewPathByDestDirectory(filePath, folder.FullName, false);

                // File.Copy throws if newFilePath already exists, and the catch below logs it.
                File.Copy(fileInfo.FullName, newFilePath);

                var newFileInfo = new FileInfo(newFilePath);
                var newNode = CreateTreeNode(false, newFileInfo);

                if (newNode != null)
                {
                    parentNode.expanded = true;
                    AddTreeNode(parentNode, newNode, true);
                }

                if (_isFreeCreation)
                {
                    var freeCreationProxy = VeryFacade.Instance.RetrieveProxy(nameof(FreeCreationProxy)) as FreeCreationProxy;
                    UniversalEventTrack.TrackFreeCreationAddFile(freeCreationProxy.CurCreationModel, extension);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(MediatorName + " AddImportFileNode exception:" + e.ToString());
            }
        }

        /// <summary>
        /// Picks a file to import into curOptNode's folder, or into the root when no node is
        /// chosen. On mobile it picks an image from the gallery after getting read permission;
        /// elsewhere it opens a native file panel for images, audio, Python and text files and
        /// takes the first choice.
        /// </summary>
        private async void OnClickImportFile()
        {
            this.HideMenu();
            // The target is captured before ClearCurNode, so the picker callbacks still have it.
            var parentNode = curOptNode ?? tree.rootNode;
            ClearCurNode();
            if (UnityEngine.Application.isMobilePlatform)
            {
                NativeGallery.Permission permission = NativeGallery.CheckPermission(NativeGallery.PermissionType.Read,
                    NativeGallery.MediaType.Image);
                Debug.Log("perm1 "+permission);
                
                // If permission is missing it is requested, and the loop below polls every 100 ms
                // until the request callback sets checkFinished.
                var checkFinished = true;
                if (permission != NativeGallery.Permission.Granted)
                {
                    checkFinished = false;
                    NativeGallery.RequestPermissionAsync(pe =>
                    {
                        permission = pe;
                        checkFinished = true;
                    }, NativeGallery.PermissionType.Read, NativeGallery.MediaType.Image);
                }
                while (!checkFinished)
                {
                    await FSTask.Delay(100);
                }
                
                Debug.Log("perm2 "+permission);
                // Still without permission, a message box offers to open the app settings; result
                // 1 opens them.
                if (permission != NativeGallery.Permission.Granted)
                {
                    var ret = await UIUtil.MsgBox("MsgBoxStyle4.Common", "需要获得存储权限", "请在设置中开启App的存储权限，以便选择图片", "去设置", "取消",
                        MsgBoxType.ButtonOKCancel);
                    if (ret == 1)
                    {
                        NativeGallery.OpenSettings();
                    }
                }
                else
                {
                    NativeGallery.GetImageFromGallery((path) =>
                    {
                        if (!string.IsNullOrEmpty(path))
                        {
                            AddImportFileNode(parentNode, path);
                        }
                    },"","image/*");
                }
            }
            else
            {
                var extensions = new SFB.ExtensionFilter("Image Files", "jpg", "jpeg", "png", "bmp", "wav", "mp3", "py", "txt", "gif");
                SFB.StandaloneFileBrowser.OpenFilePanelAsync(I18NEx.Str("ChoosePhoto"), "",
                    new[] { extensions }, false, res =>
                    {
                        if (res != null && res.Length > 0)
                        {
                            AddImportFileNode(parentNode, res[0]);
                        }
                    });
            }
        }

        /// <summary>
        /// Switches the quick input page to open_pc when open and to close otherwise.
        /// </summary>
        private async void OnQuickInputViewShow(bool isQuickInputOpen)
        {
            if (isQuickInputOpen)
            {
                string openPlatform = "open_pc";
                openPlatform = "open_pc";
                quickInput.SetSelectedPage(openPlatform);
            }
            else
            {
                quickInput.SetSelectedPage("close");
            }
        }

        /// <summary>
        /// Deletes curOptNode after confirmation, refusing the default folder with a message. A
        /// file becomes one delete command, and a folder a macro of delete commands for itself and
        /// everything inside it; DeleteCmdCallback updates the tree for each.
        /// </summary>
        private async void OnClickDelete()
        {
            this.HideMenu();

            var nodeData = curOptNode.data as FileSystemTreeNodeData;
            if (nodeData.isDefaultFolder)
            {
                await UIModule.MsgBox("注意", "根目录禁止删除!", MsgBoxType.ButtonOK);
                return;
            }

            var title = curOptNode.isFolder ? "删除文件夹" : "删除文件";
            var content = curOptNode.isFolder ? "确认删除文件夹吗？" : "确认删除文件吗？";
            var ret = await UIModule.MsgBox(title, content, MsgBoxType.ButtonOKCancel);
            // Any answer other than 1 cancels and clears curOptNode.
            if (ret != 1)
            {
                this.ClearCurNode();
                return;
            }

            var path = (curOptNode.data as FileSystemTreeNodeData).FullName;
            if (curOptNode.isFolder)
            {
                var allCmds = GetDeleteDirectoryCmds(path,DeleteCmdCallback);
                var macroCmd = new MacroFileSystemCommand<DeleteFileSystemCommand>(allCmds);
                commandManager.ExecuteCommand(macroCmd);
            }
            else
            {
                var cmd = new DeleteFileSystemCommand(path, DeleteCmdCallback);
                commandManager.ExecuteCommand(cmd);
            }
        }
        /// <summary>
        /// On do, a path with an extension is announced as a deleted file and the node for the path
        /// is removed. Otherwise the path is rebuilt from disk under its parent folder node, which
        /// is expanded. curOptNode is cleared in both cases.
        /// </summary>
        private void DeleteCmdCallback(bool isDo, string restPath)
        {
            if (isDo)
            {
                if (System.IO.Path.HasExtension(restPath))
                {
                    Facade.SendNotification(IDENotification.EVT_DELETE_FILE, restPath);
                }
                var removeNode = GetTreeNodeByPath(tree.rootNode, restPath);
                if (removeNode != null)
                {
                    RemoveTreeNode(removeNode.parent, removeNode);
                }
                else
                {
                    Debug.LogError("[Delete Node] can not find node by path: " + restPath);
                }
            }
            else
            {
                var parentPath = GetParentPath(restPath);
                var node = GetTreeNodeByPath(tree.rootNode, parentPath);
                if (node != null)
                {
                    AddTreeNode(node, restPath);
                    node.expanded = true;
                }
            }

            ClearCurNode();
        }
        /// <summary>
        /// Gives targetNode the button selection, takes it from the previous curOptNode, makes
        /// targetNode current, scrolls the tree list to its cell and opens the rename input;
        /// curOptNode must not be null on entry.
        /// </summary>
        private void RequestFocus(GTreeNode targetNode)
        {
            targetNode.cell.asButton.selected = true;
            if (curOptNode.cell != null)
            {
                curOptNode.cell.asButton.selected = false;
            }
            curOptNode = targetNode;
          // ScrollToView takes the index of the node's cell among the tree list's children.
          var childIndex = targetNode.tree.GetChildIndex(targetNode.cell);
          GList tree = curOptNode.tree;
          tree.ScrollToView(childIndex);
         
          OnClickRename();
        }
        
        // 获取指定路径及其所有子层文件和子文件夹信息
        public Stack<string> GetSubInfos(string path)
        {
            //使用深度优先遍历
            Stack<string> pathStack = new Stack<string>();
            // Walks the folder tree depth-first and pushes each folder followed by its files onto
            // allPathStack, so popping it yields content before the folders holding it. Root R
            // with file f and subfolder S holding g is pushed as R, f, S, g and popped as g, S, f,
            // R.
            Stack<string> allPathStack = new Stack<string>();
            pathStack.Push(path);
            while (pathStack.Count>0)
            {
                var curPath = pathStack.Pop();
                // 获取子文件夹
                string[] subDirectories = Directory.GetDirectories(curPath);
                foreach (string subDirectory in subDirectories)
                {
                    pathStack.Push(subDirectory);
                }
                
                allPathStack.Push(curPath);
                
                // 获取文件
                string[] files = Directory.GetFiles(curPath);
                foreach (string file in files)
                {
                    allPathStack.Push(file);
                }
            }

            return allPathStack;
        }
        
        /// <summary>
        /// Turns the paths from GetSubInfos into delete commands in popping order, so each folder's
        /// command comes after the commands for its content; every command gets the same callback.
        /// </summary>
        public List<DeleteFileSystemCommand> GetDeleteDirectoryCmds(string dirPath, Action<bool,string> callback=null)
        {
            var allPaths = GetSubInfos(dirPath);
            var allCmds = new List<DeleteFileSystemCommand>();
            while (allPaths.Any())
            {
                var path = allPaths.Pop();
                var delCmd = new DeleteFileSystemCommand(path, callback);
                allCmds.Add(delCmd);
            }

            return allCmds;
        }

        #endregion

        #endregion

        #region -- keyboard --

        /// <summary>
        /// Ctrl or Command with Z undoes the last file command, and adding Shift redoes it; the
        /// modifier state is read from Input rather than from the event.
        /// </summary>
        private void OnKeyDown(EventContext context)
        {
            if (context.inputEvent.keyCode == KeyCode.Z)
            {
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) ||
                    Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand))
                {
                    //Undo  ctrl/command + z
                    if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                    {
                        //Redo   ctrl/command + shift + z
                        commandManager.Redo();
                        return;
                    }

                    commandManager.Undo();
                }
            }
        }

        #endregion

        #region blackList

        /// <summary>
        /// Only files can be blacklisted; folders and nodes without data return false.
        /// </summary>
        private bool IsNodeInBlackList(GTreeNode node)
        {
            return !node.isFolder && node.data != null && IsInFileBlackList((node.data as FileSystemTreeNodeData).FullName);
        }

        /// <summary>
        /// Exact string match against the full paths built in OnRegister.
        /// </summary>
        private bool IsInFileBlackList(string filePath)
        {
            return fileBlacklist.Contains(filePath);
        }
        
        private bool IsInFileInvisibleList(string filePath)
        {
            //文件系统返回的路径是Windows格式路径 /
            var tempFilePath = filePath.Replace('\\', '/');
            // A Windows path C:\proj\a.txt is looked up as C:/proj/a.txt, so the invisible paths
            // must use '/'.
            var isInList = _fileInvisibleList.Contains(tempFilePath);
            return isInList;
        }

        #endregion
    }
}
