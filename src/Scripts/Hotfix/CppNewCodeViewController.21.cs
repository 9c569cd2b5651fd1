using System;
using System.IO;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using Debug = UnityEngine.Debug;


namespace Scripts.Hotfix
{
    //cpp编辑器 --新协议
    public partial class CppNewCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        
        protected override async FSTask CheckPopupView(UIPopup popup, bool show)
        {
            if (PopViewNames.Contains(popup.ViewName))
            {
                if (show)
                {
                    //弹窗的模糊开辟到游戏大厅下面
                    var bleed = GRoot.inst.GetModleLayer(ViewComponent);
                    var multiMain = GRoot.inst.ModleLayerMultiMain;
                    IL2Log.Log($"[PopupCppNewIDE]popup view show=>{popup.ViewName}");
                    float alpha = 1;
                    // popup is already dereferenced above, so this check never skips the block.
                    if (popup != null)
                    {
                        alpha = popup.Component.alpha;
                        popup.Component.alpha = 0;
                        popup.Component.scaleX = 0;
                        bleed.alpha = 0;
                        if (multiMain != null)
                            multiMain.alpha = 0;
                    }
                    // The popup, its modal layer and the multi-main layer are hidden while the web
                    // view is captured, so the snapshot shows only the editor; their alpha and
                    // scale are restored once the capture finishes.
                    await UIUtil.BeginCaptureWebView(popup.ViewName);
                    if (popup != null)
                    {
                        popup.Component.alpha = alpha;
                        popup.Component.scaleX = 1;
                        bleed.alpha = UIConfig.modalLayerColor.a;
                        if (multiMain != null)
                            multiMain.alpha = UIConfig.modalLayerColor.a;
                    }

                    bleed = null;
                    multiMain = null;
                }
                else
                {
                    Debug.Log($"[PopupCppNewIDE]popup view hide=>{popup.ViewName}");
                    UIUtil.EndCaptureWebView(popup.ViewName);
                    //解决PopupUploadResult打开时截图消失的问题，关闭PopupUploadResult时也隐藏掉WebView截图
                    if(popup.ViewName == "PopupUploadResult.Morton")
                        UIUtil.EndCaptureWebView("PopupUpload.Morton");
                }
            }
        }

        protected async FSTask CheckPopupView()
        {
            // Replays the cached show or hide state for every popup in turn, awaiting each one
            // before moving to the next.
            foreach (var kvs in popupCaches)
            {
                await CheckPopupView(kvs.Key,kvs.Value);
            }
        }

        private async FSTask SaveCppCode(string fileName = null)
        {
            //1.先获取CPP代码 拿到整个对象
            if (!string.IsNullOrEmpty(curOpenFileName))
                fileName = curOpenFileName;
            
            string cppcode= await GetEditorString();
            // The editor text is stored in memory before the loop, so the current file gets
            // written along with every other file held in nameAndCodeDic.
            AddCodeToMemByName(fileName, cppcode);

            int sum = 0;
            foreach (var kvs in nameAndCodeDic)
            {
                var tempCppPath = $"{ProjectPath}{workspace}/{kvs.Key}";
                //存在写入
                if (!string.IsNullOrWhiteSpace(kvs.Key))
                {
                    File.WriteAllText(tempCppPath, GetCodeFromMemByFileName(kvs.Key));
                    sum++;
                }
            }

            Debug.Log("CppNewCodeViewController本次保存了cpp文件个数为：" + sum);
        }
    }
}
