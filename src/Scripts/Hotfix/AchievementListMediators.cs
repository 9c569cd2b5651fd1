/*
 * Shows one achievement group as a horizontally scrolling carousel and opens a detail panel with a
 * character animation and voice clip when an unlocked card is clicked. OnCreate wires the widgets
 * once. OnRegister reads the group id, records the visit and starts the async list build, which
 * loads the background and every image before sizing the list and scrolling toward the first new
 * unlocked card. Every scroll runs DoSpecialEffect, which enlarges cards near the viewport centre
 * and toggles the arrow buttons. ShowDetail and HideDetail share the spine instance and sound
 * handle, and HideDetail tears both down.
 */
using FairyGUI;
using PureMVC.Interfaces;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 关卡界面
    /// </summary>
    [View("AchievementList.Main")]
    public class AchievementListMediators : VeryMediator
    {
        /// <summary>
        /// 列表
        /// </summary>
        GList list;
        /// <summary>
        /// 背景图
        /// </summary>
        GLoader bg;
        /// <summary>
        /// Arrow buttons scroll one card at a time; they stay hidden while the list loads, and
        /// afterwards DoSpecialEffect decides their visibility.
        /// </summary>
        GButton _btnLeft;
        GButton _btnRight;
        GProgressBar _progressBar;

        /// <summary>
        /// Index 0 shows the carousel and index 1 shows the detail panel, as set by OnRegister,
        /// HideDetail and ShowDetail.
        /// </summary>
        Controller showDetail;

        GComponent detail;

        GLoader image;
        GLoader3D characterSpine;
        GTextField desc;

        /// <summary>
        /// Instance created by ShowDetail and nulled by HideDetail; ShowDetail rechecks it after
        /// each wait to see whether the panel was closed in the meantime.
        /// </summary>
        GameObject spine;
        int achievementId;

        AppProxy _appProxy;
        /// <summary>
        /// Keeps its previous value, 0 on first use, when OnRegister receives no arguments.
        /// </summary>
        int groupId;

        public override string MediatorName => "AchievementListMediators";

        public override void OnCreate()
        {
            GButton btnGuan = ViewComponent.GetChild("btnNavBack").asCom.asButton;
            btnGuan.onClick.Add(() =>
            {
                VeryFacade.Instance.NavigateBack();
            });

            list = ViewComponent.GetChild("list").asList;
            list.itemRenderer = RenderListItem;
            // Rescales the cards and updates the arrows on every scroll movement.
            list.scrollPane.onScroll.Add(DoSpecialEffect);

            bg = ViewComponent.GetChild("bg").asLoader;
            _progressBar = ViewComponent.GetChild("progress").asProgress;
            showDetail = ViewComponent.GetController("showDetail");

            _btnLeft = ViewComponent.GetChild("btnLeft").asButton;
            _btnRight = ViewComponent.GetChild("btnRight").asButton;
            _btnLeft.onClick.Add(() =>
            {
                // Guards GetChildAt(0), which needs at least one child to read the card width.
                if (list.numItems == 0) return;
                // One step is one card width plus the column gap, so it assumes all cards are the
                // same width; with w = 300 and a gap of 20 the view moves 320 px.
                float w = list.GetChildAt(0).width;
                float x = list.scrollPane.posX;
                list.scrollPane.SetPosX(x - (w + list.columnGap), true);
            });

            _btnRight.onClick.Add(() =>
            {
                if (list.numItems == 0) return;
                float w = list.GetChildAt(0).width;
                float x = list.scrollPane.posX;
                list.scrollPane.SetPosX(x + (w + list.columnGap), true);
            });

            detail = ViewComponent.GetChild("detail").asCom;

            image = detail.GetChild("image").asLoader;
            characterSpine = detail.GetChildByPath("character.spine").asLoader3D;
            desc = detail.GetChild("desc").asTextField;

            GButton btnBack = detail.GetChild("btnNavBack").asCom.asButton;
            btnBack.onClick.Add(HideDetail);
        }

        public override void OnRegister(params object[] args)
        {
            base.OnRegister(args);
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            if (args != null && args.Length > 0)
            {
                // The first argument must be a boxed int, or this cast throws.
                groupId = (int)args[0];
            }
            _appProxy.VisitGroup(groupId);

            // Returns to the carousel each time the view is registered, even if it was left on the
            // detail panel.
            showDetail.SetSelectedIndex(0);
            InitAchievementList();
        }

        public override void OnRemove()
        {
            itemList.Clear();
            base.OnRemove();
        }

        /// <summary>
        /// Empty, so this mediator subscribes to no notifications.
        /// </summary>
        static readonly string[] notificationInterests = new string[0];
        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }
        public override void HandleNotification(INotification notification)
        {
            var name = notification.Name;
        }
        /// <summary>
        /// Per-card snapshot taken from the proxy's achievement; isNew is changed here locally when
        /// a card is opened.
        /// </summary>
        private class AchievementViewItem
        {
            public int id;
            public Texture2D image;
            public Vector2 size;
            public bool isNew;
            public bool unlock;
            public string tipText;
        }
        private List<AchievementViewItem> itemList = new List<AchievementViewItem>();
        private async void InitAchievementList()
        {
            // Arrows stay hidden until DoSpecialEffect runs at the end; if the group is missing
            // they remain hidden and the list is left as it was.
            _btnLeft.visible = false;
            _btnRight.visible = false;
            var group = _appProxy.GetAchievementGroup(groupId);
            if (group == null) return;
            await group.LoadBackground();

            bg.texture = new NTexture(group.bg);

            itemList.Clear();
            int unlocked = 0;
            int total = 0;
            foreach (var achi in group.achievements)
            {
                // Images load one after another, so the list appears only after the slowest chain
                // of loads finishes.
                await achi.LoadImage();
                AchievementViewItem item = new AchievementViewItem();
                item.id = achi.id;
                item.image = achi.image;
                item.size = new Vector2(item.image.width, item.image.height);
                item.unlock = achi.unlock;
                item.isNew = achi.isNew;
                item.tipText = achi.conditionText;
                if (item.unlock) unlocked++; //总数和解锁个数
                total++;
                itemList.Add(item);
            }

            // Adds one hidden padding slot at each end, so list index i maps to itemList[i - 1];
            // for 5 achievements the list has 7 items and the real cards sit at 1..5.
            list.numItems = itemList.Count + 2;
            // Forces layout now so the child widths and positions read below are valid.
            list.EnsureBoundsCorrect();

            // Falls back to 0 when no card is both unlocked and new.
            int firstIndex = 0;
            for (int i = 0; i < itemList.Count; i++)
            {
                if (itemList[i].unlock && itemList[i].isNew)
                {
                    firstIndex = i;
                    break;
                }
            }

            float w = list.GetChildAt(0).width;
            // For example, with firstIndex 2, a card width of 300 and a gap of 20, posX becomes
            // 640.
            list.scrollPane.SetPosX((w + list.columnGap) * firstIndex, true);

            // Percentage from 0 to 100; 3 unlocked out of 8 gives 37.5, and an empty group gives
            // 0.
            _progressBar.value = total != 0 ? (unlocked * 100f / total) : 0;
            // Applies the scales and arrow visibility once for the starting position.
            DoSpecialEffect();
        }

        private ISoundInstance sound = null;
        private void DoSpecialEffect()
        {
            // The viewport centre expressed in the list's content coordinates.
            float midX = list.scrollPane.posX + list.viewWidth / 2;
            float ratio = 0.55f;
            int selectedIndex = 0;
            for (int i = 0; i < list.numChildren; i++)
            {
                GObject child = list.GetChildAt(i);
                float cx = child.x + child.width / 2;
                float diff = Mathf.Abs(midX - cx);
                // The range is half the width, plus ratio times half the width, plus 185; for a
                // 300-wide card that is 150 + 82.5 + 185 = 417.5, and the scale rises linearly
                // from 1 at the edge of that range to 1.52 at the centre.
                if (diff < child.width / 2 + child.width * ratio / 2 + 185)
                {
                    // The loop does not stop here, so the highest index within range wins, not
                    // necessarily the closest one.
                    selectedIndex = i;
                    float sc = 1 + 0.52f * (1 - diff / (child.width / 2 + child.width * ratio / 2 + 185));
                    child.SetScale(sc, sc);
                }
                else
                    child.SetScale(1, 1);
            }

            // selectedIndex is a list index, so 1 is the first real card and itemList.Count is the
            // last; each arrow shows only when there is a card beyond it.
            _btnLeft.visible = selectedIndex > 1 && itemList.Count > 1;
            _btnRight.visible = selectedIndex < itemList.Count && itemList.Count > 1;
        }

        private void RenderListItem(int index, GObject item)
        {
            // Hides the two padding slots.
            if (index == 0 || index == list.numItems - 1)
            {
                item.visible = false;
                return;
            }
            AchievementViewItem itemData = itemList[index - 1];

            item.visible = true;

            GLoader imageLoader = item.asCom.GetChild("image").asLoader;
            imageLoader.texture = new NTexture(itemData.image);
            // Set replaces any earlier handler, so rendering the same object again does not stack
            // click callbacks.
            imageLoader.onClick.Set(() =>
            {
                OnClickItem(item, itemData);
            });

            GObject newTag = item.asCom.GetChild("new");
            newTag.visible = itemData.unlock && itemData.isNew;
            imageLoader.grayed = !itemData.unlock;
            item.data = itemData;
        }

        private void OnClickItem(GObject item, AchievementViewItem itemData)
        {
            // A locked card shows only its unlock condition as a hint.
            if (!itemData.unlock)
            {
                Facade.ShowHint(itemData.tipText);
                return;
            }
            float midX = list.scrollPane.posX + list.viewWidth / 2;
            float cx = item.x + item.width / 2;
            // Picks the opening transition from the card's offset to the centre: with midX 500 and
            // cx 650 the difference is -150, so a card right of centre gives t2, one more than 100
            // left gives t0, and one within ±100 gives t1.
            string trans = "t0";
            if (midX - cx < -100) trans = "t2";
            else if (midX - cx > 100) trans = "t0";
            else trans = "t1";

            // Clears the local new flag and hides the tag right away; ShowDetail reports the visit
            // to the proxy.
            itemData.isNew = false;

            GObject newTag = item.asCom.GetChild("new");
            newTag.visible = itemData.unlock && itemData.isNew;
            ShowDetail(itemData.id, trans);
        }

        private async void ShowDetail(int id, string transAnim)
        {
            achievementId = id;
            var achi = _appProxy.GetAchievement(achievementId);
            if (achi == null) return;

            var group = _appProxy.GetAchievementGroup(achi.groupId);
            // The spine and audio are loaded before the controller switches, so the panel appears
            // only once the assets are ready.
            await group.LoadCharacterSpine();
            await achi.LoadAudio();

            showDetail.SetSelectedIndex(1);
            _appProxy.VisitAchievement(achievementId);

            image.texture = new NTexture(achi.image);
            this.desc.text = achi.desc;

            GameObject spineClone = GameObject.Instantiate(group.characterPrefab);
            StageCamera sc = StageCamera.main.GetComponent<StageCamera>();
            //spine .安卓平台自适应
            MeshRenderer skRenderer = spineClone.GetComponent<MeshRenderer>();
            // Converts the renderer bounds to pixels and fits the larger side into the parent
            // width; bounds of 4×6 units at 0.01 units per pixel give 400×600 px, and a parent
            // width of 300 gives localScale 0.5.
            Vector3 size = skRenderer.bounds.size;
            size /= sc.unitsPerPixel;
            float localScale = this.characterSpine.parent.width / Mathf.Max(size.x, size.y);
            size = (size * localScale) / UIContentScaler.scaleFactor;
            // Divides by the UI root parent's world scale so the root scaling is not applied twice
            // to the clone.
            Vector3 scale = GRoot.inst.displayObject.cachedTransform.parent.lossyScale;
            spineClone.transform.localScale = new Vector3(localScale / scale.x, localScale / scale.y, 1);

            characterSpine.SetWrapTarget(spineClone, true, (int)((size.x)), (int)((size.y)));

            spine = spineClone;

            var trans = detail.GetTransition(transAnim);
            trans.Play();

            // Waits for the transition; HideDetail may have destroyed and nulled the spine during
            // this time.
            await FSTask.Delay(1000);

            if (spine == null) return;

            spine.GetComponent<Animator>().SetTrigger("talk");
            sound = AudioModule.PlaySound(achi.audio, AudioChannel.Voice);
            // Resumes when the voice stops playing, or at once if the sound handle is null,
            // including when HideDetail has cleared it.
            await FSTask.When(() =>
            {
                if (sound != null)
                    return sound.IsPlaying == false;
                else 
                    return true;
            });
            
            if(spine != null)
                spine.GetComponent<Animator>().SetTrigger("idle");
        }
        private void HideDetail()
        {
            // Destroys the cloned character and stops the voice so nothing from this detail panel
            // keeps running.
            if (spine != null)
            {
                GameObject.Destroy(spine);
                spine = null;
            }

            if (sound != null)
            {
                sound.Stop();
                sound = null;
            }

            showDetail.SetSelectedIndex(0);
        }
    }
}
