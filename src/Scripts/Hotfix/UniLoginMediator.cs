/*
 * Adapts the login mediator to the universal layout. It hides the 3D login animation, shows focus
 * highlights for the phone, password and code inputs, adds a free-course banner and makes
 * background objects drift with the pointer. OnCreate builds the AnimTarget list once. OnRegister
 * resets those objects, subscribes HandleUpdate to the app update event and then awaits the proxy
 * for the banner URL; OnRemove unsubscribes. Roll-over and roll-out toggle enableTouchAnimation,
 * which gates the per-frame movement in HandleUpdate.
 */
using FairyGUI;
using Scripts.Application;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    [View("Login.Universal")]
    public class UniLoginMediator : LoginMediator
    {
        private GObject hotspot;
        private GObject anchor;
        private GObject inputPasswordFocus;
        private GObject inputPhoneFocus;
        private GObject inputVerifyCodeFocus;
        private GLoader btnGo4FreeCoure;

        // 免费课地址
        string freeCourseUrl = string.Empty;

        /// <summary>
        /// SetupAnims fills this once during OnCreate; ResetAnims and HandleUpdate walk it in
        /// order.
        /// </summary>
        private List<AnimTarget> anims = new List<AnimTarget>();

        private bool enableTouchAnimation;
        /// <summary>
        /// Smoothed pointer position, starting at the hotspot's centre; HandleUpdate adds each
        /// frame's pointer movement to it.
        /// </summary>
        private Vector2 cachedInputPos;
        /// <summary>
        /// Pointer position in hotspot-local coordinates at the previous frame or at roll-over; its
        /// difference to the current position is the movement for that frame.
        /// </summary>
        private Vector2 lastTouchPoint;

        public override void OnCreate()
        {
            base.OnCreate();

            this.ViewComponent.GetChild("LoginAnim").asLoader3D.visible = false;

            hotspot = ViewComponent.GetChild("hotspot");
            anchor = ViewComponent.GetChild("anchor");

            // Anchor offset from the view centre, taken before SetupAnims calls MakeFullScreen so
            // that the offset can be rescaled to the new size.
            var anchorOriginOffset = anchor.xy - ViewComponent.size * 0.5f;
            var inputCom = ViewComponent.GetChild("loginInput").asCom;
            inputCom.GetChild("btnSMS").cursor = "clickhand";
            inputCom.GetChild("btnLoginWithPwd").cursor = "clickhand";
            inputCom.GetChild("btnLoginWithCode").cursor = "clickhand";

            btnGo4FreeCoure = inputCom.GetChild("btnGo4FreeCoure")?.asLoader;
            btnGo4FreeCoure.url = "https://cdn.example/androidPad/banner/banner.png";
            btnGo4FreeCoure.onClick.Set(() =>
            {
                HandleFreeCourse();
            });

            inputPhoneFocus = inputCom.GetChild("inputPhoneFocus");
            inputVerifyCodeFocus = inputCom.GetChild("inputVeryfyCodeFocus");
            inputPasswordFocus = inputCom.GetChild("inputPasswordFocus");
            var areaCodeCombox = ViewComponent.GetChildByPath("loginInput.AreaCode")?.asComboBox;
            if (areaCodeCombox != null)
                areaCodeCombox.dropdown.GetChild("list").maxHeight = 440;
            // 将隐私条例字体改为深灰色
            var txtRich = (inputCom.GetChild("txtAgreement").asRichTextField);
            
            // Only color tags that match this exact text are rewritten.
            txtRich.text = txtRich.text.Replace("[color=#333333]", "[color=#666666]");

            SetupAnims(anchorOriginOffset);

            ViewComponent.onRollOver.Add(OnRollOver);
            ViewComponent.onRollOut.Add(OnRollOut);
            inputCom.GetChild("groupMisc").visible = !AppModule.IsAudit;
        }

        public override async void OnRegister(object[] args)
        {
            // All highlights start hidden; HandleFouse later shows the one that belongs to the
            // focused input.
            inputPhoneFocus.visible = false;
            inputPasswordFocus.visible = false;
            inputVerifyCodeFocus.visible = false;

            base.OnRegister(args);
            AppModule.onUpdate += HandleUpdate;
            ResetAnims();

            // 获取免费课入口开关
            freeCourseUrl = await mProxy.CheckFreeCourse();

            // Runs only after the awaited proxy call has returned, so the banner stays in its
            // earlier state until then.
            var isEnable = !string.IsNullOrWhiteSpace(freeCourseUrl);
            btnGo4FreeCoure.visible = isEnable;
            btnGo4FreeCoure.enabled = isEnable;

            if (isEnable)
            {
                // Tracking is reported only when the banner is shown, with the URL returned by the
                // proxy.
                mProxy.TrackChanel("coding_loginPage_getCourseBanner_show", "mainPage", freeCourseUrl);
            }

			// When the adapted input component is scaled up, its pivot is moved to the
			// bottom-right corner.
			if (loginInputCom.scale.y > 1) loginInputCom.pivot = Vector2.one;
         
        }


        public override void OnRemove()
        {
            AppModule.onUpdate -= HandleUpdate;
            base.OnRemove();
        }

        /// <summary>
        /// Left empty, so nothing is loaded in place of the base implementation.
        /// </summary>
        protected override void LoadSpine()
        {
        }

        protected override void Adapt()
        {
            base.Adapt();
            // Unless useCss is set, the input component's scale is set back to 1 after the base
            // adaptation.
            if (!WeChatLoginController.useCss)
            {
                loginInputCom.scale = Vector2.one;
            }
        }

        /// <summary>
        /// After the base handling, shows or hides the highlight of whichever of the three known
        /// inputs changed focus; any other input gets only the base handling.
        /// </summary>
        protected override void HandleFouse(GObject prompt, GTextInput input, bool fouse)
        {
            base.HandleFouse(prompt, input, fouse);
            if (input == mInputPhone)
            {
                inputPhoneFocus.visible = fouse;
            }
            else if (input == mInputPassword)
            {
                inputPasswordFocus.visible = fouse;
            }
            else if (input == mInputVeryfyCode)
            {
                inputVerifyCodeFocus.visible = fouse;
            }
        }

        /// <summary>
        /// Stops pointer tracking until the next roll-over, moves the smoothed position back to the
        /// hotspot centre and returns every object to the position recorded at setup.
        /// </summary>
        private void ResetAnims()
        {
            enableTouchAnimation = false;
            cachedInputPos = hotspot.xy + hotspot.size * 0.5f;

            for (int i = 0; i < anims.Count; i++)
            {
                anims[i].Reset();
            }
        }

        /// <summary>
        /// Scales the anchor offset by the larger of the background's width/1920 and height/1080
        /// ratios, and applies that one ratio to both axes. Example: a 2400x1080 background gives
        /// ratios 1.25 and 1, so both axes use 1.25. The method then records each moving object
        /// with its factor; a negative factor moves that object against the pointer.
        /// </summary>
        private void SetupAnims(Vector2 anchorOriginOffset)
        {
            ViewComponent.MakeFullScreen();
            var bgLoader = ViewComponent.GetChild("bgLoader").asLoader;
            var xScale = bgLoader.width / 1920;
            var yScale = bgLoader.height / 1080;
            if (xScale > yScale)
            {
                yScale = xScale;
            }
            else
            {
                xScale = yScale;
            }
            var scale = new Vector2(xScale, yScale);
            anchor.xy = ViewComponent.size * 0.5f + anchorOriginOffset * scale;

            anims.Add(new AnimTarget(ViewComponent.GetChild("bgLoader"), -1, -100));
            anims.Add(new AnimTarget(ViewComponent.GetChild("anim_trophy"), 0.5f, -100));
            anims.Add(new AnimTarget(ViewComponent.GetChild("anim_arrow"), 1, -100));
            anims.Add(new AnimTarget(ViewComponent.GetChild("anim_console"), 3, -100));

            // The hand's rest x is 55 at view width 1440 or less, rising to 131 at 1920 or more,
            // and replaces its layout x.
            anims.Add(new AnimTarget(ViewComponent.GetChild("anim_hand"), 6, 55 + 76 * Mathf.Clamp01((ViewComponent.width - 1440) / 480)));
        }

        private void HandleUpdate()
        {
            // 如果是触屏会有莫名其妙的问题
            if (UnityEngine.Application.isMobilePlatform) return;
            var pos = FairyGUI.Stage.inst.touchPosition;
            // Moves objects only while the pointer is over the view and strictly inside the stage
            // bounds.
            if (anims.Count > 0 && enableTouchAnimation && pos.x > 0 && pos.y > 0 && pos.x < Stage.inst.width && pos.y < Stage.inst.height)
            {
                var objPos = hotspot.xy + hotspot.size * 0.5f;
                var localPosition = hotspot.GlobalToLocal(pos);
                // 平滑鼠标的位置
                cachedInputPos += localPosition - lastTouchPoint;

                // Keeps the smoothed position within the stage size.
                cachedInputPos.x = Mathf.Clamp(cachedInputPos.x, 0, Stage.inst.width);
                cachedInputPos.y = Mathf.Clamp(cachedInputPos.y, 0, Stage.inst.height);

                lastTouchPoint = localPosition;

                // Scales the offset to a 1920 by 1080 reference and then divides it by pixel ratio
                // * 100. Example: a 200 unit offset with GRoot width 1920 and pixel ratio 1
                // becomes 2, so an object with factor 3 targets 6 units from its rest point.
                var vec = new Vector2(1920f / GRoot.inst.width, 1080f / GRoot.inst.height);

                var currentPos = (cachedInputPos - objPos) * vec / (Stage.devicePixelRatio * 100);
                for (int i = 0; i < anims.Count; i++)
                {
                    var distance = anims[i].distance * currentPos;
                    var point = new Vector2(anims[i].point.x + distance.x, anims[i].point.y + distance.y);
                    // Each frame the object covers a fraction Time.deltaTime * 10 of the remaining
                    // distance to its target (about 0.17 at 60 fps), which makes the easing depend
                    // on frame time.
                    anims[i].obj.xy = Vector2.Lerp(anims[i].obj.xy, point, Time.deltaTime * 10);
                }
            }
        }
        private void OnRollOver(EventContext context)
        {
            enableTouchAnimation = true;
            // Records the entry position so the first tracked frame adds no jump to the smoothed
            // position.
            lastTouchPoint = hotspot.GlobalToLocal(Stage.inst.touchPosition);
        }

        private void OnRollOut(EventContext context)
        {
            enableTouchAnimation = false;
        }

        /// <summary>
        /// Asks the proxy to show the free course for the stored URL and reports the click only
        /// when that call returns true.
        /// </summary>
        private async void HandleFreeCourse()
        {
            Debug.Log($"HandleFreeCourse freeCourseUrl{freeCourseUrl}");

			var res = await mProxy.ExhibitFreeCourse(freeCourseUrl);
			if (res)
			{
				mProxy.TrackChanel("coding_major_getCoursePage_show", "clickBanner", freeCourseUrl);
			}
		}

		/// <summary>
		/// Moving object with its rest position and movement factor; an x above -100 replaces the
		/// rest x, and the default -100 keeps the layout x.
		/// </summary>
		private class AnimTarget
        {
            public GObject obj;
            public Vector2 point;
            public float distance;
            public AnimTarget(GObject obj, float distance, float x = -100)
            {
                this.obj = obj;
                this.distance = distance;
                point = obj.xy;
                if (x > -100)
                {
                    point.x = x;
                }
            }

            public void Reset()
            {
                obj.xy = point;
            }
        }



    }
}
