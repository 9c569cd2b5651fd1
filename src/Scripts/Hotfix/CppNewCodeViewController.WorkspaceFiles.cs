/*
 * Saves the C++ editor's text to disk. The current editor text is first stored in the in-memory
 * name-to-code map, then each entry with a non-blank name is written as a file in the project
 * workspace folder. Popup checks run one cached entry at a time.
 */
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
        
        protected async FSTask CheckPopupView()
        {
            foreach (var kvs in popupCaches)
            {
                // Each check finishes before the next begins.
                await CheckPopupView(kvs.Key,kvs.Value);
            }
        }

        /// <summary>
        /// A non-empty curOpenFileName overrides the argument, so fileName is used only when no
        /// file is open.
        /// </summary>
        private async FSTask SaveCppCode(string fileName = null)
        {
            //1.先获取CPP代码 拿到整个对象
            if (!string.IsNullOrEmpty(curOpenFileName))
                fileName = curOpenFileName;
            
            string cppcode= await GetEditorString();
            AddCodeToMemByName(fileName, cppcode);

            int sum = 0;
            foreach (var kvs in nameAndCodeDic)
            {
                var tempCppPath = $"{ProjectPath}{workspace}/{kvs.Key}";
                //存在写入
                if (!string.IsNullOrWhiteSpace(kvs.Key))
                {
                    File.WriteAllText(tempCppPath, GetCodeFromMemByFileName(kvs.Key));
                    // Blank keys are skipped and so are left out of the logged count.
                    sum++;
                }
            }

            Debug.Log("CppNewCodeViewController本次保存了cpp文件个数为：" + sum);
        }
    }
}
