/*
 * Runs the unit completion screen. RegisterView takes UnitFinishData, builds three highlight views
 * and a full-screen background, then shows either the upload state or the finish sequence. The
 * finish sequence plays a background animation and may show highlight items for about three
 * seconds. It may then play a weekly transition and a scale transition before stacking gold,
 * practice and exit items vertically and revealing them one at a time. HandlePopupShow and
 * OnRemoveFromStage hide the 3D avatar camera while other popups cover the screen and reset it
 * when the pane leaves the stage.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
	[View("PopupUnitFinishHighLight.QuestionGold", 0)]
	public class PopupUnitFinishHighLightMediator : PopupUnitFinishPracticeMediator
	{
		private FairyGUI.Controller _contentVisibleCtrl;
		/// <summary>
		/// Starting with an empty instance keeps TrackWeeklyFinishRewardAvailable readable before
		/// RegisterView replaces it.
		/// </summary>
		private UnitFinishData _unitFinishData = new UnitFinishData();
		private GoldAmountView _goldAmountView = null;
		private List<HighLightItemView> _highLightItemViews = new List<HighLightItemView>();
		// 记录出现过的的弹窗名字
		private List<string> _popupNames = new List<string>();

		public override string MediatorName => "PopupUnitFinishHighLightMediator";
		
		protected override bool TrackWeeklyFinishRewardAvailable => _unitFinishData.weeklyFinishCoin > 0;
		
		public override void OnCreate()
		{
			HotLog.LogTrack(MediatorName, "OnCreate");
			_contentVisibleCtrl = Window.contentPane.GetController("contentVisible");

			FairyGUI.GComponent content = Window.contentPane.GetChild("content").asCom;
			content.GetChildByPath("exit.btnRedo").asButton.onClick.Add(OnClickBtnRedo);
			content.GetChildByPath("exit.btnBack").asButton.onClick.Add(OnClickBtnExit);
			
			UploadingOnCreate();
		}

		public override async void OnRegister(object[] args)
		{
			HotLog.LogTrack(MediatorName, "OnRegister");
			// Resets the base flag on each registration, so the OJ match bubble can be shown again
			// for this showing.
			_OjMatchBubbleShowed = false;
			OnRegisterCommon();
			RegisterView(args);
		}
		protected override void HandlePopupShow(UIPopup popup, bool isShow)
        {
            base.HandlePopupShow(popup, isShow);
            // Only other popups count; this mediator's own component never changes the camera
            // state.
            if (popup.Component == ViewComponent) return;

            var curState = AvatarMgr.Instance.Camera?.CurrentCameraState;

            if (isShow)
            {
                // Names are stored once, so a popup shown twice is cleared by a single hide.
                if (!_popupNames.Contains(popup.ViewName))  _popupNames.Add(popup.ViewName);
                if (curState is PlayerCamera.CameraSate.UnitFinish)
                {
                    AvatarMgr.Instance.Camera.Visible = false;
                }
            }
            else
            {
                _popupNames.Remove(popup.ViewName);
                // The camera returns only after every recorded popup has hidden, and only while it
                // is still in the UnitFinish state.
                if (_popupNames.Count == 0 && curState is PlayerCamera.CameraSate.UnitFinish)
                {
                    AvatarMgr.Instance.Camera.Visible = true;
                }
            }
        }
		
		protected override void RegisterView(object[] args)
		{
			// args[0] must be a UnitFinishData, because every later step reads fields from it.
			_unitFinishData = args[0] as UnitFinishData;

			_contentVisibleCtrl.SetSelectedPage("false");

			// There are exactly three slots, h1 to h3, so at most three highlight entries can be
			// laid out.
			for(int i = 0; i < 3; i++)
			{
				var itemView = Window.contentPane.GetChild(string.Format("h{0}", i+1)).asCom;
				_highLightItemViews.Add(new HighLightItemView(itemView));
			}

			ViewComponent.SetSize(1920,1080);
			FairyGUI.GObject bgCom = FairyGUI.UIPackage.CreateObject("QuestionGold", "UnitCompleteBg");
			// Index 0 puts the background behind every existing child. The Size relation keeps it
			// matched to the content pane after MakeFullScreen.
			Window.contentPane.AddChildAt(bgCom, 0);
			bgCom.name = "bg";
			bgCom.asCom.AddRelation(Window.contentPane, FairyGUI.RelationType.Size);
			ViewComponent.MakeFullScreen();

			bgCom.visible = false;
			if (!IsLearningEventFinish())
			{
				ShowUpload();
			}
			else
			{
				ShowFinish();
			}	
			// OnRemove detaches this handler again.
			Window.contentPane.onRemovedFromStage.Add(OnRemoveFromStage);
		}

        private void OnRemoveFromStage()
        {
            if (AvatarMgr.Instance.Camera != null)
            {
                AvatarMgr.Instance.Camera.Visible = false;
                AvatarMgr.Instance.Camera.ResetFieldOfView();
                AvatarMgr.Instance.Camera.TransitTo(PlayerCamera.CameraSate.Personal, true);
                var anim = AvatarMgr.Instance.PlayerModel?.gameObject.GetComponent<Animator>();
                anim?.CrossFade("idle", 0.1f);
            }
        }

        protected override void ShowFinish()
		{
			FairyGUI.GObject bgCom = Window.contentPane.GetChild("bg");
			bgCom.visible = true;

			// The name is picked before branching. In the highlight path this animation plays
			// first and ShowFinishContent later gets null, so it is not replayed.
			string animName = GetBgAnimName(_unitFinishData);
			// 播放bg动画,然后展示highligItems
			if(_unitFinishData.highLightItemDatas.Count > 0)
			{
				ShowFinishWithHighLight(animName);
			}
			else
			{
				ShowFinishContent(animName);
			}
		}

		private async void ShowHighLightItems(List<HighLightItemData> highLightItemDatas)
		{
			List<FairyGUI.GComponent> visibleItems = new List<FairyGUI.GComponent>();
			for(int i = 0; i < highLightItemDatas.Count; i++)
			{
				_highLightItemViews[i].UpdateData(highLightItemDatas[i]);
				// visibleItems[i] matches _highLightItemViews[i] because both lists are filled in
				// the same order.
				visibleItems.Add(_highLightItemViews[i].View);
                visibleItems[i].alpha = 1f;
			}

			// 布局成一行,居中
			var center = Window.contentPane.GetChild("center");
			// Example: two items 200 wide with spacing 65 give a total of 465, so the first starts
			// at center.x − 232.5 and the second at center.x + 32.5.
			LayoutComponentsHorizontallyAtCenter(center.x, center.y, visibleItems.ToArray(), 65f);

			for(int i = 0; i < highLightItemDatas.Count; i++)
			{
				// Staggers the entrances by 0, 0.75 and 1.5 seconds.
				_highLightItemViews[i].Show(i * 0.75f);
			}
		}

		private void HideHighLightItems()
		{
			FairyGUI.Transition trans = Window.contentPane.GetTransition("hideHighLightItems");
			trans.Play();
		}

		/// <summary>
		/// Traces: highlights, no weekly coin, two chapters → "highLight_high". No highlights, one
		/// chapter, no weekly coin → "medium". Two chapters → "high". Zero chapters, no gold, not
		/// whitelisted → "short".
		/// </summary>
		private string GetBgAnimName(UnitFinishData ufd)
		{
			if(ufd.highLightItemDatas.Count > 0)
			{
				if(ufd.weeklyFinishCoin == 0)
				{
					return ufd.practiceDatas.Count > 1 ? "highLight_high" : "highLight_medium";
				}
				else
				{
					return "highLight_medium";
				}
			}

			var player3DProxy = VeryFacade.Instance.RetrieveProxy("Player3DProxy") as Player3DProxy;

			int chapterNum = ufd.practiceDatas.Count;
			bool showSkinRedeem = (chapterNum == 1 || ufd.goldNum > 0) || player3DProxy.IsInWhiteList;
			if(ufd.weeklyFinishCoin > 0)
			{
				return "medium";
			}
			else
			{
				return chapterNum > 1 ? "high" :( showSkinRedeem ? "medium" : "short");
			}
		}

		/// <summary>
		/// Timeline: background animation, highlights after 0.5 s, shown for 3 s, hide transition,
		/// 0.5 s pause, then content with no second background animation.
		/// </summary>
		private async void ShowFinishWithHighLight(string animName)
		{
			FairyGUI.GObject bg = Window.contentPane.GetChild("bg");
			if(bg != null)
			{
				FairyGUI.Transition trans = bg.asCom.GetTransition(animName);
				trans.Play();
			}
			await FSTask.Delay(500);

			ShowHighLightItems(_unitFinishData.highLightItemDatas);
			await FSTask.Delay(3000);

			HideHighLightItems();
			await FSTask.Delay(500);
			ShowFinishContent(null);
		}

		private async void ShowFinishContent(string animName)
		{
			// The 500 ms wait happens only when the named transition exists.
			if(!String.IsNullOrEmpty(animName))
			{
				FairyGUI.GObject bg = Window.contentPane.GetChild("bg");
				if(bg != null)
				{
					FairyGUI.Transition trans = bg.asCom.GetTransition(animName);
					if(trans != null)
					{
						trans.Play();
						await FSTask.Delay(500);
					}
				}
			}

			if(_unitFinishData.weeklyFinishCoin > 0)
			{
				FairyGUI.GObject bg = Window.contentPane.GetChild("bg");
				if(bg != null)
				{
					FairyGUI.Transition weeklyTrans = bg.asCom.GetTransition("weekly");
					if (weeklyTrans != null)
					{
						weeklyTrans.Play();
						// The hook is attached after Play starts. When the "weeklyEnd" label is
						// reached, the flow continues, and the return skips the direct call below.
						weeklyTrans.SetHook("weeklyEnd", ShowContentAfterBgScale);
						AudioUtil.PlaySound("audio/unitfinish/weeklyIn.mp3");
						return;
					}
				}
			}

			ShowContentAfterBgScale();
		}

		private async void ShowContentAfterBgScale()
		{
			await BgScaleHigh();
			ShowFinishContentAnim();
		}

		private async FSTask BgScaleHigh()
		{
			// The scale step runs only when there is both a weekly coin and more than one chapter.
			// Otherwise the task completes at once. The completion source is resolved from Play's
			// complete callback.
			if (_unitFinishData.weeklyFinishCoin > 0 && _unitFinishData.practiceDatas.Count > 1)
			{
				FSTaskCompletionSource tcs = new FSTaskCompletionSource();
				FairyGUI.GObject bg = Window.contentPane.GetChild("bg");
				if (bg != null)
				{
					FairyGUI.Transition trans = bg.asCom.GetTransition("huang2Scale");
					if (trans != null)
					{
						trans.Play(() => tcs.SetResult());
						await tcs.Task;
					}
				}
			}
		}

		private async void ShowFinishContentAnim()
		{
			FairyGUI.GObject bg = Window.contentPane.GetChild("bg");
			bg?.asCom.GetTransition("gxwc")?.Play();
			Window.contentPane.GetTransition("contentToRight")?.Play();

			FairyGUI.GComponent contentRoot = Window.contentPane.GetChild("content").asCom;

			// Every gold and practice slot is hidden first, so slots left over from an earlier
			// layout stay hidden unless chosen below.
			_goldAmountView = null;
			FairyGUI.GComponent goldCom = contentRoot.GetChild("gold").asCom;
			goldCom.visible = false;
			for(int i = 0; i < 3; i++)
			{
				FairyGUI.GObject practiceItem = contentRoot.GetChild(string.Format("practice{0}", i+1));
				practiceItem.visible = false;
			}

			List<FairyGUI.GComponent> contentItems = new List<FairyGUI.GComponent>();
			List<SpacingConfig> spacingConfigs = new List<SpacingConfig>();

			if(_unitFinishData.goldNum > 0)
			{
				contentItems.Add(goldCom);
				spacingConfigs.Add(new SpacingConfig(20, 0));
				_goldAmountView = new GoldAmountView(goldCom);
				_goldAmountView.SetGoldNum(_unitFinishData.goldNum);
				var goldProxy = Facade.RetrieveProxy("GoldProxy") as GoldProxy;
				// The weekly highlight is appended to the shared highLightItemDatas list, and only
				// when gold is shown.
				var weeklyFinishHighLight = goldProxy?.model.GetWeeklyFinishHighLight();
				if (weeklyFinishHighLight != null)
				{
					_unitFinishData.highLightItemDatas.Add(weeklyFinishHighLight);
				}
				_goldAmountView.SetHightLightData(_unitFinishData.highLightItemDatas);
				goldCom.visible = false;
			}

			List<MortonUnitChapter> pd = _unitFinishData.practiceDatas;

			if (pd.Count > 0)
			{
				// Capped at the three practice slots in the content component.
				for(int i =0; i < Mathf.Min(3, pd.Count); i++)
				{
					FairyGUI.GObject practiceItem = contentRoot.GetChild(string.Format("practice{0}", i+1));
					if(practiceItem != null)
					{
						contentItems.Add(practiceItem.asCom);
						spacingConfigs.Add(new SpacingConfig(10, 0));
						RenderPracticeItem(practiceItem, pd[i]);
						practiceItem.visible = false;
					}
				}
			}

			FairyGUI.GComponent exitCom = contentRoot.GetChild("exit").asCom;
			contentItems.Add(exitCom);
			exitCom.visible = false;
			// Exit is always added last, so it always sits at the bottom.
			spacingConfigs.Add(new SpacingConfig(20, 10));


			// Each y is set to the item's top plus half its height. Example: gold 100 high (20,0)
			// → y 70; practice 80 high (10,0) → y 170; exit 60 high (20,10) → y 260; totalHeight
			// 300.
			float yPos = 0f;
			float totalHeight = 0f;
			for (int i = 0; i < contentItems.Count; i++)
			{
				yPos += spacingConfigs[i].TopSpacing;
				contentItems[i].y = yPos  + contentItems[i].height /2;
				yPos += contentItems[i].height + spacingConfigs[i].BottomSpacing;
				totalHeight += contentItems[i].height + spacingConfigs[i].TopSpacing + spacingConfigs[i].BottomSpacing;
			}
			contentRoot.height = totalHeight;
			_contentVisibleCtrl.SetSelectedPage("true");

			// Starts a chain: each transition's complete callback reveals the next item.
			PlayAnimationsInSequence(contentItems, contentRoot, 0);

			if(_goldAmountView != null)
			{
				_goldAmountView.ShowHighLightText();
			}

			
			// Not awaited, so avatar loading runs while the content animations play.
			InitAvararModel();

			UniversalEventTrack.TrackCodingMortonCompletePageShow(false, _appProxy.GetLearningUnit(), TrackWeeklyFinishRewardAvailable, TrackStageRewardShow);
		}

		private void PlayAnimationsInSequence(List<FairyGUI.GComponent> contentItems, FairyGUI.GComponent contentRoot, int index)
		{
			// Item n uses the transition "m" followed by n+1, so contentRoot needs one such
			// transition per item. The item becomes visible right after its transition starts.
			// After the last item, the OJ bubble shows if any OJ match chapter has not ended.
			if (index< contentItems.Count)
			{
				FairyGUI.Transition transition = contentRoot.GetTransition(string.Format("m{0}", index + 1));
				transition.SetTarget(null, contentItems[index]);
				transition.Play(()=>PlayAnimationsInSequence(contentItems, contentRoot, index + 1));
				contentItems[index].visible = true;
				AudioUtil.PlaySound("audio/unitfinish/sou.mp3");
			}
			else
			{
				if (_ObMatchBubbleCom != null)
				{
					var OJ = this._unitFinishData.practiceDatas.Exists(c => c.refBusinessType == RefBusinessType.OJ_MATCH && !c.ended);
					if (OJ) ShowObMatchBubble();
				}
			}
		}

		/// <summary>
		/// The background is removed and disposed so the next RegisterView can add a fresh one at
		/// index 0.
		/// </summary>
		public override void OnRemove()
		{
			base.OnRemove();
			_popupNames.Clear();
			Window.contentPane.onRemovedFromStage.Remove(OnRemoveFromStage);
			_highLightItemViews.ForEach(view => view.Dispose());
			_highLightItemViews.Clear();
			FairyGUI.GObject bg = Window.contentPane.GetChild("bg");
            Window.contentPane.RemoveChild(bg, true);
		}

		public void LayoutComponentsHorizontallyAtCenter(float centerX, float centerY, FairyGUI.GComponent[] components, float spacing = 10f)
		{
			if (components == null || components.Length == 0) return;

			// 计算总宽度（所有组件宽度之和，加上间距）
			float totalWidth = 0f;
			float maxHeight = 0f;
			for (int i = 0; i < components.Length; i++)
			{
				if (components[i] != null)
				{
					totalWidth += components[i].width;
					// Spacing is added after every array slot except the final one, so the row is
					// exactly components plus gaps wide.
					if (i < components.Length - 1) // 如果不是最后一个组件，加上间距
					{
						totalWidth += spacing;
					}
					maxHeight = Mathf.Max(maxHeight, components[i].height);
				}
			}

			// 计算起始位置（左起点），使组件整体居中
			float startX = centerX - totalWidth / 2;
			float currentX = startX;

			// 设置每个组件的位置
			for (int i = 0; i < components.Length; i++)
			{
				if (components[i] != null)
				{
					// 计算Y坐标，使组件垂直居中
					float componentY = centerY - components[i].height / 2;



                    components[i].SetXY(currentX, componentY);

					// 更新下一个组件的位置
					currentX += components[i].width + spacing;
				}
			}
		}

		/// <summary>
		/// Runs only for whitelisted players. The camera stays hidden while loading, and onStage is
		/// checked after the awaits because the pane may have left the stage in the meantime. The
		/// camera is hidden again if popups are open or the pane is off stage.
		/// </summary>
		private async FSTask InitAvararModel()
		{
			try
			{
				var player3DProxy = VeryFacade.Instance.RetrieveProxy("Player3DProxy") as Player3DProxy;
				if (player3DProxy.IsInWhiteList)
				{
					await AvatarMgr.Instance.Init();

					var camera = AvatarMgr.Instance.Camera;
					if(camera != null) camera.Visible = false;

					await player3DProxy.GetInitAvatar(true);

					if (Window.onStage)
					{
						AvatarMgr.Instance.TransitToUnitFinishPage();
						var player = AvatarMgr.Instance.PlayerModel;
						if(player != null)
						{
							// OnAvatarEquipDone unsubscribes itself, so the nod plays once per
							// subscription.
							player.OnEquipDone += OnAvatarEquipDone;
						}
					}

					if(camera != null)
					{
						if (_popupNames.Count > 0 || !Window.onStage) 
							camera.Visible = false;
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogError(MediatorName + "-InitAvararModel exception:" + e);
			}
		}

		private void OnAvatarEquipDone()
		{
		    var model = AvatarMgr.Instance.PlayerModel;
		    if (model != null)
		    {
		        model.OnEquipDone -= OnAvatarEquipDone;
		    }
			AvatarMgr.Instance.PlayerModel?.PlayAnimation("diantou");
		}

		#region 三个done按钮
		/// <summary>
		/// Re-renders the practice slots from the learning unit's valid chapters, matched to the
		/// practice slots by index. Indices with no matching child are skipped.
		/// </summary>
		protected override void UpdatePractices()
		{
			UnitItemMoton unit = _appProxy.GetLearningUnit();
			LessonProxy lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
			List<MortonUnitChapter> chapters = unit?.detailInfo?.GetPracticeChapters();
			chapters = lessonProxy.GetValidPracticeChapters(unit?.lessonLevelUnitData, chapters);
			FairyGUI.GComponent contentRoot = Window.contentPane.GetChild("content").asCom;
			for (int i = 0; i < chapters.Count; i++)
			{
				FairyGUI.GObject practiceItem = contentRoot.GetChild(string.Format("practice{0}", i + 1));
				if (practiceItem != null)
				{
					RenderPracticeItem(practiceItem, chapters[i]);
				}
			}
		}
		#endregion
	}
}
