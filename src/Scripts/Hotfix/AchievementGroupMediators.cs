/*
 * Shows achievement groups as a horizontally scrolling carousel of Spine covers that grow as they
 * near the centre of the viewport. On registration, InitGroupList loads the achievement config and
 * instantiates one cover per group into itemList. It then sizes the list with a hidden padding
 * cell at each end and scrolls to a chosen group; when a new achievement is pending, it also shows
 * the guide and plays the guide audio. RenderListItem binds each cell to its itemList entry, and
 * DoSpecialEffect runs on every scroll to rescale cells and toggle the arrow buttons. OnRemove
 * destroys the covers and stops and unloads the guide audio.
 */
using System;
using System.Collections.Generic;
using VeryFS.Framework.Runtime.MVC;
using PureMVC.Interfaces;
using System.Linq;
using FairyGUI;
using Spine.Unity;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [ViewAttribute("AchievementGroup.Main", 0)]
    public class AchievementGroupMediators : VeryMediator
    {
        GList list;
        GButton _btnLeft;
        GButton _btnRight;
        GObject guide;
        AppProxy _appProxy;
        /// <summary>
        /// One entry per achievement group, in config order. List slot i+1 shows itemList[i]
        /// because slot 0 is padding. The entries hold the instantiated cover objects that OnRemove
        /// destroys.
        /// </summary>
        List<AchievementGroupViewItem> itemList = new List<AchievementGroupViewItem>();
        private ISoundInstance achievementGuideSound = null;
        private ISoundInstance achievementGuideBgmSound = null;
        private const string achievementGuideAudio = "audio/achievement_guide_2.mp3";
        private const string achievementGuideBgmAudio = "audio/achievement_guide_bgm_2.mp3";
        /// <summary>
        /// Set only after both guide clips have finished loading, so StopGuideSound unloads them
        /// only when PlayGuideSound got that far.
        /// </summary>
        private bool achievementGuideSoundLoaded = false;

        /// <summary>
        /// Per-group view state: the instantiated cover and its display size in UI pixels, the
        /// renderer and animation used to grey out and freeze locked covers, and the hint shown
        /// when a locked cover is clicked.
        /// </summary>
        private class AchievementGroupViewItem
        {
            public int groupId;
            public GameObject spine;
            public Vector2 size;
            public Renderer renderer;
            public SkeletonAnimation anim;
            public bool isNew;
            public bool unlock;
            public string tip;
        }

        public override string MediatorName { get => "AchievementGroupMediators"; }
        private static readonly string[] notificationInterests = new string[] { };

        public override void OnCreate()
        {
            GButton btnClose = base.ViewComponent.GetChild("btnNavBack").asCom.asButton;
            btnClose.onClick.Add(() =>
            {
                VeryFacade.Instance.NavigateBack();
            });
            list = base.ViewComponent.GetChild("list").asList;
            list.itemRenderer = RenderListItem;
            list.scrollPane.onScroll.Add(DoSpecialEffect);
            _btnLeft = base.ViewComponent.GetChild("btnLeft").asButton;
            _btnRight = base.ViewComponent.GetChild("btnRight").asButton;
            // Each arrow scrolls by one cell step (the first child's width plus the column gap),
            // animated. With no items there is no child to measure, so the click does nothing.
            _btnLeft.onClick.Add(() =>
            {
                if (list.numItems == 0)return;
                float width = list.GetChildAt(0).width;
                float posX = list.scrollPane.posX;
                list.scrollPane.SetPosX(posX - (width + list.columnGap), true);
            });
            _btnRight.onClick.Add(() =>
            {
                if (list.numItems == 0)return;
                float width = list.GetChildAt(0).width;
                var posX = list.scrollPane.posX;
                list.scrollPane.SetPosX(posX + (width + list.columnGap), true);
            });
            guide = base.ViewComponent.GetChild("guide");
            if(guide != null)
            {
                // A touch anywhere on the view hides the guide that InitGroupList shows.
                base.ViewComponent.onTouchBegin.Add(() =>
                {
                    guide.visible = false;
                });
            }
        }
        
        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            InitGroupList();
        }
        /// <summary>
        /// Destroys every instantiated cover before clearing the list, since clearing alone would
        /// leave them in the scene.
        /// </summary>
        public override void OnRemove()
        {
            foreach (var item in itemList)
            {
                UnityEngine.Object.Destroy(item.spine);
            }
            itemList.Clear();
            StopGuideSound();
            base.OnRemove();
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }
        
        public override void HandleNotification(INotification notification)
        {
            string name = notification.Name;
            
        }
        

        /// <summary>
        /// This is async void, so callers do not wait on it and the view appears before the covers
        /// exist. The arrows stay hidden until DoSpecialEffect sets them at the end.
        /// </summary>
        private async void InitGroupList()
        {
            if(guide != null)
                guide.visible = false;
            await FSTask.Delay(50);
            await _appProxy.LoadAchievementConfig();
            _btnLeft.visible = false;
            _btnRight.visible = false;
            
            itemList.Clear();

            var groups = _appProxy.GetAchievementGroups();
            if (groups == null)
                return;
            foreach (var group in groups)
            {
                // Covers load one group at a time in group order, so itemList keeps the same order
                // as the groups.
                await group.LoadCoverSpine();
                AchievementGroupViewItem item = new AchievementGroupViewItem();
                item.groupId = group.id;
                var inst = UnityEngine.Object.Instantiate(group.coverPrefab);
                var sc = StageCamera.main.GetComponent<StageCamera>();
                item.renderer = inst.GetComponent<MeshRenderer>();
                item.anim = inst.GetComponent<SkeletonAnimation>();
                // The cover size is read from the mesh bounds in world units and converted to
                // pixels, then scaled so its longer side is 480 before dividing by the UI content
                // scale. For example, bounds of 2 by 1 units at 0.01 units per pixel give 200 by
                // 100 pixels, a localScale of 2.4, and 480 by 240 at a scale factor of 1.
                var size = inst.GetComponent<MeshRenderer>().bounds.size;
                size /= sc.unitsPerPixel;
                float localScale = 480.0f / Mathf.Max(size.x, size.y);
                size = size * localScale / UIContentScaler.scaleFactor;
                var scale = GRoot.inst.displayObject.cachedTransform.parent.lossyScale;
                // The transform scale is divided by the lossy scale of the UI root's parent, so
                // the cover ends up at localScale once it is placed under the UI.
                inst.transform.localScale = new Vector3(localScale/scale.x, localScale/scale.y, 1);
                item.spine = inst;
                item.size = size;
                item.unlock = group.unlock;
                item.isNew = group.isNew;
                // The hint comes from the group's first achievement, so each group needs at least
                // one.
                item.tip = group.achievements[0].conditionText;
                itemList.Add(item);
            }
            // Two extra slots hold hidden padding cells at both ends, which let the first and last
            // covers scroll to the centre.
            list.numItems = itemList.Count + 2;
            list.EnsureBoundsCorrect();
            int firstIndex = 0;
            // With a pending new achievement, the target is the guide group; otherwise it is the
            // first unlocked group not yet viewed. Both fall back to index 0 when nothing matches.
            if (_appProxy.HasNewAchievementUnlocked())
            {
                PlayGuideSound();
                if(guide != null)
                    guide.visible = true;
                for (int i = 0; i < itemList.Count; i++)
                {
                    if (itemList[i].groupId == _appProxy.GetAchievementGuideGroupId())
                    {
                        firstIndex = i;
                        break;
                    }
                }
            }
            else
            {
                for (var i = 0; i < itemList.Count; i++)
                {
                    //获取第一个解锁，但是没有查看过的成就
                    if (itemList[i].unlock && itemList[i].isNew)
                    {
                        firstIndex = i;
                        break;
                    }
                }
            }
            // Scrolling by firstIndex cell steps puts the target cover where the first cover sits
            // at position 0.
            float width = list.GetChildAt(0).width;
            list.scrollPane.SetPosX((width + list.columnGap) * firstIndex, true);
            DoSpecialEffect();
            // The guide is marked finished only after the view has scrolled to its group.
            if(_appProxy.HasNewAchievementUnlocked())
            {
                _appProxy.FinishAchievementGuide();
            }
        }
        

        /// <summary>
        /// Scales each cell by its distance d from the viewport centre, using the threshold w/2 +
        /// 0.55w/2 + 185. Within the threshold the scale falls linearly from 1.52 at d = 0 to 1 at
        /// the threshold, and beyond it the scale stays 1. For w = 480 the threshold is 557, so d =
        /// 278.5 gives a scale of 1.26.
        /// </summary>
        private void DoSpecialEffect()
        {
            float posX = list.scrollPane.posX  + list.viewWidth/2;
            const float MAX_ZOOM_PERCENT = 0.55f;
            // Ends as the highest child index within the threshold. Child 0 is padding, so index 1
            // is the first cover and itemList.Count is the last. This hides each arrow at its end
            // of the list, and hides both when there is at most one cover.
            int centerIndex = 0;
            for(int i = 0;i < list.numChildren;i++)
            {
                var cObj = list.GetChildAt(i);
                float isShow = cObj.x + cObj.width / 2;
                float backPos = Mathf.Abs(posX  - isShow);
                AchievementGroupViewItem itemData = null;
                if(cObj.data != null)
                    itemData = cObj.data as AchievementGroupViewItem;
                if (backPos < cObj.width / 2 + cObj.width * MAX_ZOOM_PERCENT / 2 + 10 + 175)
                {
                    centerIndex = i;
                    float scale = 1 + 0.52f * (1 - backPos / (cObj.width/2 + cObj.width * MAX_ZOOM_PERCENT / 2 + 10 + 175));
                    cObj.SetScale(scale, scale);
                }
                else
                {
                    cObj.SetScale(1, 1);
                }
            }
            _btnLeft.visible = centerIndex > 1 && itemList.Count>1;
            _btnRight.visible = centerIndex < itemList.Count && itemList.Count>1;
        }
        
        /// <summary>
        /// Slots 0 and numItems-1 are the padding cells and stay invisible; every other slot i
        /// shows itemList[i-1].
        /// </summary>
        private void RenderListItem(int index, GObject item)
        {
            if(index == 0 || index == list.numItems-1)
            {
                item.visible = false;
                return;
            }
            AchievementGroupViewItem itemData = itemList[index - 1];
            item.visible = true;
            var component = item.asCom.GetChild("spine").asLoader3D;
            // The cover GameObject is wrapped into the loader at its computed pixel size, and the
            // click mask is sized to match so the whole cover area takes clicks.
            component.SetWrapTarget(itemData.spine,true,(int)itemData.size.x, (int)itemData.size.y);
            var mask = item.asCom.GetChild("mask").asGraph;
            mask.SetSize(itemData.size.x,itemData.size.y);
            // Set replaces any handler left from an earlier binding of this cell, so a reused cell
            // opens only its current group.
            mask.onClick.Set(()=>
            {
                OnClickItem(itemData);
            });

            var newIcon = item.asCom.GetChild("new");
            newIcon.visible = itemData.unlock && itemData.isNew;

            // Locked covers are tinted grey and frozen with a time scale of 0; unlocked covers are
            // white and animate at normal speed.
            itemData.renderer.sharedMaterial.color = itemData.unlock?Color.white:new Color(0.6f,0.6f,0.6f,1);
            itemData.anim.timeScale = itemData.unlock?1:0;
            // Stored so DoSpecialEffect can find the entry behind a cell.
            item.data = itemData;
        }

        

        private void OnClickItem(AchievementGroupViewItem item)
        {
            // Locked groups only show their hint; unlocked groups open the achievement list for
            // their group id.
            if(!item.unlock)
            {
                base.Facade.ShowHint(item.tip, false);
                return;
            }
            base.Facade.NavigateView("AchievementList.Main",item.groupId);
        }
        
        private async void PlayGuideSound()
        {
            // Both clips load before either plays, so the voice and the background music start
            // together, on the Interact and BGM channels respectively.
            await AudioModule.LoadSound(achievementGuideAudio);
            await AudioModule.LoadSound(achievementGuideBgmAudio);
            achievementGuideSoundLoaded = true;
            achievementGuideBgmSound = AudioModule.PlaySound(achievementGuideBgmAudio, AudioChannel.BGM);
            achievementGuideSound = AudioModule.PlaySound(achievementGuideAudio, AudioChannel.Interact);
        }

        private void StopGuideSound()
        {
            // Stops whichever sounds are playing and clears their handles. It unloads the clips
            // only if the loaded flag shows both were loaded, then resets that flag.
            if (achievementGuideSound != null)
            {
                achievementGuideSound.Stop();
                achievementGuideSound = null;
            }

            if (achievementGuideBgmSound != null)
            {
                achievementGuideBgmSound.Stop();
                achievementGuideBgmSound = null;
            }
            if (achievementGuideSoundLoaded)
            {
                AudioModule.UnloadSound(achievementGuideAudio);
                AudioModule.UnloadSound(achievementGuideBgmAudio);
                achievementGuideSoundLoaded = false;
            }
        }
    }
}
