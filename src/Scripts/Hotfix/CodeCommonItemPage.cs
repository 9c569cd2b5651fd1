/*
 * Drives the file tab strip above a code editor: the first maxItemCount open files appear as tabs
 * in a list, and the rest go into a combo box dropdown. Clicks, closes, renames and deletes are
 * forwarded to the ICodeIdeViewController, which calls OnRefresh to rebuild the strip. Opening the
 * dropdown and the no-file state are bracketed by UIUtil.BeginCaptureWebView and
 * EndCaptureWebView. Calls must go constructor, OnCreate, then OnRegister before the web-loaded
 * notification, because SetAfterWebReady reads views from OnCreate and the CodeCommonInfo from
 * OnRegister.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FairyGUI;
using LitJson;
using PureMVC.Interfaces;
using Scripts.Application;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using Newtonsoft.Json;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using Object = System.Object;

namespace Scripts.Hotfix
{
    public abstract class CodeCommonItemPage
    {
        private FairyGUI.GComponent _rootView;
        private FairyGUI.GComponent _codeView;
        private FairyGUI.GComboBox _comboBox;

        private FairyGUI.GList codeItemList;

        private FairyGUI.GComponent dropdown;

        private FairyGUI.GList comboxList;
        private FairyGUI.Controller noCodeFileController;
        private Controller pythonModeController;
        
        protected ICodeIdeViewController _codeViewController;
        //语法配色方案 
        private bool isDark=false;
        /// <summary>
        /// True while the dropdown is on stage; the combo click reveals it only then.
        /// </summary>
        private bool isShow=false;
        protected CodeCommonInfo _codeComminInfo;

        public int MaxItemCount
        {
            get => maxItemCount;
            set => maxItemCount = value;
        }

        /// <summary>
        /// Number of tabs shown; files at this index and beyond go to the combo box. The
        /// gutter-width notification recomputes it, and the change takes effect at the next
        /// refresh.
        /// </summary>
        private int maxItemCount = 3;
        
        public CodeCommonItemPage(ICodeIdeViewController ideViewController, GComponent viewCom)
        {
            // viewCom must be a PopupWindow; otherwise the cast yields null and this line throws.
            _rootView = (viewCom as PopupWindow).contentPane;
            _codeViewController = ideViewController;
            // Registers OnRefresh so the controller can rebuild the tabs.
            _codeViewController.onRefreshCodeItem = OnRefresh;
        }


        public virtual void OnCreate()
        {

            _codeView = _rootView.GetChild("code").asCom;
            codeItemList = _codeView.GetChild("codePageList").asList;
            codeItemList.onClickItem.Add(OnSelectCodeItem);
            _comboBox = _codeView.GetChild("boldCombox").asComboBox;

            // The dropdown is added transparent; the click handler below reveals it only after
            // capture has started.
            _comboBox.dropdown.onAddedToStage.Set((context) =>
            {
                _comboBox.dropdown.alpha = 0;
                isShow = true;
            });
            //当点击外部来关闭comboBox时，onRemovedFromStage先被调用，onClick后被调用，所以EndCapture会被调用文件列表又会被截图显示
            _comboBox.dropdown.onRemovedFromStage.Set(() =>
            {
                UIUtil.EndCaptureWebView(this);
                isShow = false;
            });
            dropdown= _comboBox.dropdown;
            // Alpha 0 with isShow true means the dropdown is open but not yet revealed, so capture
            // and the width refresh happen once per opening.
            _comboBox.onClick.Set(async () =>
            {
                if (isShow&& _comboBox.dropdown.alpha==0)
                {
                    await UIUtil.BeginCaptureWebView(this,true,true);
                    RefreshCombox();
                    _comboBox.dropdown.alpha = 1;
                }

            });
            comboxList = _comboBox.dropdown.GetChild("list") as GList;
            comboxList.onClickItem.Set(ClickComboxItem);

            var btnOpenFile = _codeView.GetChild("btnOpenFile").asButton;
            btnOpenFile.onClick.Set(()=> { 
                VeryFacade.Instance.SendNotification("EVT_PYTHON_EXPAND_FOLDER");
            });
        }

        void ClickComboxItem(EventContext context)
        {
            GObject item = (GObject)context.data;
            // Hides the popup first when GRoot is showing it.
            if (dropdown.parent is GRoot)
                (dropdown.parent as GRoot).HidePopup(dropdown); 
            // Dropdown rows hold files from maxItemCount onward, so row index plus maxItemCount is
            // the file's index in the full list: with 3 tabs, the second row (index 1) is file
            // index 4.
            _codeViewController.AddCodeFileList(comboxList.GetChildIndex(item) + maxItemCount);

        }

        public void OnSelectCodeItem(EventContext context)
        {
            GObject item = (GObject)context.data;
            // item.data holds the file's list index, set in RefreshCodeList.
            int index = (int)item.data;
            _codeViewController.OnSelectCode(index);
        }

        public void OnCloseItem(int index)
        {
            _codeViewController.CloseSelectCode(index);
        }

        public void OnRefresh(string openFileName)
        {
            RefreshCodeList(openFileName);
        }

        public async void RenameFile(string sourceFileName, string destFileName)
        {
           // Editor contents are cached before any rename is forwarded.
           await _codeViewController.CacheEditingCode();
            // A directory at the destination means a folder rename, and each file under it is
            // mapped back to its old path. For source "a", destination "b" and file "b/x.py", the
            // relative "x.py" gives RenameFile("a/x.py", "b/x.py").
            if (Directory.Exists(destFileName))
            {
                var files = Directory.GetFiles(destFileName, "*", SearchOption.AllDirectories);
                foreach (var file in files)
                {
                    string file1 =file.Replace(destFileName, string.Empty);
                    file1 = file1.TrimStart(Path.DirectorySeparatorChar);
                    file1= Path.Combine(sourceFileName, file1);
                    _codeViewController.RenameFile(file1, file);
                }
            }
            else
            {
                // Single-file renames are forwarded only from .py to .py.
                if (!sourceFileName.EndsWith(".py") || !destFileName.EndsWith(".py")) return;
                _codeViewController.RenameFile(sourceFileName, destFileName);
            }

          
        }

        public void DeleteFile(string fileName)
        {
            // Only .py files are passed on.
            if (!fileName.EndsWith(".py")) return;

            _codeViewController.DeleteFile(fileName);
        }


        public void RefreshCodeList(string openFileName)
        {
            // Tabs return to the pool before the strip is rebuilt from the controller's current
            // order.
            codeItemList.RemoveChildrenToPool();
            List<string> list = _codeViewController.GetCodeList();
          
            var resList = new List<string>();
            bool isCurrIn = false;
            for (int i = 0; i < list.Count; i++)
            {
                // Files beyond maxItemCount become dropdown entries instead of tabs.
                if (i>= maxItemCount)
                {
                    resList.Add(list[i]);
                    continue;
                }

                var item = codeItemList.AddItemFromPool() as GButton;
                item.title = getFileShortName(list[i]);
                item.data = i;

                //切换皮肤
                item.GetController("theme").selectedIndex = isDark ? 1 : 0;
                // The close handler reads item.data at click time, so a pooled button reused for
                // another file closes that file's index.
                item.GetChild("btn_closeItem").asButton.onClick.Set(() =>
                {
                    OnCloseItem((int)item.data);
                });
                
                // The tab whose full path equals openFileName is selected; a null name selects
                // none.
                if (openFileName != null && list[i]==(openFileName))
                {
                    isCurrIn = true;
                    item.selected = true;
                }
            }
            
            // The combo box shows only when files overflow the tabs, and its entries are short
            // names.
            if (list.Count - maxItemCount > 0)
            {
               
                for (int i = 0; i < resList.Count; i++)
                {
                    resList[i] =getFileShortName(resList[i]);
                }
                _comboBox.items = resList.ToArray();
                _comboBox.visible = true;
                
            }
            else
            {
                _comboBox.items = null;
                _comboBox.visible = false;
            }
            // Called after the items change so the dropdown width fits them.
            RefreshCombox();
            
            GObject[] childrens = codeItemList.GetChildren();
            //重置第一个显示的线
            
            if (codeItemList.numChildren >= 1)
            {
                // The first tab's showLine index is always 0.
                childrens[0].asCom.GetController("showLine").selectedIndex=0;
            }
            //拿到子节点
            for (int i = 1; i < codeItemList.numChildren; i++)
            {
                GComponent targetPre = childrens[i-1].asCom;
                int tpre_buttonType = targetPre.GetController("button").selectedIndex;
                GComponent target = childrens[i ].asCom;
                int t_buttonType = target.GetController("button").selectedIndex;
                // Each later tab gets showLine 0 when it or the tab before it has button index 1
                // or 3, else 1. For example, button indices 0, 2, 1 give showLine 0, 1, 0.
                if (tpre_buttonType == 1 || tpre_buttonType==3||t_buttonType==1||t_buttonType==3)
                {
                    target.GetController("showLine").selectedIndex = 0;
                }
                else
                {
                    target.GetController("showLine").selectedIndex = 1;
                }
                
            }
        }

        private string getFileShortName(string fileName)
        {
                
            // Keeps the text after the last / or \, so src\a/b.py gives b.py; a name with neither
            // separator is returned whole.
            var last_ = fileName.LastIndexOf("/");
            var last__ = fileName.LastIndexOf("\\");
            int lastIndex = Math.Max(last_,last__);
                
            string displayFileName;
            if (lastIndex == -1)
            {
                displayFileName = fileName;
            }
            else
            {
                displayFileName = fileName.Substring(lastIndex + 1);
            }

            return displayFileName;
        }
        


        private void RefreshCombox()
        {
            float maxTextWidth = 0;
            for (int i = 0; i < comboxList.numItems; i++)
            {
                // A title wider than the current maximum sets the maximum to that width plus 20;
                // the list width is then never below minWidth.
                if ((comboxList.GetChildAt(i) as GButton).GetChild("title").asTextField.textWidth > maxTextWidth)
                {
                    maxTextWidth = (comboxList.GetChildAt(i) as GButton).GetChild("title").asTextField.textWidth+20;
                }
            }
            
            if(maxTextWidth > comboxList.minWidth)
            {
                comboxList.width = maxTextWidth;
            }
            else
            {
                comboxList.width = comboxList.minWidth;
            }
            

        }
        
        void  SetAfterWebReady()
        {
            pythonModeController = _codeView.GetController("pythonMode");
            
            noCodeFileController = _codeView.GetController("noCodeFile");
            noCodeFileController.onChanged.Set(OnControllerValueChange);
            pythonModeController.onChanged.Set(OnControllerValueChange);
            // pythonMode index 0 means a Skulpt IDE and 1 any other type; a Skulpt IDE also starts
            // with noCodeFile at 0 and the open-file button visible.
            var isSkulpt = _codeComminInfo.ideType == PythonSoftIdeType.Skulpt;
            pythonModeController.selectedIndex = isSkulpt ? 0 : 1;
            _comboBox.visible = false;
            
            if (isSkulpt)
            {
                noCodeFileController.selectedIndex = 0;
                _codeView.GetChild("btnOpenFile").visible = true;
            }

            // The theme is stored under PythonTheme; 1 means dark, and a missing key means light.
            isDark=PlayerPrefs.GetInt("PythonTheme", 0)==1;
            SetCodeItemTheme();
            
            _codeViewController.groupBtns.visible = true;
        }
        
        public virtual void OnRegister(object[] args)
        {
            _codeComminInfo = (CodeCommonInfo)args[0];
            isShow = false;
        }
		
        public virtual void OnRemove()
        {
            codeItemList.RemoveChildrenToPool();
        }
        
        private async void OnControllerValueChange(EventContext context)
        {
            // Ignored while the loading popup is visible.
            if (PopupLoadingMediator.IsVisible)
            {
                return;
            }

            // Capture starts only for a Skulpt IDE with noCodeFile at index 1; every other
            // combination ends it.
            if (noCodeFileController.selectedIndex == 1 && pythonModeController.selectedIndex == 0)
            {
                await UIUtil.BeginCaptureWebView(this,true,true);
            }
            else
            {
                UIUtil.EndCaptureWebView(this);
            }
        }

        void OnComboxExpand()
        {
            UIUtil.BeginCaptureWebView(this,true,true);
        }

        void OnComboxFold()
        {
            UIUtil.EndCaptureWebView(this);
        }

        void SetCodeItemTheme()
        {
            var childrens = codeItemList.GetChildren();
            foreach (var item in childrens)
            {
                var parent_GCom = item.asCom;
                parent_GCom.GetController("theme").selectedIndex = isDark ? 1 : 0;
            }
        }

        public virtual void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "EVT_RENAME_FILE_END":
                {
                    var fileNames = notification.Body as string[];
                    // The body is a string array: the old path, then the new path.
                    RenameFile(fileNames[0], fileNames[1]);
                    break;
                }
                case "EVT_DELETE_FILE":
                {
                    DeleteFile(notification.Body as string);
                    break;
                }
                case "EVT_UPDATE_SOFT_THEME":
                {//切换文件菜单栏的主题
                    isDark = (bool)notification.Body;
                    SetCodeItemTheme();
                    break;
                }
                case "EVT_PYTHON_FOLDER_STATE_CHANGE":
                {
                    // The open-file button is hidden while the body is true.
                    _codeView.GetChild("btnOpenFile").visible = !(bool)notification.Body;
                    break;
                }
                case "EVT_PYTHON_GUTTER_WIDTH":
                {
                    var widthStr = notification.Body as string;
                    if (widthStr != null)
                    {
                        // The body is the gutter width as a fraction of the code view width,
                        // parsed with the invariant culture so the decimal separator is always a
                        // period.
                        codeItemList.x = float.Parse(widthStr, System.Globalization.CultureInfo.InvariantCulture) * _codeView.width;
                        Debug.Log($"EVT_PYTHON_GUTTER_WIDTH: {codeItemList.x}width {widthStr}widthStr  {_codeView.width}codeViewWidth");
                    }
                    float itemSpace = 80;
                    float curTotalWidth = _codeView.width - codeItemList.x - itemSpace;
                    // Each tab slot is 190 wide after an 80 reserve: view width 1000 and gutter
                    // "0.1" give x 100, room 820 and maxItemCount 4, so the list is 760 wide. A
                    // null body keeps the current x.
                    maxItemCount = ((int)curTotalWidth / 190);
                   
                    codeItemList.width = maxItemCount * 190;
                    float spaceWidth = _codeView.width - codeItemList.x - codeItemList.width - _comboBox.width;
                    if (spaceWidth >= 36)
                    {
                        // With at least 36 to spare, the combo box sits 36 from the right edge;
                        // otherwise its x equals the list's right edge. With the numbers above and
                        // a 40-wide combo box the spare is 100, so x is 924.
                        _comboBox.x = _codeView.width - 36 - _comboBox.width;
                    }
                    else
                    {
                        _comboBox.x = _codeView.width - spaceWidth - _comboBox.width;
                    }

                   
                    break;
                }
                case "EVT_PYTHON_SOFT_IDE_WEB_LOADED":
                {
                    // Runs once the web IDE has loaded and needs the CodeCommonInfo stored by
                    // OnRegister.
                    SetAfterWebReady();
                    break;
                }
            }
        }
    }
}
