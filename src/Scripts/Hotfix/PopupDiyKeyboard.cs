/*
 * Shows an on-screen keyboard panel under a text input. It lifts the input's parent view so the
 * caret stays above the panel, and shrinks given objects by the panel height. OnRegister reads a
 * settings dictionary, picks the normal or cpp layout, plays its show transition and subscribes to
 * per-frame and capture events, and OnRemove undoes this. Refresh runs the two back to back with
 * _isRefresh set, so sizes and lift stay in place. Panel keys are written into the input field,
 * while a physical key, the system keyboard or a background click closes the panel.
 */
using System.Collections.Generic;
using FairyGUI;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
	/// <summary>
	/// Wraps the background object so taps on it either run OnClickAction (disabled) or are re-sent
	/// to whatever lies beneath it (enabled).
	/// </summary>
	class EventLayer
	{
		public const string TAG = "[PopupDiyKeyboardMediator]";

		private GObject _root;

		private bool _enabled;

		public System.Action OnClickAction;

		public EventLayer(GObject root)
		{
			_root = root;
			// Not focusable, so tapping the background does not move stage focus onto it.
			root.focusable = false;
			root.onClick.Add(OnClicked);
			root.onTouchBegin.Add(OnTouchBegin);
			root.onTouchMove.Add(OnTouchMove);
		}

		public void SetEnabled(bool enable)
		{
			_enabled = enable;
		}

		private void OnTouchBegin(EventContext context)
		{
			if (!_enabled)
				return;

			Debug.Log($"{TAG}OnTouchBegin");
			// Captures the touch so later move events keep reaching this layer even when the
			// finger leaves it.
			context.CaptureTouch();
		}

		private void OnTouchMove(EventContext context)
		{
			if (!_enabled)
				return;

			// Made untouchable for the hit test so the test finds the object beneath; a
			// non-draggable button there keeps its normal tap, so the layer is restored and
			// nothing is re-sent.
			_root.touchable = false;
			var target = Stage.inst.HitTest(Stage.inst.touchPosition, true);
			if (target != null && target.gOwner is GButton button && !button.draggable)
			{
				_root.touchable = true;
				return;
			}

			Debug.Log($"{TAG}OnTouchMove");
			// Otherwise the drag is handed over: input is reset and a press is faked at the same
			// point while the layer is untouchable, so it lands on the object below. Screen y
			// grows upward, hence height minus y; on a 1080-high screen, y 300 becomes 780.
			Stage.inst.ResetInputState();
			var touchPos = Stage.inst.touchPosition;
			touchPos.y = Screen.height - touchPos.y;
			Stage.inst.SetCustomInput(touchPos, true);
			// Stops this layer receiving the captured touch; touchability returns next frame,
			// after the faked press was handled.
			Stage.inst.RemoveTouchMonitor(_root);
			Timers.inst.CallLater(x => { _root.touchable = true; });
		}

		private void OnClicked(EventContext context)
		{
			Debug.Log($"{TAG}OnClicked, touchable={_root.touchable}, double={context.inputEvent.isDoubleClick}");
			// Disabled layer: a click only runs OnClickAction, which the mediator sets to Hide.
			if (!_enabled)
			{
				OnClickAction?.Invoke();
				return;
			}

			// Enabled: the click is replayed on the object below as a faked press now and a faked
			// release next frame, and a focusable target is announced so custom focus can start on
			// it.
			Stage.inst.ResetInputState();
			_root.touchable = false;
			var touchPos = Stage.inst.touchPosition;
			touchPos.y = Screen.height - touchPos.y;
			Stage.inst.SetCustomInput(touchPos, true);

			var touchTarget = Stage.inst.touchTarget;
			if (touchTarget != null && touchTarget.focusable)
			{
				VeryFacade.Instance.SendNotificationImmediately("EVT_DIY_KEYBOARD_START_CUSTOMFOCUS", touchTarget);
			}
			Timers.inst.CallLater(x =>
			{
				Stage.inst.SetCustomInput(touchPos, false, true);
				_root.touchable = true;
			});
		}
	}

	[View("PopupDiyKeyboard.Main")]
	public class PopupDiyKeyboardMediator : VeryMediator
	{
		public static readonly string NAME = "PopupDiyKeyboardMediator";
		/// <summary>
		/// True from OnRegister until OnRemove.
		/// </summary>
		public static bool Visible = false;

		override public string MediatorName { get { return NAME; } }

		PopupWindow Window { get { return this.ViewComponent as PopupWindow; } }
		
		/// <summary>
		/// Keeps an object's size from before shrinking so it can be restored. Only the GObject
		/// constructor sets obj; entries built from an EmbeddedBrowser leave obj null, and
		/// ResizeBrowsers skips them.
		/// </summary>
		private class BrowserSize
		{
			public EmbeddedBrowser browser;
			public GObject obj;
			public float width;
			public float height;
			
			public BrowserSize(EmbeddedBrowser browser, float width, float height)
			{
				this.browser = browser;
				this.width = width;
				this.height = height;
			}
			
			public BrowserSize(GObject browser, float width, float height)
			{
				this.obj = browser;
				this.width = width;
				this.height = height;
			}
		}

		private CommonQuickInput _quickInput1;
		private CommonQuickInput _quickInput2;
		private GComponent _quickInputView1;
		private GComponent _quickInputView2;
		private GComponent _inputParentView;
		private GTextInput _inputField;
		private Vector3 _inputParentViewOrigin;
		private Vector2 _inputParentViewLast;
		private bool _lockEnglish;
		private bool _enableNewline;
		private Controller _themeCtrl;
		private EventLayer _eventLayer;
		private List<BrowserSize> _resizeBrowsers = new List<BrowserSize>();
		private bool _isRefresh;
		private bool _isCapture;
		private GComponent _bottomRef;
		private float _bottomRefOffset;

		public override void OnCreate()
		{
			HotLog.LogTrack(MediatorName, "OnCreate");

			Window.onShowAnimation = pop =>
			{
			};
			
			Window.bringToFontOnClick = false;
			this.ViewComponent.MakeFullScreen();
			_quickInputView1 = Window.contentPane.GetChild("quickInput1").asCom;
			_quickInput1 = new CommonQuickInput(_quickInputView1);
			_quickInputView2 = Window.contentPane.GetChild("quickInput2").asCom;
			_quickInput2 = new CommonQuickInput(_quickInputView2);
			_themeCtrl = Window.contentPane.GetController("theme");
			// A background click with the layer disabled closes the panel.
			_eventLayer = new EventLayer(Window.contentPane.GetChild("bg"));
			_eventLayer.OnClickAction = () => { Hide(); };
			
			InitBtnClose(_quickInputView1);
			InitBtnClose(_quickInputView2);
		}

		private void InitBtnClose(GComponent quickInputView)
		{
			var closeBtn = quickInputView.GetChild("btn_close");
			// Cleared first so a repeated call does not attach a second Hide handler.
			closeBtn.onClick.Clear();
			closeBtn.onClick.Add(() =>
			{
				Hide();
			});
		}
		
		/// <summary>
		/// Recurses through child components; asCom is null for non-component children, which ends
		/// that branch.
		/// </summary>
		void SetFocusable(GComponent gCom, bool focusable)
		{
			if (gCom == null)
				return;
			
			gCom.focusable = focusable;
			var children = gCom.GetChildren();
			foreach (var child in children)
			{
				SetFocusable(child.asCom, focusable);
			}
		}

		/// <summary>
		/// args[0]:Dictionry
		/// key:moveUpView moved up view when keyboard show
		/// key:inputBox input textfield, cursor will show in the field
		/// key:browser browser will be resized when keyboard show
		/// key:theme 'normal' or 'cpp'
		/// </summary>
		/// <param name="args">args[0]:Dictionry</param>
		public override void OnRegister(params object[] args)
		{
			HotLog.LogTrack(MediatorName, "OnRegister");
			base.OnRegister(args);
			
			PopupDiyKeyboardMediator.Visible = true;
			// Per-frame checks start here; Hide and HideFromKeyDown unsubscribe first so the
			// checks stop during the closing animation.
			AppModule.onUpdate += OnUpdate;
			
			_enableNewline = false;
			_lockEnglish = false;
			_bottomRef = null;
			_bottomRefOffset = 0;
			_eventLayer.SetEnabled(false);
			UIUtil.OnBeginCapture += HandleBeginCapture;
			UIUtil.OnEndCapture += HandleEndCapture;

			HotLog.Debug($"{NAME}OnRegister refresh={_isRefresh}, browsers={_resizeBrowsers.Count}");
			var theme = "normal";
			// args[0] must be a Dictionary<string, object>. Each key is optional, but later steps
			// dereference moveUpView and inputBox, so they must be given here or remain from an
			// earlier registration.
			var args0 = (Dictionary<string, object>)args[0];
			if (args0.ContainsKey("moveUpView")) _inputParentView = (GComponent)args0["moveUpView"];
			if (args0.ContainsKey("inputBox")) _inputField = (GTextInput)args0["inputBox"];
			if (args0.ContainsKey("lockEngligh")) _lockEnglish = (bool)args0["lockEngligh"];
			if (args0.ContainsKey("enableNewline")) _enableNewline = (bool)args0["enableNewline"];
			if (args0.ContainsKey("enableEventLayer")) _eventLayer.SetEnabled((bool)args0["enableEventLayer"]);
			if (args0.ContainsKey("bottomRef")) _bottomRef = (GComponent)args0["bottomRef"];
			if (args0.ContainsKey("bottomRefOffset")) _bottomRefOffset = (float)args0["bottomRefOffset"];

			if (args0.ContainsKey("browsers"))
			{
				var browsers = (EmbeddedBrowser[])args0["browsers"];
				if (browsers != null)
				{
					foreach (var browser in browsers)
					{
						var size = new BrowserSize(browser, browser.Img.width, browser.Img.height);
						_resizeBrowsers.Add(size);
					}
				}
			}
			
			if (args0.ContainsKey("objects"))
			{
				var objs = (GObject[])args0["objects"];
				if (objs != null)
				{
					foreach (var o in objs)
					{
						// The list is not cleared on Refresh, so an object already tracked is
						// skipped rather than added twice, keeping its original size.
						if (_resizeBrowsers.Exists(b => b.obj == o))
							continue;
						var size = new BrowserSize(o, o.width, o.height);
						_resizeBrowsers.Add(size);
					}
				}
			}

			if (args0.ContainsKey("theme"))
			{
				theme = (string)args0["theme"];
			}

			// Any theme other than cpp, including a missing one, selects normal.
			_themeCtrl.SetSelectedPage(theme == "cpp" ? "cpp" : "normal");
			var isCppLayout = _themeCtrl.selectedPage == "cpp";
			GComponent quickInputView = isCppLayout ? _quickInputView2 : _quickInputView1;
			var quickInput = isCppLayout ? _quickInput2 : _quickInput1;
			quickInputView.visible = true;

			quickInput.DiyInsertEvent = OnDiyKeybaordKeyDown;
			SetFocusable(quickInputView, false);
			// Origin is taken before any lift so OnRemove, Hide and the line-count handler can
			// return the parent to it.
			_inputParentViewOrigin = ((GObject)_inputParentView).position;
			quickInput.InitOnRegister(null, false, _lockEnglish, false);
			quickInput.OpenDiyKeyBoardView();

			var showAnim = isCppLayout ? "show2" : "show1";
			// First show: animate in, lift the input once the animation ends, and shrink each
			// tracked object by the panel height; 800 tall with a 300 panel becomes 500.
			if (!_isRefresh)
			{
				Window.contentPane.GetTransition(showAnim).Play(() =>
				{
					BringInputToView(quickInputView);
				});
				ResizeBrowsers((int)quickInputView.height);
			}
			else
			{
				var tween = Window.contentPane.GetTransition(showAnim);
				// On refresh the transition plays from its end to its end, jumping straight to the
				// shown state, and the parent goes back to the lift stored by BringInputToView.
				tween.Play(1, 0, tween.totalDuration, tween.totalDuration, null);
				((GObject)_inputParentView).position = _inputParentViewLast;

				//位置固定下来后,检测输入框是否被遮挡
				var quickInputPos = quickInputView.LocalToRoot(Vector2.zero, GRoot.inst);
				OnInputBoxMoveUp(quickInputPos.y);
			}

			UIPopup.OnPopupShow += HandlePopupShow;

			quickInput.AddSensorOpenKeyBoard("fillinBlank");

			// 只有在启用新行功能时才监听输入框内容变化
			if (_enableNewline)
			{
				// Line counting starts from the current text, so only later changes trigger a
				// re-lift.
				_inputField.onChanged.Add(OnInputFieldChanged);
				_previousLineCount = _inputField.inputTextField.textField.lines.Count;
			}
		}

		public void Refresh(params object[] args)
		{
			// The flag makes OnRemove keep tracked sizes and skip the closed notification, and
			// makes OnRegister skip the animation. Errors are only logged, and the flag is cleared
			// either way.
			_isRefresh = true;
			try
			{
				OnRemove();
				OnRegister(args);
			}
			catch (System.Exception ex)
			{
				HotLog.Debug($"{NAME}Refresh error={ex}");
			}
			_isRefresh = false;
		}
		
		private void OnUpdate()
		{
			CheckSystemKeyboard();
			CheckKeyboard();
		}

		private void CheckSystemKeyboard()
		{
			if (TouchScreenKeyboard.visible)
			{
				Hide();
				return;
			}
		}

		private bool IsMousePressed()
		{
			return Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2);
		}
		
		private void CheckKeyboard()
		{
			// 当输入法拼接未上屏的文字，物理键盘会产生输入事件。
			// 当鼠标按下时，即点击UI部分，应当防止物理键盘产生影响
			if (Input.anyKeyDown && !IsMousePressed())
			{
				HideFromKeyDown();
				return;
			}
		}
		
		private void ResizeBrowsers(int inputHeight)
		{
			// Height is the stored original minus inputHeight, so 0 restores the original size.
			foreach (var bs in _resizeBrowsers)
			{
				bs.obj?.SetSize(bs.width, bs.height - inputHeight);
			}
		}

		private void BringInputToView(GComponent quickInputView)
		{
			// Both points are global, with y growing downward: the panel's top edge and the spot
			// that must stay visible.
			var quickInputPos = quickInputView.LocalToGlobal(Vector2.zero);
			Vector3 caretPos;
			if (_bottomRef != null)
			{
				// A bottom reference, when given, replaces the caret: the target is its bottom
				// edge plus the offset.
				caretPos = _bottomRef.LocalToGlobal(new Vector2(0,_bottomRef.height + _bottomRefOffset));
			}
			else
			{
				DisplayObject caret = null;
				var caretChildren = _inputField.inputTextField.GetChildren();
				foreach (var child in caretChildren)
				{
					if (child.gameObject.name == "Caret")
					{
						caret = child;
						break;
					}
				}
				
				// The caret is found by its GameObject name; the target lies below it by the font
				// size plus 30.
				var caretInTextField = caret.position + new Vector3(0, _inputField.textFormat.size + 30);
				caretPos = _inputField.LocalToGlobal(caretInTextField);
			}
			
			// Lift only when the target is at or below the panel top; with the panel top at 600
			// and the target at 700 in parent space, the parent moves up by 100.
			if (quickInputPos.y <= caretPos.y)
			{
				var fitTop = _inputParentView.GlobalToLocal(quickInputPos);
				var caretPosInParent = _inputParentView.GlobalToLocal(caretPos);
				_inputParentView.y += (fitTop.y - caretPosInParent.y);
			}

			// Kept so Refresh can restore this lift without recomputing it.
			_inputParentViewLast = _inputParentView.position;

			//位置固定下来后,检测输入框是否被遮挡
			var quickInputPosRoot = quickInputView.LocalToRoot(Vector2.zero, GRoot.inst);
			OnInputBoxMoveUp(quickInputPosRoot.y);
		}

		private void OnInputBoxMoveUp(float quickInputPosY)
		{
			var data = new Dictionary<string, object>();
			data.Add("inputBox", _inputField);
			data.Add("rootHeight", quickInputPosY);
			// Tells listeners which input is shown and where the panel's top is in root
			// coordinates, so they can check the input is not covered.
			this.SendNotification("EVT_BRING_INPUT_BOX_TO_VIEW", data);
		}

		public override void OnRemove()
		{
			HotLog.LogTrack(MediatorName, "OnRemove");
			HotLog.Debug($"{NAME}OnRemove refresh={_isRefresh}, browsers={_resizeBrowsers.Count}");
			base.OnRemove();
			
			PopupDiyKeyboardMediator.Visible = false;
			UIUtil.OnBeginCapture -= HandleBeginCapture;
			UIUtil.OnEndCapture -= HandleEndCapture;
			AppModule.onUpdate -= OnUpdate;
			UIPopup.OnPopupShow -= HandlePopupShow;

			// Only a real close restores sizes, forgets tracked objects and announces the close; a
			// refresh keeps them for the following OnRegister.
			if (!_isRefresh)
			{
				ResizeBrowsers(0);
				_resizeBrowsers.Clear();
				SendNotification("EVT_DIY_KEYBOARD_CLOSED");
			}
			if (_inputParentView != null) _inputParentView.position = _inputParentViewOrigin;

			_inputField.onChanged.Remove(OnInputFieldChanged);
			_previousLineCount = 0;
		}

		static readonly string[] notificationInterests = new string[]{"EVT_CLOSE_POPUP_DIY_KEY_BOARD"};
		override public string[] ListNotificationInterests()
		{
			return notificationInterests;
		}

		override public void HandleNotification(INotification notification)
		{
			string notifyName = notification.Name;
			switch (notifyName)
			{
				case "EVT_CLOSE_POPUP_DIY_KEY_BOARD":
				{
					HideAfterBrowserCapture();
					break;
				}
				default:
					break;
			}
		}

		private void HandlePopupShow(UIPopup popup, bool isShow)
		{
		}

		/// <summary>
		/// Both branches end in Hide.
		/// </summary>
		private async void HideAfterBrowserCapture()
		{
			if (GlobalDefine.ReplacePBWebview)
			{
				Hide();
				return;
			}
			Hide();
		}

		public void Hide()
		{
			// Clears stage focus, stops per-frame checks and reverses the current layout's show
			// transition, hiding the window when it ends; the parent returns to its origin at
			// once.
			Stage.inst.focus = null;
			AppModule.onUpdate -= OnUpdate;
			var showAnim = _themeCtrl.selectedPage == "cpp" ? "show2" : "show1";
			Window.contentPane.GetTransition(showAnim).PlayReverse(() => { Window.Hide(); });
			_inputParentView.position = _inputParentViewOrigin;
		}

		private async void HideFromKeyDown()
		{
			// Same as Hide, except stage focus is left as it is.
			AppModule.onUpdate -= OnUpdate;
			var showAnim = _themeCtrl.selectedPage == "cpp" ? "show2" : "show1";
			Window.contentPane.GetTransition(showAnim).PlayReverse(() => { Window.Hide(); });
			_inputParentView.position = _inputParentViewOrigin;
		}
		
		private void OnDiyKeybaordKeyDown(InputAreaType inputAreaType, string key, string funcName)
		{
			// Focus is requested first so the edits below act on this field.
			_inputField.RequestFocus();
			// With a selection, every key replaces it; commands 1 to 4 are space, enter, delete
			// and a four-space indent, and enter hides the panel unless newlines are enabled.
			if (_inputField.inputTextField.selectionEndIndex >
			    _inputField.inputTextField.selectionBeginIndex)
			{
				if (funcName != "ExecCommand")
				{
					_inputField.ReplaceSelection(key);
				}
				else
				{
					switch (key)
					{
						case "1": //空格
							_inputField.ReplaceSelection(" ");
							break;
						case "2": //回车
							if (_enableNewline)
							{
								_inputField.ReplaceSelection("\n");
								_inputField.inputTextField.DispatchEvent("onChanged", null);
							}
							else
							{
								Hide();
							}
							break;
						case "3": //删除
							_inputField.ReplaceSelection("");
							_inputField.inputTextField.DispatchEvent("onChanged", null);
							break;
						case "4": //缩进
							_inputField.ReplaceSelection("    ");
							break;
						default:
							_inputField.ReplaceSelection(key);
							break;
					}
				}
			}
			else
			{
				// Without a selection, plain keys are spliced in at the caret, which moves past
				// them; onChanged is dispatched by hand so OnInputFieldChanged and other listeners
				// see the edit.
				var pos = _inputField.caretPosition;
				var leftStr = _inputField.text.Substring(0, pos);
				var rightStr = _inputField.text.Substring(pos);
				if (funcName != "ExecCommand")
				{
					_inputField.text = leftStr + key + rightStr;
					_inputField.caretPosition = pos + key.Length;
					_inputField.inputTextField.DispatchEvent("onChanged", null);
				}
				else
				{
					switch (key)
					{
						case "1": //空格
							_inputField.ReplaceSelection(" ");
							break;
						case "2": //回车
							if (_enableNewline)
							{
								_inputField.ReplaceSelection("\n");
								_inputField.inputTextField.DispatchEvent("onChanged", null);
							}
							else
							{
								Hide();
							}
							break;
						case "3": //删除
							// Delete acts as backspace and does nothing at the start: text abc
							// with caret 2 becomes ac with caret 1.
							if (leftStr.Length > 0)
							{
								_inputField.text = leftStr.Substring(0, leftStr.Length - 1) + rightStr;
								_inputField.caretPosition = pos - 1;
							}

							_inputField.inputTextField.DispatchEvent("onChanged", null);
							break;
						case "4": //缩进
							_inputField.ReplaceSelection("    ");
							break;
						default:
							_inputField.text = leftStr + key + rightStr;
							_inputField.caretPosition = pos + key.Length;
							_inputField.inputTextField.DispatchEvent("onChanged", null);
							break;
					}
				}
			}
		}

		private void HandleBeginCapture()
		{
			// Capture start and end only toggle _isCapture, and do nothing when ReplacePBWebview
			// is set.
			if (GlobalDefine.ReplacePBWebview)
			{
				return;
			}
			HotLog.Debug($"{NAME}HandleBeginCapture frame={Time.frameCount}");
			_isCapture = true;
		}

		private void HandleEndCapture()
		{
			if (GlobalDefine.ReplacePBWebview)
			{
				return;
			}
			HotLog.Debug($"{NAME}HandleEndCapture frame={Time.frameCount}");
			_isCapture = false;
		}
		
		private int _previousLineCount = 0;
		
		/// <summary>
		/// 处理输入框内容变化
		/// </summary>
		private async void OnInputFieldChanged()
		{
			// Re-lifting only when the line count changes avoids moving the view on every typed
			// character.
			int currentLineCount = _inputField.inputTextField.textField.lines.Count;

			// 只有在行数发生变化时才处理
			if (currentLineCount == _previousLineCount)
				return;
			
			_previousLineCount = currentLineCount;
			await VeryFS.Utilities.Async.FSTask.Delay(100);
			
			// After the delay the parent goes back to its origin first, so BringInputToView
			// measures from the unlifted position and the lift can shrink as well as grow.
			_inputParentView.position = _inputParentViewOrigin;
			var isCpp = _themeCtrl.selectedPage == "cpp";
			GComponent quickInputView = isCpp ? _quickInputView2 : _quickInputView1;
			BringInputToView(quickInputView);
		}
	}
}
