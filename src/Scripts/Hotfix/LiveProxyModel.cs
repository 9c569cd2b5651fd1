/*
 * Throttles the live-class list popup: CanPoupLiveList refuses while the app is auto-entering a
 * chapter, in class, in the IDE or in a weekly quest, and otherwise allows it once
 * LivePopupInterval seconds of Time.time have passed since RecordLivePopupTime.
 */
using ScratchIDE.Proxy;
using UnityEngine;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class LiveProxyModel : Model
    {
        public static int LivePopupInterval = 180;
        
        public int[] classIds; // 附带上随堂课列表里的直播课接口

        private float _lastLivePopupTime = 0f;

        public void ClearLivePopupTime()
        {
            if (_lastLivePopupTime == float.MaxValue)
            {
                return;
            }
            
            // MinValue makes the elapsed-time test pass at once, while a lock set by LockLivePopup
            // is kept.
            _lastLivePopupTime = float.MinValue;
        }
        
        public bool CanPoupLiveList()
        {
            var appProxy = VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            if (appProxy.AutoEnterChapter != null)
            {
                return false;
            }
            
            if (appProxy.Status == AppStatus.InClass || appProxy.Status == AppStatus.InIDE)
            {
                return false;
            }

            if (appProxy.QuestManager.IsInWeeklyQuest())
            {
                return false;
            }

            return Time.time - _lastLivePopupTime >= LiveProxyModel.LivePopupInterval
                   && EyeProtection.Instance.EyeProtectonStatus != EEyeProtectonStatus.Show
                   && !PopupMyWorksBase.isFreshingContent;
        }

        public void RecordLivePopupTime()
        {
            _lastLivePopupTime = Time.time;
        }

        public void LockLivePopup()
        {
            // Time.time minus MaxValue is never at least the interval, and ClearLivePopupTime
            // leaves this value alone, so only RecordLivePopupTime lifts the lock.
            _lastLivePopupTime = float.MaxValue;
        }
    }
}
