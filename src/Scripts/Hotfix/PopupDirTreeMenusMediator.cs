/*
 * Shows a right-click context menu for a project file tree. OnRegister takes the clicked GTreeNode
 * and a root flag, places the menu at the mouse and selects the "root", "dir" or "file" page. The
 * new-file and new-folder actions create an item with a unique name on disk inside the node's
 * folder. They add a matching child node, then call RequestFocus, which selects the new node and
 * sends the rename notification for it. Delete asks for confirmation, then removes the item from
 * disk and from the tree.
 */
using FairyGUI;
using PureMVC.Interfaces;
using System;
using System.IO;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupDirTreeMenus.Hardware")]
    public class PopupDirTreeMenusMediator : VeryMediator
    {
        private GComponent _mainView;
        private AppProxy _appProxy;
        private GTreeNode _treeNode;
        private Controller _menuTypeCtl;

        public override string MediatorName => "PopupDirTreeMenusMediator";

        public override void OnCreate()
        {
            var view = ViewComponent as PopupWindow;
            view.onShowAnimation = pop =>
            {

            };

            ViewComponent.MakeFullScreen();

            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            _mainView = view.contentPane;
            _mainView.GetChild("bg").onClick.Add(() => (ViewComponent as PopupWindow).Hide());
            _mainView.GetChild("bg").onRightClick.Add(() => (ViewComponent as PopupWindow).Hide());
            _mainView.GetChildByPath("menuBody.newPy").onClick.Add(OnClickNewPyFile);
            _mainView.GetChildByPath("menuBody.newTxt").onClick.Add(OnClickNewTxtFile);
            _mainView.GetChildByPath("menuBody.newDir").onClick.Add(OnClickNewDir);
            _mainView.GetChildByPath("menuBody.rename").onClick.Add(OnClickRename);
            _mainView.GetChildByPath("menuBody.delete").onClick.Add(OnClickDelete);

            _menuTypeCtl = _mainView.GetChild("menuBody").asCom.GetController("menuType");
        }

        public override async void OnRegister(object[] args)
        {
            base.OnRegister(args);

            // args[0] must be the clicked tree node and args[1] a boxed bool. The cast throws if
            // the bool is missing.
            _treeNode = args[0] as GTreeNode;
            //是否是项目的根目录
            bool isRoot = (bool)args[1];
            Vector3 pos = Input.mousePosition;
            // Unity's mouse position counts y from the bottom of the screen, while FairyGUI counts
            // from the top, so y is flipped before converting.
            pos.y = Screen.height - pos.y;
            //GRoot和stage不是同一个坐标系, stage的高度会比GRoot的高度大
            Vector2 logicScreenPos = GRoot.inst.GlobalToLocal(pos);
            // Converts the mouse point into the popup's own coordinates, so menuBody opens where
            // the user clicked.
            Vector2 localPos = _mainView.GlobalToLocal(pos);
            _mainView.GetChild("menuBody").position = localPos;
            if (isRoot)
            {
                _menuTypeCtl.SetSelectedPage("root");
            }
            else
            {
                _menuTypeCtl.SetSelectedPage(_treeNode.isFolder ? "dir" : "file");
            }
        }

        void Hide()
        {
            (ViewComponent as PopupWindow).Hide();
        }

        void OnClickNewPyFile()
        {
            // Files cannot hold children, so the menu just closes.
            if (_treeNode.isFolder == false)
            {
                Hide();
                return;
            }
            DirectoryInfo dirInfo = _treeNode.data as DirectoryInfo;
            var newFilePath = GetNewFileName(dirInfo.FullName, "新建Python", ".py");
            // File.Create returns an open stream, and Close releases it so the new empty file is
            // not left locked.
            File.Create(newFilePath).Close();
            var fileInfo = new FileInfo(newFilePath);
            GTreeNode newNode = new GTreeNode(false);
            newNode.data = fileInfo;
            _treeNode.AddChild(newNode);
            _treeNode.expanded = true;
            RequestFocus(newNode);

            Hide();
        }

        void OnClickNewTxtFile()
        {
            if (_treeNode.isFolder == false)
            {
                Hide();
                return;
            }

            DirectoryInfo dirInfo = _treeNode.data as DirectoryInfo;
            var newFilePath = GetNewFileName(dirInfo.FullName, "新建文本", ".txt");
            File.Create(newFilePath).Close();
            var fileInfo = new FileInfo(newFilePath);
            GTreeNode newNode = new GTreeNode(false);
            newNode.data = fileInfo;
            _treeNode.AddChild(newNode);
            _treeNode.expanded = true;
            RequestFocus(newNode);

            Hide();
        }

        /// <summary>
        /// Moves the button selection from the old node to the new one and makes the new node the
        /// current _treeNode. Then OnClickRename sends that new node in EVT_RENAME_FILE.
        /// </summary>
        void RequestFocus(GTreeNode targetNode)
        {
            targetNode.cell.asButton.selected = true;
            _treeNode.cell.asButton.selected = false;
            _treeNode = targetNode;
            var childIndex = targetNode.tree.GetChildIndex(targetNode.cell);
            _treeNode.tree.ScrollToView(childIndex);

            OnClickRename();
        }

        /// <summary>
        /// Tries the bare name first, then numbered names. For example, with base "a" and ".py", if
        /// a.py and "a 1.py" exist, the loop returns "a 2.py".
        /// </summary>
        string GetNewFileName(string dirctory, string fileName, string extention)
        {
            var filePath = $"{dirctory}/{fileName}{extention}";
            var i = 1;
            while (true)
            {
                if (File.Exists(filePath) == false)
                {
                    break;
                }
                filePath = $"{dirctory}/{fileName} {i}{extention}";
                i++;
            }

            return filePath;
        }

        void OnClickNewDir()
        {
            // On a file node the menu just closes, as the other new-item handlers do.
            if (_treeNode.isFolder == false)
            {
                Hide();
                return;
            }
            DirectoryInfo dirInfo = _treeNode.data as DirectoryInfo;
            // Uses the same numbering as GetNewFileName: the bare folder name first, then " 1", "
            // 2" and so on, until a free name is found.
            var path = dirInfo.FullName + "/新建文件夹";
            if (Directory.Exists(path))
            {
                var i = 1;
                while (true)
                {
                    path = $"{dirInfo.FullName}/{"新建文件夹"} {i}";
                    if (Directory.Exists(path) == false)
                    {
                        break;
                    }
                    i++;
                }
            }
            Directory.CreateDirectory(path);
            var newDirInfo = new DirectoryInfo(path);
            GTreeNode newNode = new GTreeNode(true);
            newNode.data = newDirInfo;
            _treeNode.AddChild(newNode);
            _treeNode.expanded = true;
            RequestFocus(newNode);

            Hide();
        }

        void OnClickRename()
        {
            // The rename itself is done by whoever receives EVT_RENAME_FILE with the node.
            SendNotification(NotificationConst.EVT_RENAME_FILE, _treeNode);

            Hide();
        }

        private async void OnClickDelete()
        {
            // The menu is hidden before the confirmation box is awaited. _treeNode is still read
            // after the await.
            Hide();
            int ret = await UIModule.MsgBox("注意", "确定要删除吗？删除后无法恢复。", MsgBoxType.YesNo);
            // Deletion goes ahead only when the message box returns 1.
            if (ret != 1)//判断返回值
            {
                return;
            }
            if (_treeNode.isFolder)
            {
                DirectoryInfo dirInfo = _treeNode.data as DirectoryInfo;
                // The recursive flag removes the folder together with everything inside it.
                Directory.Delete(dirInfo.FullName, true);
                _treeNode.parent.RemoveChild(_treeNode);
            }
            else
            {
                FileInfo fileInfo = _treeNode.data as FileInfo;
                fileInfo.Delete();
                _treeNode.parent.RemoveChild(_treeNode);

                // Only file deletion broadcasts EVT_DELETE_FILE, with the file's full path.
                Facade.SendNotification(NotificationConst.EVT_DELETE_FILE, fileInfo.FullName);
            }
        }
    }
}
