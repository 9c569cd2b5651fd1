/*
 * Shows a full-screen popup for one step of a paid-character shop guide, configured from the
 * arguments passed when it is registered. On step One it shows a product's name and price and lets
 * the user pay or cancel. On later steps it marks the step complete at once, moves a looping Spine
 * hand animation to a screen position given as fractions of the screen size, and closes on a left
 * click (or, on step Four, a scroll). OnCreate binds the UI children first; OnRegister then
 * configures the step and hooks OnUpdate into the app update loop, which OnRemove unhooks. A
 * completed step is saved through WebAPI after a successful purchase, a cancel, or on showing any
 * later step.
 */
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using FairyGUI;
using System.Collections.Generic;
using System.Threading.Tasks;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;
using Spine.Unity;
using IDEGUI.Data;

namespace Scripts.Hotfix
{
    [View("PopupShopGuide.Morton", ViewLayer.PopupLayer)]
    public class PopupShopGuideMediator : VeryMediator
    {

        #region UI
        private GButton mBtnOk;
        private GLoader mBtnCancel;
        private GTextField nowPrice;
        private GLoader3D m3dLoader_hand;

        private SkeletonAnimation mGuideSpineAnim;
        private UISpineLoader mSpineLoader;

        private GTextField mName;
        private GGroup mStepOneGroup;
        private GGraph mBg;
        private GLabel mDescImgStep2;
        private GLabel mDescImgStep3;
        private GLabel mDescImgStep4;
        private GComponent mGuideHand;
        #endregion
        private IDEGUI.Data.ProductInfo mProductInfo;
        private AppProxy mAppProxy;
        /// <summary>
        /// Layout position of the guide hand, captured on first registration and restored for step
        /// One, because later steps move the hand.
        /// </summary>
        private Vector2 mStep1HandPos;
        /// <summary>
        /// Set only when OnRegister receives at least two arguments; otherwise it keeps the value
        /// from the previous registration.
        /// </summary>
        private IDEGUI.Data.DataIDE.IDEGuideStep mCurrentStep;
        private Storage.TextureAsset guideMaterialTexture;
        public override string MediatorName =>  "PopupShopGuideMediator";
        private PopupWindow window => ViewComponent as PopupWindow;

        public override void OnCreate()
        {
            // Children are looked up by name in the package, so a renamed child yields null here
            // and fails on the cast that follows.
            mBtnOk = window.contentPane.GetChild("btn_ok").asButton;
            nowPrice = mBtnOk.GetChild("now_coin").asTextField;
            mBtnCancel = window.contentPane.GetChild("loader_cancel").asLoader;
            mName = window.contentPane.GetChild("name").asTextField;
            mStepOneGroup = window.contentPane.GetChild("StepOneGroup").asGroup;
            mBg = window.contentPane.GetChild("bg").asGraph;
            mGuideHand = window.contentPane.GetChild("guide_hand").asCom;
            mDescImgStep2 = mGuideHand.GetChild("desc2").asLabel;
            mDescImgStep3 = mGuideHand.GetChild("desc1").asLabel;
            mDescImgStep4 = mGuideHand.GetChild("desc3").asLabel;
            mDescImgStep4.GetController("style").selectedIndex = 1;
            m3dLoader_hand = mGuideHand.GetChild("3dloader_hand").asLoader3D;

            mAppProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            ViewComponent.MakeFullScreen();
            var _pop = ViewComponent as PopupWindow;
            _pop.onShowAnimation = (pop) =>
            {
            };
            // Set replaces any existing click listener instead of adding one, so re-binding does
            // not stack handlers.
            mBtnOk.onClick.Set(OnConfrim);
            mBtnCancel.onClick.Set(OnCancel);

        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            AppModule.onUpdate += OnUpdate;
            // Still zero only before the first capture, so later registrations keep the original
            // step One position even after the hand was moved.
            if (mStep1HandPos.Equals(Vector2.zero))
            {
                mStep1HandPos = mGuideHand.position;
            }
            // Expects the step at index 0 and, at index 1, a ProductInfo for step One or a
            // normalized Vector2 for other steps; with fewer arguments the visibility and position
            // from the last call stay as they were.
            if (args!=null&&args.Length>1)
            {
                mCurrentStep = (IDEGUI.Data.DataIDE.IDEGuideStep)args[0];
                mStepOneGroup.visible = mCurrentStep == IDEGUI.Data.DataIDE.IDEGuideStep.One;
                mBtnCancel.visible = mCurrentStep == IDEGUI.Data.DataIDE.IDEGuideStep.One;
                mBg.visible = mCurrentStep == IDEGUI.Data.DataIDE.IDEGuideStep.One;
                mDescImgStep2.visible = mCurrentStep == IDEGUI.Data.DataIDE.IDEGuideStep.Two;
                mDescImgStep3.visible = mCurrentStep == IDEGUI.Data.DataIDE.IDEGuideStep.Three;
                mDescImgStep4.visible = mCurrentStep == IDEGUI.Data.DataIDE.IDEGuideStep.Four;
                // Only step One accepts touches on the content pane; other steps are dismissed by
                // OnUpdate's input checks instead.
                window.contentPane.touchable = mCurrentStep == IDEGUI.Data.DataIDE.IDEGuideStep.One;
                Log.Debug($"[PaidCharacter] PopupShopGuideMediator mCurrentStep = {mCurrentStep}");
                if (mCurrentStep == IDEGUI.Data.DataIDE.IDEGuideStep.One)
                {
                    mProductInfo = args[1] as IDEGUI.Data.ProductInfo;
                    mName.text = "- " + mProductInfo.name + " -";
                    nowPrice.text = mProductInfo.price.ToString();
                    mGuideHand.position = mStep1HandPos;
                }
                else
                {
                    // Steps after One count as done as soon as they are shown.
                    CompleteStepAndSave();
                    Vector2 uiPos = (Vector2)args[1];
                    var w = GRoot.inst.width;
                    var h = GRoot.inst.height;
                    // Example: uiPos (0.5, 0.25) on a 1920x1080 screen gives (960, 270), which is
                    // converted into the hand's parent space and then shifted 20 units down.
                    Vector2 newUIPos = new Vector2(IDEGUI.Screen.width * uiPos.x, IDEGUI.Screen.height * uiPos.y);
                    var localPos = mGuideHand.parent.GlobalToLocal(newUIPos);
                    Vector2 change = new Vector2(0, 20);
                    mGuideHand.position = localPos+change;
                }
            }
            // Step Four shows only its description label, without the hand animation.
            m3dLoader_hand.visible = mCurrentStep != IDEGUI.Data.DataIDE.IDEGuideStep.Four;
            // The loaded prefab is scaled by 0.65; once loaded, the callback takes its
            // SkeletonAnimation and starts the loop, and the loader is disposed in OnRemove.
            mSpineLoader = UISpineLoader.LoadSpine(m3dLoader_hand, "prefab/eff_submit_guide.prefab", 0.65f, spine =>
            {
                mGuideSpineAnim = spine?.GetComponent<SkeletonAnimation>();
                PlaySpineAnimation();
            }, true);
        }

        private void OnUpdate() 
        {
            // Any left mouse press closes steps after One, including presses outside the popup,
            // since the check reads raw input each frame.
            if (mCurrentStep != IDEGUI.Data.DataIDE.IDEGuideStep.One && Input.GetMouseButtonDown(0)) 
            {
                window.Hide();
            }
            if (mCurrentStep == IDEGUI.Data.DataIDE.IDEGuideStep.Four) 
            {
                // On step Four any non-zero scroll-wheel movement also closes the popup.
                float mouseAxis = Input.GetAxis("Mouse ScrollWheel");
                if (Mathf.Abs(mouseAxis) > 0.0f)
                {
                    window.Hide();
                }
            }
        }

        private void CompleteStepAndSave()
        {
            // Marks the step in local guide data first, then sends the whole serialized guide data
            // for the current user.
            DataManager.Instance.IDEData.CompleteStep(mCurrentStep);
            WebAPI.Instance.SaveGuideData(mAppProxy.UserId, DataManager.Instance.IDEData.GuideDataStr());
        }

        private void PlaySpineAnimation()
        {
            // Clearing track 0 before setting the looping animation restarts it from its first
            // frame.
            mGuideSpineAnim.AnimationState.ClearTrack(0);
            mGuideSpineAnim.AnimationState.SetAnimation(0, "animation", true);
        }

        private void OnConfrim() 
        {
            AppProxy appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            Dictionary<string, object> properties = appProxy.BuildCommonTrackProperties(true);
            SensorsAnalytics.SensorsDataAPI.Track("paidcharacter_guide_pay_click", properties);
            // Cancel is hidden once payment starts; Purchase is not awaited, so the click handler
            // returns while the request is running.
            mBtnCancel.visible=false;
            Purchase();
        }
        private void OnCancel() 
        {
            AppProxy appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            Dictionary<string, object> properties = appProxy.BuildCommonTrackProperties(true);
            SensorsAnalytics.SensorsDataAPI.Track("paidcharacter_guide_cancel_click", properties);
            CompleteStepAndSave();
            Log.Debug("[PaidCharacter] Purchase cancel");
            window.Hide();
        }
        private async FSTask<bool> Purchase()
        {
            // The exchange outcome is read from WebAPI.Instance.errorCode and errorMsg after the
            // await, with 0 meaning success.
            await WebAPI.Instance.DoExchange(mAppProxy.UserId, mProductInfo.productId);
            if (WebAPI.Instance.errorCode == 0)
            {
                // On success the product is marked owned, its price is subtracted from the local
                // coin total, and the step is saved before the unlock popup opens.
                mProductInfo.isHad = true;
                DataUser.GlobalTotalCoin -= mProductInfo.price;
                CompleteStepAndSave();
                Facade.ShowWindowAsync("PopupUnlockCharacter.Morton", new object[] { mProductInfo, true, null }, true);
                window.Hide();
                Log.Debug("[PaidCharacter] Purchase success");
                return true;
            }
            else
            {
                Log.Error("[PaidCharacter] Shop guide err Purchase: " + WebAPI.Instance.errorMsg);
                int msgBoxResult = 0;
                // Error code -1 gets a fixed network-error box; any other code shows the server
                // message, or a default failure text when it is empty.
                if (WebAPI.Instance.errorCode == -1)
                {
                    msgBoxResult = await UIModule.MsgBox("网络错误", "网络出小差了\n请检查网络正常后重试", MsgBoxType.OkOnly, "networkError");
                }
                else
                {
                    string content = "解锁失败";
                    if (!string.IsNullOrEmpty(WebAPI.Instance.errorMsg))
                    {
                        content = WebAPI.Instance.errorMsg;
                    }
                    msgBoxResult = await UIModule.MsgBox("", content, MsgBoxType.OkOnly);
                }
                // A box result of 0 leaves for the main view and returns false; any other result
                // calls Purchase again, repeating until success or a 0 result.
                if (msgBoxResult == 0)
                {
                    Facade.NavigateView("Main.Main");
                    window.Hide();
                    return false;
                }
                return await Purchase();
            }
        }

        /// <summary>
        /// Looks up the guide material's product and, when it exists and is not yet owned, requests
        /// its image by md5 from a testing or production host chosen by WebAPI.IsTesting, storing
        /// the result in guideMaterialTexture. Only cancellation exceptions are caught and logged.
        /// </summary>
        private async void CacheMonkey() 
        {
            try
            {
                var dataManager = DataManager.Instance;
                var materialId = dataManager.IDEData.GuideMaterialId;
                var product = dataManager.Materials.GetProductByMaterialId(materialId);
                if (product != null && product.isHad==false)
                {
                    string host = WebAPI.IsTesting ? "https://testing-cdn.example" : "https://cdn.example";
                    var helper = new IDEGUI.WebRequestHelper(host);
                    var cancellationTokenSource = new System.Threading.CancellationTokenSource();
                    var loader = helper.RequestImage(product.md5, cancellationTokenSource.Token);
                    guideMaterialTexture = await loader.Task;
                    Log.Debug("[PaidCharacter] PopupShopGuideMediator cache monkey done, guideMaterialTexture null="+ (guideMaterialTexture==null));
                }
            }
            catch (System.OperationCanceledException e)
            {
                Log.Error("[PaidCharacter] PopupShopGuideMediator CacheMonkey: " + e);
            }
        }

        public override void OnRemove()
        {
            base.OnRemove();
            // Unhooking OnUpdate stops this mediator from reacting to clicks and scrolls after
            // removal.
            AppModule.onUpdate -= OnUpdate;
            mSpineLoader?.Dispose();
        }


    }
}
