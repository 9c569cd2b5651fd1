/*
 * Runs one endless async loop that waits frame by frame until FairyGUI's root is in modal-wait
 * state, then finds the root child built from the global modal-waiting package item. While that
 * child stays on stage it carries a click handler and is force-closed once AUTO_CLOSE_TIME seconds
 * of real time have passed. The handler is then removed and Listen restarts itself, pausing one
 * second first when no matching child was found.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using ScratchIDE;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class ModalWaitListener
    {
        private const float CANCLICK_CLOSE_TIME = 10.0f; // 可以被点击关闭等待框的等待时间
        private const float AUTO_CLOSE_TIME = 100.0f; // 自动关闭等待框时间差
        private static float mAddedToStageTime = 0; // 等待框添加到舞台的时间

        /// <summary>监听舞台，当舞台存在最顶层等待框时遍历判断并添加Touch事件，图片加载等异步场景需要展示等待框并执行异步操作似乎很难拦截并执行异步前置和后置操作，
        /// 大概率异步函数执行完后等待框已经关闭了。所以还是给统一处理等待框直接增加自动关闭时间和屏蔽点击的方式处理比较可行</summary>
        public static async void Listen()
        {
            while (!GRoot.inst.modalWaiting)
            {
                await new WaitForEndOfFrame().AsTask(); // 循环等待直到存在等待框
            }

            // 遍历判断等待框是否是通用等待框
            PackageItem modalWaitPackage = UIPackage.GetItemByURL(UIConfig.globalModalWaiting);
            GObject modalWaiting = null;
            // Scans from the highest child index down, so the first match is the topmost instance.
            for (int i = GRoot.inst.numChildren - 1; i >= 0; i--)
            {
                var child = GRoot.inst.GetChildAt(i);
                if (child.packageItem != null && child.packageItem == modalWaitPackage)
                {
                    modalWaiting = child;
                    break; // 只操作最上层的一个
                }
            }

            if (modalWaiting != null)
            {
                modalWaiting.onClick.Add(HandleModalWaitingClick);
                mAddedToStageTime = Time.realtimeSinceStartup;
                while (modalWaiting != null && !modalWaiting.isDisposed && modalWaiting.parent != null)
                {
                    await new WaitForEndOfFrame().AsTask(); // 循环等待直到等待框移除
                    // Uses unscaled real time: a box found at 5.0 s is closed on the first frame
                    // at or after 105.0 s, and the close call repeats each frame until the box is
                    // disposed or leaves its parent.
                    if (Time.realtimeSinceStartup - mAddedToStageTime >= AUTO_CLOSE_TIME)
                    {
                        GRoot.inst.CloseModalWait(); // 超出时间等待框关闭，如果后台连续调用会连续打开关闭
                    }
                }

                modalWaiting.onClick.Remove(HandleModalWaitingClick);
            }
            else
            {
                await new WaitForSeconds(1).AsTask();
            }

            Listen();
        }

        private static void HandleModalWaitingClick()
        {
        }
    }
}
