/*
 * Runs an on-screen coding keyboard panel for a code editor that is hosted in an embedded browser.
 * The panel has two parts: a list of quick-insert code snippets built from templates, and a custom
 * keyboard with English letters, pinyin candidate selection and symbol pages. Every key press goes
 * through QuickInsertCode or DiyInsertCode. These send the text, Base64-encoded when the target is
 * the IDE, to the browser, the terminal or a controller-owned input area chosen by
 * KeyboardInputAreaType, and then raise DiyInsertEvent. InitOnCreate, InitDiyKeyOnCreate and
 * InitLowAgeOnCreate bind widgets and handlers once; InitOnRegister resets state for each session
 * and fills the snippet lists, and OnRemove removes the global filter that InitOnRegister adds.
 * Showing or hiding the panel goes through CheckIdeSize, which resizes the webview and tells the
 * page through JavaScript calls; a second, low-age layout has its own snippet list, description
 * popups with downloaded images, and mirror buttons.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using FairyGUI;
using Scripts.Application;
using Scripts.Tool;
using SensorsAnalytics;
using UnityEngine;
using UnityEngine.EventSystems;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;


namespace Scripts.Hotfix
{
    /// <summary>
    /// Abstract base that holds the widget references, the keyboard mode flags and the pinyin
    /// buffer that the handlers below share; subclasses override the virtual show, close, theme and
    /// layout methods and supply diyKeyboard before the keyboard is initialised.
    /// </summary>
    public abstract class CodeCommonQuickInput
    {
        public VeryFS.Framework.Runtime.EmbeddedBrowser _ideBrowser;
        /// <summary>
        /// Set to true by InitOnRegister only when it receives a non-empty template list, and to
        /// false otherwise.
        /// </summary>
        protected bool hasQuickInputWords = false;
        protected GComponent quickInputView;
        public GComponent QuickInputView {
            get => quickInputView;
        }
        protected GComponent _rootView;
        /// <summary>
        /// While true, the language button plays its LangPop transition instead of switching
        /// languages, and OnChangeKeyboardType ignores requests.
        /// </summary>
        protected bool lockEnglish = false;
        protected bool needPlayDravilixKeyboardTip = false;
        public GComponent diyKeyboard;
        protected GButton _rootBtnQuickInput;
        public GButton RootBtnQuickInput { get => _rootBtnQuickInput; }
        public GImage IdeWebviewCom;
        protected GList moreList;
        protected GList headEnList;
        protected GList headCnList;
        protected GTextInput pinyuInputText;
        protected GGroup rowCn;
        protected GGroup groupBtns;
        protected GComponent moreSymbols;
        protected GGroup rowEn;
        protected GGraph lLine;
        protected GGraph rLine;
        protected GButton btnMore;

        private GButton btnLang;
        protected string FairyAssetAddrPre =  "ui://PythonIDE/";
        /// <summary>
        /// Polled by CheckBlurCloseQuickInput; opening the panel and starting or ending a capture
        /// all clear it, so a pending close request from before those events is dropped.
        /// </summary>
        protected bool needBlurCloseQuickInput = false;
        /// <summary>
        /// Frame number that CheckBlurCloseQuickInput compares with Time.frameCount; the panel
        /// closes only when the difference is more than 15 frames.
        /// </summary>
        protected int lastBlurFrame = 0;
        /// <summary>
        /// True between HookBeginCapture and HookEndCapture; while set, CheckBlurCloseQuickInput
        /// does not close the panel.
        /// </summary>
        protected bool inCapture = false;
        protected int lastSysKeyboardHeight = 0;
        protected GComponent quickCodeDesc;
        /// <summary>
        /// True only while the app is in the IDE guide and a guide step is active; the snippet
        /// click handlers use this to check that the click matches the current step.
        /// </summary>
        public bool IsGuiding
        {
            get
            {
                // AppProxy is looked up once and cached in _appProxy, which OnEditorFocus shares.
                if (_appProxy == null)
                {
                    _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                }

                return _appProxy.curGuideType == GeneGuideType.IDE && curGuideStep != GeneGuideStep.GeneGuideStepType.None;
            }
        }

        /// <summary>
        /// Active guide step; the constructor and AddQuickInputCodeItem reset it to None, and
        /// snippet clicks compare it against ClickKeyboard1 to ClickKeyboard3.
        /// </summary>
        public GeneGuideStep.GeneGuideStepType curGuideStep = GeneGuideStep.GeneGuideStepType.None;
        /// <summary>
        /// Counts snippet clicks since the last OnRemove, which resets it to zero.
        /// </summary>
        public int shortcutkeyClickCount = 0;

        private AppProxy _appProxy;
        protected bool hasRegistered = false;
           public CodeCommonTerminal CodeTerminal;
        public string SetEditorStatusFuncName = "SetEditorStatus";
        protected bool isSoft = true;

        /// <summary>
        /// Lowercase letters typed in Chinese mode and not yet committed; DiyInsertCode empties it
        /// whenever it is called with UpdateHead set.
        /// </summary>
        protected string pinyuInput;
        /// <summary>
        /// Remembers whether Chinese mode was active when Shift switched to uppercase, so that
        /// returning to lowercase can restore it.
        /// </summary>
        protected bool needBackCn;
        /// <summary>
        /// Incremented by every QuickInsertCode call and reset to zero by InitOnRegister.
        /// </summary>
        public int QuickInputUseTimes;

        protected ICodeIdeMediator _codeCommonMediator;
        protected ICodeIdeViewController _codeIdeCommonViewController;
        protected ScratchViewController _hardwareCodeViewController;
        protected string theme = "light";
        /// <summary>
        /// Requires btnLang, which InitDiyKeyOnCreate binds; the "suoding" controller page mirrors
        /// the flag as "true" or "false".
        /// </summary>
        public void LockEnglishMode(bool lockCh)
        {
            lockEnglish = lockCh;
            btnLang.GetController("suoding").SetSelectedPage(lockEnglish ? "true" : "false");
        }


        /// <summary>
        /// Unshrunk webview size and position; CheckIdeSize restores them when the panel hides and
        /// uses the height and Y as the base for shrinking when it shows.
        /// </summary>
        public float webImageDefaultHeight = 0;
        public float webImageDefaultWidth = 0;

        public float webImageDefaultY = 0;

        /// <summary>
        /// Chooses between the custom keyboard (true) and the system keyboard (false);
        /// InitOnRegister sets it to false and OnChangeKeyboardType changes it.
        /// </summary>
        public bool useDiyKeyboard = true;
        public bool useQuickInputDefault = false;
        public bool showDiyKeyboard = false;

        public bool useLowAgeUI;
        public bool enableMobileComment = false;
        public bool defaultMobileComment = false;
        public bool bulkDeleteEnabled = false;

        /// <summary>
        /// True only when the system keyboard is in use and the panel is hidden; mediators are told
        /// this value after each show or close.
        /// </summary>
        public bool FairyGUIKeyboardInput
        {
            get
            {
                return !useDiyKeyboard && !quickInputView.visible;
            }
        }

        public bool IsShown
        {
            get => quickInputView.visible;
        }

        public float QuickInputHeight { get => quickInputView.height; }

        public bool HasFocus { get => quickInputView.focused; }

        /// <summary>
        /// isEn selects English letters or pinyin buffering; isLower tracks the case shown on the
        /// letter keys.
        /// </summary>
        protected bool isEn = true;
        protected bool isLower = true;
        protected bool IdeWebInFoucs = false;

        /// <summary>
        /// Decides where inserted text goes; focus handlers switch it to Stage or Answer and set it
        /// back to IDE when those fields lose focus.
        /// </summary>
        public InputAreaType KeyboardInputAreaType = InputAreaType.IDE;
        protected float lastBtnRunClickTime = 0; // 上次进行运行的时间
        /// <summary>
        /// Receives the area, the text as sent (Base64 for the IDE when encoding is on) and the
        /// JavaScript or command function name after each insert.
        /// </summary>
        public Action<InputAreaType, string, string> DiyInsertEvent;//当前输入法插入了代码

        /// <summary>
        /// Needs rootView to contain a child named "quickInput", because it is read immediately and
        /// the later members dereference it.
        /// </summary>
        public CodeCommonQuickInput(ICodeIdeViewController ideSoftIdeViewController, ScratchViewController ideViewController, GComponent rootView, GImage _ideWebviewCom, ICodeIdeMediator mediator)
        {
            _codeIdeCommonViewController = ideSoftIdeViewController;
            _hardwareCodeViewController = ideViewController;
            _rootView = rootView;
            IdeWebviewCom = _ideWebviewCom;

            _codeCommonMediator = mediator;
            quickInputView = rootView.GetChild("quickInput").asCom;
            curGuideStep = GeneGuideStep.GeneGuideStepType.None;
        }

        public CodeCommonQuickInput()
        {
        }

        /// <summary>
        /// Plays the "blink" transition on each snippet button inside each grouped list of the
        /// "words" list; title rows, which have no "list" child, are skipped.
        /// </summary>
        public void PlayBlink()
        {
            var words = quickInputView.GetChild("words").asList;
            for (int i = 0; i < words.numItems; i++)
            {
                GComponent item = words.GetChildAt(i).asCom;
                GObject listGet = item.GetChild("list");
                if (listGet != null)
                {
                    GList list = listGet.asList;
                    for (int j = 0; j < list.numItems; j++)
                    {
                        var transition = list.GetChildAt(j).asCom.GetTransition("blink");
                        if (transition != null)
                        {
                            transition.Play();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the theme page to each themed widget: the snippet lists, 10 candidate keys, 12
        /// symbol keys, 26 letter keys, 10 digit keys, the function keys, candidate rows of 13
        /// buttons, symbol rows of 24, the header lists and the 24 extra symbols. diyKeyboard and
        /// the lists bound by InitDiyKeyOnCreate must exist first.
        /// </summary>
        public virtual void SetTheme(string _theme)
        {
            theme = _theme;
            quickInputView.GetController("theme").SetSelectedPage(theme);
            var words = quickInputView.GetChild("words").asList;
            if (words.scrollPane != null)
            {
                var vtScrollBar = words.scrollPane.vtScrollBar;
                vtScrollBar.GetController("theme").SetSelectedPage(theme);
            }

            // Grouped entries theme each child button; title rows have no "list" child and theme
            // themselves.
            for (int i= 0; i < words.numItems; i++)
            {
                GComponent item = words.GetChildAt(i).asCom;
                GObject listGet = item.GetChild("list");
                if (listGet != null)
                {
                    GList list = listGet.asList;
                    for (int j = 0; j < list.numItems; j++)
                    {
                        var codeItem = list.GetChildAt(j).asCom;
                        codeItem.GetController("theme").SetSelectedPage(theme);
                    }
                }
                else
                {
                    item.GetController("theme").SetSelectedPage(theme);
                }
            }

            quickInputView.GetChild("btn_del").asCom.GetController("theme").SetSelectedPage(theme);
            quickInputView.GetChild("btn_space").asCom.GetController("theme").SetSelectedPage(theme);
            quickInputView.GetChild("btn_enter").asCom.GetController("theme").SetSelectedPage(theme);
            SetLowAgeTheme(theme);

            diyKeyboard.GetController("theme").SetSelectedPage(theme);
            for (int i = 0; i < 10; i++)
            {
                diyKeyboard.GetChild("btn_hanzi" + (i + 1)).asCom.GetController("theme").SetSelectedPage(theme);
            }

            for (int i = 0; i < 12; i++)
            {
                diyKeyboard.GetChild("btn_symbol" + (i + 1)).asCom.GetController("theme").SetSelectedPage(theme);
            }

            // Adding i to 'A' produces the names btn_keyA to btn_keyZ.
            for (int i = 0; i < 26; i++)
            {
                diyKeyboard.GetChild("btn_key" + (char)('A' + i)).asCom.GetController("theme").SetSelectedPage(theme);
            }

            for (int i = 0; i < 10; i++)
            {
                diyKeyboard.GetChild("btn_num" + i).asCom.GetController("theme").SetSelectedPage(theme);
            }

            diyKeyboard.GetChild("btnShift").asCom.GetController("theme").SetSelectedPage(theme);
            diyKeyboard.GetChild("btnLang").asCom.GetController("theme").SetSelectedPage(theme);
            diyKeyboard.GetChild("btnSpace").asCom.GetController("theme").SetSelectedPage(theme);
            diyKeyboard.GetChild("btnTab").asCom.GetController("theme").SetSelectedPage(theme);
            diyKeyboard.GetChild("btnDel").asCom.GetController("theme").SetSelectedPage(theme);
            diyKeyboard.GetChild("btnEnter").asCom.GetController("theme").SetSelectedPage(theme);
            diyKeyboard.GetChild("btnMore").asCom.GetController("theme").SetSelectedPage(theme);

            // A candidate row is recognised by btn_char1 and has 13 buttons; a symbol row is
            // recognised by btn_symbol1 and has 24.
            for (int i = 0; i < moreList.numItems; i++)
            {
                var item = moreList.GetChildAt(i).asCom;
                item.GetController("theme").SetSelectedPage(theme);
                var btn_char1 = item.GetChild("btn_char1");//上方的中英文候选栏
                if(btn_char1 != null)
                {
                    for (int j = 0; j < 13; j++)
                    {
                        item.GetChild("btn_char" + (j + 1)).asCom.GetController("theme").SetSelectedPage(theme);
                    }
                }else
                {
                    var btn_symbol1 = item.GetChild("btn_symbol1");
                    if(btn_symbol1 != null)
                    {
                        for (int j = 0; j < 24; j++)
                        {
                            item.GetChild("btn_symbol" + (j + 1)).asCom.GetController("theme").SetSelectedPage(theme);
                        }
                    }
                }
            }

            for (int i = 0; i < headEnList.numItems; i++)
            {
                var item = headEnList.GetChildAt(i).asButton;
                item.GetController("theme").SetSelectedPage(theme);
            }

            for (int i = 0; i < headCnList.numItems; i++)
            {
                var item = headCnList.GetChildAt(i).asButton;
                item.GetController("theme").SetSelectedPage(theme);
            }

            for (int i = 0; i < 24; i++)
            {
                var item = moreSymbols.GetChild("btn_symbol" + (i + 1)).asButton;
                item.GetController("theme").SetSelectedPage(theme);
            }
        }

        /// <summary>
        /// Keeps the editor's focus state in step with the panel's own FairyGUI focus.
        /// </summary>
        protected void OnQuickInputEvent()
        {
            quickInputView.onFocusIn.Add(() =>
            {
                SetIdeFocused(true);
            });
            quickInputView.onFocusOut.Add(() =>
            {
                SetIdeFocused(false);
            });
        }


        /// <summary>
        /// Opens the panel on the snippet page rather than on the custom keyboard, scrolled to the
        /// top. Any open chat view is closed first, and the call returns early while a C++ stage is
        /// still loading.
        /// </summary>
        public virtual void OnClickRootBtnQuickInput()
        {
            if (IsIdeNotReady()) return;

            if (IMMainView.IMViewOpen)
            {
                VeryFacade.Instance.SendNotification("CLOSE_IM_VIEW");
            }
            
            quickInputView.visible = true;
            needBlurCloseQuickInput = false;
            _codeIdeCommonViewController?.StageView?.SetUseQuickInput(true);
            _codeCommonMediator?.UpdateFairyGUIKeyboardInput(FairyGUIKeyboardInput);

            // The "showDiy" page "false" shows the snippet list; showDiyKeyboard is kept in step
            // so that GetQuickInputOpenType and UpdateQuickViewWidth see the same state.
            quickInputView.GetController("showDiy").SetSelectedPage("false");
            showDiyKeyboard = false;
            quickInputView.GetChild("words").asList.scrollPane.ScrollTop();
            UpdateQuickInputKeyboardBtn();
            CloseDiyMoreView();
            // Called after visible is set, because CheckIdeSize chooses between shrinking and
            // restoring the webview from quickInputView.visible.
            CheckIdeSize();
            CallIDEJsCode("QuickInputShow", "");
        }

        protected virtual void InitOnCreate()
        {
            quickInputView = _rootView.GetChild("quickInput").asCom;
            InitLowAgeOnCreate();
        }

        protected void InitShowQuickInputKeyboardBtn()
        {
            quickInputView.GetController("showKeyboard").SetSelectedPage("false");
        }


        
        protected void UpdateQuickInputKeyboardBtn()
        {
            quickInputView.GetController("showKeyboard").SetSelectedPage("false");
        }
        /// <summary>
        /// Hides the panel and restores the webview through CheckIdeSize; with needBlur, focus is
        /// handed back to the code view.
        /// </summary>
        public virtual void CloseQuickInputView(bool needBlur = true)
        {
            quickInputView.visible = false;
            _codeIdeCommonViewController?.StageView?.SetUseQuickInput(false);
            // FairyGUIKeyboardInput is read after visible is cleared, so mediators receive the
            // post-close value.
            _codeCommonMediator?.UpdateFairyGUIKeyboardInput(FairyGUIKeyboardInput);
            CheckIdeSize();
            if (needBlur)
            {
                _codeIdeCommonViewController?.SetCodeViewFocus();
            }
        }

        /// <summary>
        /// Fires "button.clicked" only when RuleProxy exists and reports that it has loaded.
        /// </summary>
        protected void FireRuleButtonClicked() 
        {
            RuleProxy ruleProxy = VeryFacade.Instance.RetrieveProxy("RuleProxy") as RuleProxy;
            if (ruleProxy == null || !ruleProxy.IsLoaded) return;
            EventManager.FireEvent("button.clicked", "true");
        }

        /// <summary>
        /// Refreshes the strip above the custom keyboard from pinyuInput. In English mode, or when
        /// the buffer is empty, it shows the symbol header; otherwise it fills headCnList with the
        /// dictionary candidates for the buffer.
        /// </summary>
        private void UpdateHeadCodeList()
        {
            if (pinyuInputText == null)
            {
            }
            else
            {
                // 只显示后13位文字
                if (pinyuInput.Length > 13)
                {
                    // Example: a 15-character buffer gives Substring(2), so the text field shows
                    // the last 13 letters.
                    pinyuInputText.text = pinyuInput.Substring(pinyuInput.Length - 13);
                }
                else
                {
                    pinyuInputText.text = pinyuInput;
                }
                
                if (isEn)
                {
                    OnlyShowSymbols();
                }
                else
                {
                    if (pinyuInput.Length > 0)
                    {
                        // Candidates come from PinyinDictionary; none means the strip is left
                        // empty and the More button is hidden.
                        var codes = PinyinDictionary.GetPinYin(pinyuInput);
                        // Pooled buttons are returned before refilling, so candidates from the
                        // previous buffer do not remain.
                        headCnList.RemoveChildrenToPool();
                        headEnList.visible = false;
                        headCnList.visible = true;
                        rowCn.visible = false;
                        rowEn.visible = false;
                        rLine.visible = true;
                        lLine.visible = true;
                        moreSymbols.visible = false;
                        diyKeyboard.GetController("showMore").SetSelectedIndex(0);
                        if (codes == null || codes.Length == 0)
                        {
                            btnMore.visible = false;
                        }
                        else
                        {
                            for (int i = 0; i < codes.Length; i++)
                            {
                                var headBtnItem = headCnList.GetFromPool(FairyAssetAddrPre + "DiyChar").asButton;
                                headBtnItem.title = codes[i];
                                headBtnItem.GetController("theme").SetSelectedPage(theme);
                                // Set replaces any handler left on the pooled button; the lambda
                                // reads headBtnItem.title when clicked, so it inserts the
                                // candidate shown at that moment.
                                headBtnItem.onClick.Set(() =>
                                {
                                    DiyInsertCode(headBtnItem.title, "DravilixInsertCode", true, true);
                                });
                                headCnList.AddChild(headBtnItem);
                            }

                            // The More button appears only when the candidates overflow the strip
                            // width.
                            if (CheckHeadCnHasMore())
                            {
                                btnMore.visible = true;
                            }
                            else
                            {
                                btnMore.visible = false;
                            }
                        }
                    }
                    else
                    {
                        OnlyShowSymbols();
                    }
                }
            }
        }

        private void HeadClickSensor(string title)
        {
            AddPythonQuickInputSensor("learning_class_keyboard_KeyDown", "Keyin", title);
        }

        /// <summary>
        /// Each candidate is taken to occupy 96 units, less 10 for the last gap: 10 candidates need
        /// 950, so a 900-wide list reports more.
        /// </summary>
        private bool CheckHeadCnHasMore()
        {
            if (headCnList.numItems * 96 - 10 > headCnList.width)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Resets the strip to the symbol header with its More button collapsed and the function
        /// key group visible.
        /// </summary>
        protected virtual void OnlyShowSymbols()
        {
            rowCn.visible = false;
            rowEn.visible = false;
            lLine.visible = false;
            rLine.visible = false;
            btnMore.visible = true;
            headEnList.visible = true;
            headCnList.visible = false;
            moreSymbols.visible = false;
            btnMore.GetController("more").SetSelectedIndex(0);
            groupBtns.visible = true;
            diyKeyboard.GetController("showMore").SetSelectedIndex(0);
        }


        /// <summary>
        /// Expands the More area. Symbol mode shows the 24-symbol page. Candidate mode fills the
        /// ten candidate keys and then puts the remaining candidates into rows of 13 from the pool.
        /// Candidate mode reads codes[0] to codes[9] directly.
        /// </summary>
        private void OpenMoreList(string[] codes, bool isSymbols = true)
        {
            moreList.RemoveChildrenToPool();
            headCnList.visible = false;
            headEnList.visible = false;
            GComponent moreItems = null;
            if (isSymbols)
            {
                rowEn.visible = true;
                rowCn.visible = false;
                lLine.visible = false;
                rLine.visible = false;
                moreSymbols.visible = true;
                // The list is already emptied, so its height is set to match the symbol page and
                // the "mohu" sizing below covers the area under it.
                moreList.height = moreSymbols.height;
            }
            else
            {
                rowEn.visible = false;
                rowCn.visible = true;
                lLine.visible = true;
                rLine.visible = true;
                moreSymbols.visible = false;
                // The first ten candidates go to btn_hanzi1 to btn_hanzi10 on the keyboard itself;
                // rows start at index 10.
                for (int i = 0; i < 10; i++)
                {
                    var btn_hanzi = diyKeyboard.GetChild("btn_hanzi" + (i + 1)).asButton;
                    btn_hanzi.title = codes[i];
                    btn_hanzi.onClick.Set(() =>
                    {
                        DiyInsertCode(btn_hanzi.title, "DravilixInsertCode", true, true);
                    });
                }

                // temp is the next free slot in the current row. Example: 36 candidates leave 26
                // for rows, which fill two rows of 13; 37 leave 27, and a third row holds one
                // enabled button.
                int temp = 0;
                for (int i = 10; i < codes.Length; i++)
                {
                    // moreItems is null on the first pass, so the first row is always created
                    // here.
                    if (temp >= 13 || moreItems == null)
                    {
                        moreItems = moreList.GetFromPool(FairyAssetAddrPre + "diyMoreChars").asCom;
                        moreItems.GetController("theme").SetSelectedPage(theme);

                        moreList.AddChild(moreItems);
                        temp = 0;
                        // Pooled rows keep titles from earlier use, so all 13 slots are blanked
                        // and disabled before being filled.
                        for (int j = 0; j < 13; j++)
                        {
                            var t = moreItems.GetChild("btn_char" + (j + 1)).asButton;
                            t.title = "";
                            t.enabled = false;
                        }
                    }

                    var btn = moreItems.GetChild("btn_char" + (temp + 1)).asButton;
                    btn.title = codes[i];
                    btn.GetController("theme").SetSelectedPage(theme);
                    btn.enabled = true;
                    btn.onClick.Set(() =>
                    {
                        DiyInsertCode(btn.title, "DravilixInsertCode", true, true);
                    });
                    temp++;
                }

                // Shrinks the list to its rows before "mohu" is sized from its height.
                moreList.ResizeToFit();
            }

            // Sizes "mohu" to the space between the bottom of moreList and the bottom of the
            // panel; the other handlers set it back to 0, and clicking it toggles More like
            // btnMore.
            quickInputView.GetChild("mohu").height =
                quickInputView.height - moreList.height - moreList.y;
        }
        /// <summary>
        /// Matches objects that have a parent and whose data is the string "quickInput", which is
        /// the tag that InitDiyKeyOnCreate puts on the keys that play their own click sound.
        /// </summary>
        protected bool SfxFilter(GObject obj)
        {
            return obj.parent != null && obj.data != null && obj.data.ToString() == "quickInput";
        }

        /// <summary>
        /// Binds the custom keyboard widgets and their handlers and starts in lowercase English
        /// with an empty buffer; diyKeyboard and quickInputView must already be set.
        /// </summary>
        protected void InitDiyKeyOnCreate()
        {
            isEn = true;
            isLower = true;
            pinyuInput = "";
            pinyuInputText = diyKeyboard.GetChild("txtInput").asTextInput;
            lLine = diyKeyboard.GetChild("lLine").asGraph;
            rLine = diyKeyboard.GetChild("rLine").asGraph;
            rowCn = diyKeyboard.GetChild("rowCn").asGroup;
            rowEn = diyKeyboard.GetChild("rowEn").asGroup;
            groupBtns = quickInputView.GetChild("groupBtns").asGroup;
            moreSymbols = diyKeyboard.GetChild("moreSymbols").asCom;
            headCnList = diyKeyboard.GetChild("headCnList").asList;
            headEnList = diyKeyboard.GetChild("headEnList").asList;

            btnMore = diyKeyboard.GetChild("btnMore").asButton;

            pinyuInputText.text = "";
            pinyuInputText.editable = false;
            // Tapping the pinyin text commits the raw letters as typed; this does nothing in
            // English mode or when the buffer is empty.
            pinyuInputText.onClick.Set(() =>
            {
                if (isEn || string.IsNullOrEmpty(pinyuInput)) return;
                DiyInsertCode(pinyuInput, "DravilixInsertCode", true, true);
            });

            quickInputView.GetChild("mohu").height = 0;

            // The header symbols use the monospace font and, besides inserting their symbol,
            // report it to analytics.
            for (int i = 0; i < headEnList.numItems; i++)
            {
                var symbolChar = headEnList.GetChildAt(i).asButton;
                SetTextFormat(symbolChar.GetTextField(), "Menlo-Bold.bcdb3716");
                symbolChar.onClick.Set(() =>
                {
                    DiyInsertCode(symbolChar.title, "DravilixInsertCode", true, true);
                    HeadClickSensor(symbolChar.title);
                });
            }

            for (int i = 0; i < 10; i++)
            {
                var btnHanzi = diyKeyboard.GetChild("btn_hanzi" + (i + 1)).asButton;
                btnHanzi.onClick.Set(() =>
                {
                    DiyInsertCode(btnHanzi.title, "DravilixInsertCode", true,true);
                });
            }

            for (int i = 0; i < 12; i++)
            {
                var btnSymbol = diyKeyboard.GetChild("btn_symbol" + (i + 1)).asButton;
                SetTextFormat(btnSymbol.GetTextField(), "Menlo-Bold.bcdb3716");
                btnSymbol.onClick.Set(() =>
                {
                    // UpdateHead is false here, so a pending pinyin buffer survives inserting a
                    // symbol.
                    DiyInsertCode(btnSymbol.title, "DravilixInsertCode", true,false);
                    HeadClickSensor(btnSymbol.title);
                });
            }
            for (int i = 0; i < 24; i++)
            {
                var btnTemp = moreSymbols.GetChild("btn_symbol" + (i + 1)).asButton;
                SetTextFormat(btnTemp.GetTextField(), "Menlo-Bold.bcdb3716");
                btnTemp.onClick.Set(() =>
                {
                    DiyInsertCode(btnTemp.title, "DravilixInsertCode", true,false);
                });
            }

            // Letter keys are tagged for the sound filter and play the keyboard sound on touch
            // end.
            for (int i = 0; i < 26; i++)
            {
                var btnKey = diyKeyboard.GetChild("btn_key" + (char)('A' + i)).asButton;
                // Titles start lowercase; ChangeKeyboardLowerType later rewrites them in the case
                // it is given.
                btnKey.title = ((char)('a' + i)).ToString();
                btnKey.data = "quickInput";

                btnKey.onTouchEnd.Set(() => {
                    AudioUtil.PlaySound("audio/diykeyboard.mp3");
                    if (isEn)
                    {
                        DiyInsertCode(btnKey.title, "DravilixInsertCode", true, true);
                    }
                    else
                    {
                        // Titles are lowercased before buffering, so a key showing "Z" still adds
                        // "z" to the pinyin.
                        pinyuInput += btnKey.title.ToLower();
                        UpdateHeadCodeList();
                    }
                });
            }

            for (int i = 0; i < 10; i++)
            {
                var btnNum = diyKeyboard.GetChild("btn_num" + i).asButton;
                btnNum.data = "quickInput";
                // A digit commits the buffer with the digit appended, for example buffer "ni" and
                // key 3 insert "ni3"; the buffer then resets.
                btnNum.onClick.Set(() =>
                {
                    AudioUtil.PlaySound("audio/diykeyboard.mp3");
                    DiyInsertCode(pinyuInput + btnNum.title, "DravilixInsertCode", true, true);
                });
            }

            moreList = diyKeyboard.GetChild("moreList").asList;
            var btnShift = diyKeyboard.GetChild("btnShift").asButton;
            btnShift.data = "quickInput";
            btnShift.onClick.Set(() =>
            {
                AudioUtil.PlaySound("audio/diykeyboard.mp3");
                UpdateLowerKeyboard();
            });

            btnLang = diyKeyboard.GetChild("btnLang").asButton;
            btnLang.data = "quickInput";
            btnLang.onClick.Set(OnClickBtnLang);

            var btnSpace = diyKeyboard.GetChild("btnSpace").asButton;
            btnSpace.data = "quickInput";
            var btnTab = diyKeyboard.GetChild("btnTab").asButton;
            btnTab.data = "quickInput";
            var btnDel = diyKeyboard.GetChild("btnDel").asButton;
            btnDel.data = "quickInput";
            var btnEnter = diyKeyboard.GetChild("btnEnter").asButton;
            btnEnter.data = "quickInput";
            // Space, Enter and Tab commit a pending buffer as the top candidate; with nothing
            // pending they send ExecCommand codes "1", "2" and "4" without Base64 encoding.
            btnSpace.onClick.Set(() =>
            {
                AudioUtil.PlaySound("audio/diykeyboard.mp3");
                if (pinyuInput.Length > 0)
                {
                    InsertHanziOrChars();
                }
                else
                {
                    DiyInsertCode("1", "ExecCommand", false,true);
                }
            });
            btnEnter.onClick.Set(() =>
            {
                AudioUtil.PlaySound("audio/diykeyboard.mp3");
                if (pinyuInput.Length > 0)
                {
                    InsertHanziOrChars();
                }
                else
                {
                    DiyInsertCode("2", "ExecCommand", false,true);
                }

                // Enter sends this notification in both branches, including when it only committed
                // pinyin.
                VeryFacade.Instance.SendNotification("EVT_PYTHON_QUICK_INPUT_INSERT_CODE", KeyCode.KeypadEnter);
            });
            btnTab.onClick.Set(() =>
            {
                AudioUtil.PlaySound("audio/diykeyboard.mp3");
                if (pinyuInput.Length > 0)
                {
                    InsertHanziOrChars();
                }
                else
                {
                    DiyInsertCode("4", "ExecCommand", false,true);
                }
            });
            // Delete sends ExecCommand "3" in English mode or when the buffer is empty; otherwise
            // it removes the last buffered letter, for example "zhon" becomes "zho", and refreshes
            // the candidates.
            btnDel.onClick.Set(() =>
            {
                AudioUtil.PlaySound("audio/diykeyboard.mp3");
                if (isEn)
                {
                    QuickInsertCode("3", "#del", "ExecCommand", false);
                }
                else
                {
                    if (pinyuInput.Length > 0)
                    {
                        pinyuInput = pinyuInput.Substring(0, pinyuInput.Length - 1);
                        UpdateHeadCodeList();
                    }
                    else
                    {
                        QuickInsertCode("3", "#del", "ExecCommand", false);
                    }
                }
                
                VeryFacade.Instance.SendNotification("EVT_PYTHON_QUICK_INPUT_INSERT_CODE", KeyCode.Delete);
            });

            // The More button and the shaded "mohu" area share one toggle handler.
            btnMore.onClick.Set(OnClickBtnMore);
            quickInputView.GetChild("mohu").asGraph.onClick.Set(OnClickBtnMore);
        }

        /// <summary>
        /// Commits the pinyin buffer: the first dictionary candidate if there is one, otherwise the
        /// letters themselves; the buffer is then cleared through DiyInsertCode.
        /// </summary>
        void InsertHanziOrChars()
        {
            var codes = PinyinDictionary.GetPinYin(pinyuInput);
            if (codes == null || codes.Length == 0)
            {
                DiyInsertCode(pinyuInput, "DravilixInsertCode",true,true);
            }
            else
            {
                DiyInsertCode(codes[0], "DravilixInsertCode",true,true);
            }
        }
        /// <summary>
        /// When locked, plays the LangPop transition and reports the attempt without changing
        /// language.
        /// </summary>
        private void OnClickBtnLang()
        {
            if (lockEnglish)
            {
                Transition t = diyKeyboard.GetTransition("LangPop");
                t.Play();
                AddPythonQuickInputSensor("learning_class_keyboard_lock");
                return;
            }
            AudioUtil.PlaySound("audio/diykeyboard.mp3");
            // Leaving English while uppercase first returns the keys to lowercase, so Chinese mode
            // always starts with lowercase keys.
            if (!isLower && isEn)
            {
                ChangeKeyboardLowerType(true);
            }

            ChangeLang(!isEn);
        }

        /// <summary>
        /// Switches both language controllers and then commits whatever pinyin is buffered;
        /// DiyInsertCode also clears the buffer and rebuilds the strip for the new mode.
        /// </summary>
        private void ChangeLang(bool _isEn)
        {
            isEn = _isEn;
            diyKeyboard.GetController("diyLanguage").SetSelectedIndex(isEn ? 0 : 1);
            btnLang.GetController("lang").SetSelectedIndex(isEn ? 0 : 1);
            DiyInsertCode(pinyuInput, "DravilixInsertCode", true, true);
        }

        /// <summary>
        /// Toggles the More area by flipping the "showMore" index between 0 and 1.
        /// </summary>
        protected virtual void OnClickBtnMore()
        {
            int pre = diyKeyboard.GetController("showMore").selectedIndex;
            // 1 - pre turns 0 into 1 and 1 into 0.
            diyKeyboard.GetController("showMore").SetSelectedIndex(1 - pre);
            HeadClickSensor(btnMore.title);
            if (pre == 0)
            {
                groupBtns.visible = false;
                btnMore.GetController("more").SetSelectedIndex(1);
                if (isEn)
                {
                    OpenMoreList(null, true);
                }
                else
                {
                    // Chinese mode shows candidate rows only when the buffer has candidates;
                    // otherwise it falls back to the symbol page.
                    var codes = PinyinDictionary.GetPinYin(pinyuInput);
                    if (codes != null && codes.Length != 0)
                    {
                        OpenMoreList(codes, false);
                    }
                    else
                    {
                        OpenMoreList(null, true);
                    }
                }
            }
            else
            {
                groupBtns.visible = true;
                btnMore.GetController("more").SetSelectedIndex(0);
                quickInputView.GetChild("mohu").height = 0;
                UpdateHeadCodeList();
            }
        }
        /// <summary>
        /// Collapses the More area, shows the function keys again and rebuilds the strip; the show
        /// paths call it so that the panel always opens collapsed.
        /// </summary>
        protected virtual void CloseDiyMoreView()
        {
            diyKeyboard.GetController("showMore").SetSelectedIndex(0);
            btnMore.GetController("more").SetSelectedIndex(0);
            quickInputView.GetChild("mohu").height = 0;
            groupBtns.visible = true;
            UpdateHeadCodeList();
        }

        /// <summary>
        /// Sets the case flag, the Shift button's "isUp" page and all 26 letter titles, for example
        /// index 2 shows "c" or "C".
        /// </summary>
        void ChangeKeyboardLowerType(bool _isLower)
        {
            isLower = _isLower;
            diyKeyboard.GetChild("btnShift").asButton.GetController("isUp")
                .SetSelectedIndex(isLower ? 0 : 1);
            for (int i = 0; i < 26; i++)
            {
                var btnKey = diyKeyboard.GetChild("btn_key" + (char)('A' + i)).asButton;
                char c = (char)(isLower ? 'a' + i : 'A' + i);
                btnKey.title = c.ToString();
            }
        }
        /// <summary>
        /// Shift toggles case. Going to uppercase records whether Chinese was active and forces
        /// English. Going back to lowercase restores Chinese if it was recorded, and each language
        /// change commits the pinyin buffer.
        /// </summary>
        private void UpdateLowerKeyboard()
        {
            isLower = !isLower;
            ChangeKeyboardLowerType(isLower);

            if (!isLower)
            {
                needBackCn = !isEn;
            }

            if (!isLower)
            {
                // 当展示大写时，切换英文模式
                ChangeLang(true);
            }
            else if (isLower && needBackCn)
            {
                ChangeLang(false);
            }
        }

        /// <summary>
        /// Switches the panel's "gray" page to "true" or "false".
        /// </summary>
        public void UpdateGrayState(bool value)
        {
            quickInputView.GetController("gray").SetSelectedPage(value ? "true" : "false");
        }

        private List<CodeCommonTemplate> AddTestCodeTemplates()
        {
            List<CodeCommonTemplate> data = new List<CodeCommonTemplate>();
            for (int i = 0; i < 5; i++)
            {
                for (int j = 0; j < UnityEngine.Random.Range(4, 10); j++)
                {
                    CodeCommonTemplate templateBlock = new CodeCommonTemplate();
                    templateBlock.showText = "for循环" + j;
                    templateBlock.codeTemplateType = "CODE";
                    templateBlock.content = templateBlock.showText;
                    templateBlock.description = templateBlock.showText;
                    data.Add(templateBlock);
                }
            }

            CodeCommonTemplate templateBlockTitle = new CodeCommonTemplate();
            templateBlockTitle.showText = "标题测试命令";
            templateBlockTitle.codeTemplateType = "TILE";

            data.Add(templateBlockTitle);


            for (int i = 0; i < UnityEngine.Random.Range(10, 30); i++)
            {
                CodeCommonTemplate templateBlock = new CodeCommonTemplate();
                templateBlock.showText = "for循环" + i;
                templateBlock.codeTemplateType = "CODE";
                templateBlock.content = templateBlock.showText;
                templateBlock.description = templateBlock.showText;
                data.Add(templateBlock);
            }

            return data;
        }

        /// <summary>
        /// Prepares the panel for a session. It binds the browser for the soft or hardware
        /// controller, resets the keyboard to lowercase English, informs the page of the OS and
        /// keyboard type, and builds the normal or low-age snippet list. The widgets from the
        /// create-time initialisers, including quickCodeDesc, must exist beforehand.
        /// </summary>
        public virtual void InitOnRegister(List<CodeCommonTemplate> codeTemplates, bool isDark = false, bool lockEng = false, bool useQuickDefault = false)
        {
            hasRegistered = true;
            quickInputView.visible = false;
            IdeWebInFoucs = false;
            KeyboardInputAreaType = InputAreaType.IDE;
            quickCodeDesc.visible = false;
            QuickInputUseTimes = 0;
            useQuickInputDefault = useQuickDefault;
            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;

            LockEnglishMode(lockEng);

            // Runstate index 1 is the nine-grid (non-running) layout; SetRunState changes it
            // later.
            quickInputView.GetController("runstate")
                .SetSelectedIndex(1); // 不是 onlyEdit 模式下，先置于 九宫格（非运行） 模式

            // Soft mode always takes the browser from the IDE controller; the "soft" page is
            // "false" when a hardware connection is part of the mode.
            if (isSoft)
            {
                _ideBrowser = _codeIdeCommonViewController.IdeBrowser;
                if (_codeIdeCommonViewController.CodeCommonInfo.hardwareMode ==
                    (int) HardWareMode.SoftwareWithHardwareConnect)
                {
                    quickInputView.GetController("soft").SetSelectedPage("false");
                }
                else
                {
                    quickInputView.GetController("soft").SetSelectedPage("true");
                }
            }
            else
            {
                // In hardware mode, only the two listed controller types provide a browser; with
                // any other type, _ideBrowser keeps its previous value.
                if (_hardwareCodeViewController is PythonMortonViewController pythonMortonViewController)
                {
                    _ideBrowser = pythonMortonViewController.IdeBrowser;
                }
                else if (_hardwareCodeViewController is CppHardwareViewController cppHardwareViewController)
                {
                    _ideBrowser = cppHardwareViewController.IdeBrowser;
                }

                quickInputView.GetController("soft").SetSelectedPage("false");
            }

            // Each call on the browser goes through the null-conditional operator, so the
            // JavaScript calls are skipped while no browser is bound.
            CallIDEJsCode("SetClientOS", "windows");
            CheckIdeSize();

            diyKeyboard.GetController("showMore").SetSelectedIndex(0);
            btnMore.GetController("more").SetSelectedIndex(0);
            groupBtns.visible = true;
            //自定义也要换语言
            isEn = true;
            diyKeyboard.GetController("diyLanguage").SetSelectedIndex(0);
            diyKeyboard.GetChild("btnLang").asCom.GetController("lang").SetSelectedIndex(isEn ? 0 : 1);
            isLower = false; //这个屌代码的键盘键值比较隐晦。所以需要轮回切两次
            needBackCn = false;
            useDiyKeyboard = false;
            NoticeWebKeyboardType();
            // Because isLower was set to false just before, this toggles it to true, writes
            // lowercase titles, and leaves the language alone because needBackCn is false.
            UpdateLowerKeyboard();
            UpdateHeadCodeList();

            //普通按钮事件会触发不占焦点的音效
            //为了不对其他按钮状态引入轻易侵入，搞一个过滤器，设在这里
            MVCHelper.GlobalButtonSfxFilter += SfxFilter;

            // Device information is reported through the browser bound above.
            CodeCommonH5DevInfo.ReportDeviceInfo(_ideBrowser);

            // With no templates, the root quick-input button is hidden and quick input is not used
            // by default; the editor is still blurred in both branches.
            if (codeTemplates == null || codeTemplates.Count == 0)
            {
                if (_rootBtnQuickInput != null) _rootBtnQuickInput.visible = false;
                useQuickInputDefault = false;
                UpdateSysBtnKeyboardVisible();
                hasQuickInputWords = false;
                CallIDEJsCode("EditorBlur");
            }
            else
            {
                if (_rootBtnQuickInput != null) _rootBtnQuickInput.visible = true;
                hasQuickInputWords = true;
                
                AddPythonQuickInputSensor("learning_class_quickinput_show");
                // Only one of the two snippet lists is filled; the other is emptied so that a
                // layout switch between sessions shows no stale items.
                if (!useLowAgeUI)
                {
                    RemoveLowAgeQuickInputCodeItem();
                    AddQuickInputCodeItem(codeTemplates);
                }
                else
                {
                    RemoveQuickInputCodeItem();
                    AddLowAgeQuickInputCodeItem(codeTemplates);
                }

                // The theme is applied after the lists are built, because SetTheme walks the items
                // that exist at that moment.
                SetTheme(isDark ? "dark" : "light");
                UpdateSysBtnKeyboardVisible();
                UpdateWebEditorStatus();
                CallIDEJsCode("EditorBlur");
                
                SetBulkDeleteAll();
            }
        }

        private void RemoveQuickInputCodeItem()
        {
            var quickInputWords = quickInputView.GetChild("words").asList;
            quickInputWords.RemoveChildrenToPool();
        }

        /// <summary>
        /// Rebuilds the "words" list. Consecutive CODE templates share one grouped list, TILE adds
        /// a title row and closes the group, and any other type only closes the group. Example:
        /// CODE a, CODE b, TILE T, CODE c gives title "快捷输入", group(a,b), title T, group(c) at
        /// indices 0 to 3.
        /// </summary>
        private void AddQuickInputCodeItem(List<CodeCommonTemplate> codeTemplates)
        {
            curGuideStep = GeneGuideStep.GeneGuideStepType.None;

            var quickInputWords = quickInputView.GetChild("words").asList;
            quickInputWords.RemoveChildrenToPool();

            // Reads index 0 without checking; InitOnRegister calls this only with a non-empty
            // list.
            var firstTemp = codeTemplates[0];
            if (firstTemp.codeTemplateType == "CODE")
            {
                GComponent titleCom =
                    quickInputWords.GetFromPool(FairyAssetAddrPre + "QuickInputTitle").asCom;
                titleCom.GetChild("title").asTextField.text = "快捷输入";
                quickInputWords.AddChild(titleCom);
            }

            GComponent codeInputView = null;
            GList codesInputList = null;

            for (int i = 0; i < codeTemplates.Count; i++)
            {
                var codeTemp = codeTemplates[i];
                if (codeTemp.codeTemplateType == "CODE")
                {
                    if (codeInputView == null)
                    {
                        codeInputView =
                            quickInputWords.GetFromPool(FairyAssetAddrPre + "QuickInputCodeList").asCom;
                        codeInputView.width = quickInputWords.width - 10;
                        codesInputList = codeInputView.GetChild("list").asList;
                        codesInputList.width = codeInputView.width;
                        codesInputList.RemoveChildrenToPool();
                    }

                    // itemInputView is declared inside the loop, so each click handler keeps its
                    // own group; codeInputView is shared across iterations and is later reset to
                    // null.
                    GComponent itemInputView = codeInputView;
                    if (codesInputList.numItems == 0)
                    {
                        // A group is added to "words" when it receives its first button, which
                        // places it before any title that follows.
                        quickInputWords.AddChild(codeInputView);
                    }

                    GButton codeItem =
                        codesInputList.GetFromPool(FairyAssetAddrPre + "QuickInputCode").asButton;
                    var t1 = codeItem.GetChild("title").asTextField;

                    // Text made only of ASCII letters, digits, whitespace and ASCII punctuation
                    // uses the monospace font; anything else, for example "for循环", uses the CJK
                    // font.
                    if (System.Text.RegularExpressions.Regex.IsMatch(codeTemp.showText,
                            @"^[a-zA-Z0-9\s!""#$%&'()*+,\-./:;<=>?@\[\\\]^_`{|}~]+$"))
                    {
                        SetTextFormat(t1, "Menlo-Bold.bcdb3716");
                    }
                    else
                    {
                        SetTextFormat(t1, "SourceHanSansCN-Bold");
                    }

                    t1.text = codeTemp.showText;
                    // Hovering shows the description bubble centred over the button and 60 units
                    // above it, converted into panel coordinates; an empty description hides it.
                    codeItem.onRollOver.Set(() =>
                    {
                        if (!string.IsNullOrEmpty(codeTemp.description))
                        {
                            quickCodeDesc.visible = true;
                            quickCodeDesc.GetChild("desc").asTextField.text =
                                codeTemp.description;
                            Vector2 w = codeItem.LocalToGlobal(new Vector2(0f, 0f));
                            Vector2 q = quickInputView.GlobalToLocal(w);
                            quickCodeDesc.x = q.x + codeItem.width / 2 - quickCodeDesc.width / 2;
                            quickCodeDesc.y = q.y - 60;
                        }
                        else
                        {
                            quickCodeDesc.visible = false;
                        }
                    });

                    codeItem.onRollOut.Set(() =>
                    {
                        quickCodeDesc.visible = false;
                    });

                    // While guiding, steps ClickKeyboard1 to ClickKeyboard3 accept only buttons
                    // whose group sits at index 1, 2 or 3 of "words"; a wrong click re-points the
                    // guide and inserts nothing.
                    codeItem.onClick.Set(() =>
                    {
                        if (IsGuiding)
                        {
                            if (curGuideStep == GeneGuideStep.GeneGuideStepType.ClickKeyboard1)
                            {
                                int index = quickInputWords.GetChildIndex(itemInputView);
                                if (index != 1)
                                {
                                    GuideIfClickWrong();
                                    return;
                                }
                            }
                            else if (curGuideStep == GeneGuideStep.GeneGuideStepType.ClickKeyboard2)
                            {
                                int index = quickInputWords.GetChildIndex(itemInputView);
                                if (index != 2)
                                {
                                    GuideIfClickWrong();
                                    return;
                                }
                            }
                            else if (curGuideStep == GeneGuideStep.GeneGuideStepType.ClickKeyboard3)
                            {
                                int index = quickInputWords.GetChildIndex(itemInputView);
                                if (index != 3)
                                {
                                    GuideIfClickWrong();
                                    return;
                                }
                            }

                            // A click the guide accepts completes the current step before the
                            // snippet is inserted.
                            if(curGuideStep != GeneGuideStep.GeneGuideStepType.None)
                                VeryFacade.Instance.SendNotification("EVT_GENE_GUIDE_COMPLETE_STEP"
                                    , new GeneGuideStep { stepType = curGuideStep });
                        }

                        shortcutkeyClickCount++;
                        // Inserted with Base64 encoding through the page's InsertCode function and
                        // reported with the snippet text as its tag.
                        QuickInsertCode(codeTemp.content, codeTemp.showText, "InsertCode");
                    });

                    codesInputList.AddChild(codeItem);
                }
                else if (codeTemp.codeTemplateType == "TILE")
                {
                    GComponent titleCom =
                        quickInputWords.GetFromPool(FairyAssetAddrPre + "QuickInputTitle").asCom;
                    titleCom.GetChild("title").asTextField.text = codeTemp.showText;
                    quickInputWords.AddChild(titleCom);

                    // A title ends the current group: the group is sized to its buttons, and the
                    // next CODE template starts a new one.
                    if (codesInputList != null && codesInputList.numItems > 0)
                    {
                        codesInputList.ResizeToFit();
                        codeInputView = null;
                        codesInputList = null;
                    }
                }
                else
                {
                    // Template types other than CODE and TILE add nothing but still end the
                    // current group.
                    if (codesInputList != null && codesInputList.numItems > 0)
                    {
                        codesInputList.ResizeToFit();
                        codeInputView = null;
                        codesInputList = null;
                    }
                }
            }

            // The final group is never ended by a title, so it is resized here.
            if (codesInputList != null)
            {
                codesInputList.ResizeToFit();
            }
        }

        /// <summary>
        /// Builds a guide step that points at the place to click for the current step and sends it
        /// as the next step. Steps 1 and 3 highlight the first button of group 1 or 3; step 2
        /// highlights the whole entry at index 2 and finishes by notification.
        /// </summary>
        public void GuideIfClickWrong()
        {
            var quickInputWords = quickInputView.GetChild("words").asList;
            GObject wrongObj = null;
            var guideStep = new GeneGuideStep();
            guideStep.finishType = GeneGuideStep.StepFinishType.ClickHole;
            guideStep.needWaitAudio = false;
            switch (curGuideStep)
            {
                case GeneGuideStep.GeneGuideStepType.ClickKeyboard1:
                    guideStep.stepType = GeneGuideStep.GeneGuideStepType.ClickKeyboard1WhenNoInput;
                    {
                        var no1Btn = quickInputWords.GetChildAt(1);
                        if (no1Btn != null)
                        {
                            var no1list = no1Btn.asCom.GetChild("list").asList;
                            wrongObj = no1list.GetChildAt(0);
                            if (wrongObj != null)
                            {
                                guideStep.showPos = wrongObj.LocalToGlobal(Vector2.zero);
                                guideStep.showArea = wrongObj.asCom.size;
                            }
                        }
                    }
                    break;
                case GeneGuideStep.GeneGuideStepType.ClickKeyboard2:
                    guideStep.stepType = GeneGuideStep.GeneGuideStepType.ClickKeyboard2WhenNoInput;
                    guideStep.finishType = GeneGuideStep.StepFinishType.Notify;
                    {
                        var no2Btn = quickInputWords.GetChildAt(2);
                        wrongObj = no2Btn;
                        if (wrongObj != null)
                        {
                            // The highlight for step 2 starts 40 units to the right and is 40
                            // units narrower, so its right edge stays where it was.
                            float rightOffset = 40;
                            guideStep.showPos = wrongObj.LocalToGlobal(Vector2.zero) + new Vector2(rightOffset, 0);
                            guideStep.showArea = wrongObj.asCom.size - new Vector2(rightOffset, 0);
                        }
                    }
                    break;
                case GeneGuideStep.GeneGuideStepType.ClickKeyboard3:
                    guideStep.stepType = GeneGuideStep.GeneGuideStepType.ClickKeyboard3WhenNoInput;
                    {
                        var no3Btn = quickInputWords.GetChildAt(3);
                        if (no3Btn != null)
                        {
                            var no3list = no3Btn.asCom.GetChild("list").asList;
                            wrongObj = no3list.GetChildAt(0);
                            if (wrongObj != null)
                            {
                                guideStep.showPos = wrongObj.LocalToGlobal(Vector2.zero);
                                guideStep.showArea = wrongObj.asCom.size;
                            }
                        }
                    }
                    break;
            }

            // Sent for any step, including one outside the three cases, in which case stepType
            // keeps its default.
            VeryFacade.Instance.SendNotification("EVT_GENE_GUIDE_NEXT_STEP", guideStep);
        }
        /// <summary>
        /// Reads the format, sets the font and assigns the format back to the field.
        /// </summary>
        private void SetTextFormat(GTextField textField, string fontName)
        {
            var fmt = textField.textFormat;
            fmt.font = fontName;
            textField.textFormat = fmt;
        }

        /// <summary>
        /// Clears the global quickInput reference, releases the low-age images and removes
        /// SfxFilter; this balances the += in InitOnRegister, which adds the filter again on each
        /// call.
        /// </summary>
        public virtual void OnRemove()
        {
            UIUtil.quickInput = null;
            hasRegistered = false;
            OnRemoveLowAgeQuickInput();
            MVCHelper.GlobalButtonSfxFilter -= SfxFilter;
            shortcutkeyClickCount = 0;
        }

       /// <summary>
       /// Reports with the default snippet-click event name.
       /// </summary>
       protected virtual void QuickInsertCode(string code, string tag, string funName = "InsertCode", bool encode = true)
        {
            QuickInsertCode(code,tag,funName,encode,"learning_class_quickinput_codeclick");
        }
        
        /// <summary>
        /// Counts the use, then routes the text by area. Only the IDE branch Base64-encodes, and
        /// only when encode is true; the other areas receive the raw text and function name. Unlike
        /// DiyInsertCode, it leaves the pinyin buffer alone and always sends an analytics event
        /// with the tag.
        /// </summary>
        protected void QuickInsertCode(string code, string tag, string funName ,bool encode, string eventName)
        {
            QuickInputUseTimes++;
            switch (KeyboardInputAreaType)
            {
                case InputAreaType.Terminal:
                    CodeTerminal.DiyInsertTerminal(code, funName);
                    break;
                case InputAreaType.IDE:

                    if (encode)
                    {
                        // Example: "print" becomes "cHJpbnQ=". Base64 uses only letters, digits,
                        // '+', '/' and '=', so the result can sit inside the double-quoted
                        // JavaScript literal below without escaping.
                        code = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(code));
                    }
                    
                    // Builds a call such as InsertCode("cHJpbnQ="); focus is restored once the
                    // browser reports that it has evaluated the call.
                    _ideBrowser?.EvaluateJavaScript(funName + "(\"" + code + "\")", (data) =>
                    {
                        SetIdeFocused(true);
                    });
                    break;
                case InputAreaType.OJ:
                    _codeIdeCommonViewController?.DiyInsertOJInputArea(code, funName);
                    break;
                case InputAreaType.Stage:
                    _codeIdeCommonViewController?.DiyInsertStageInputArea(code, funName);
                    break;
                case InputAreaType.Answer:
                    _codeIdeCommonViewController?.DiyInsertAnswerInputArea(code, funName);
                    break;
                case InputAreaType.ADD_MONITOR:
                    _codeIdeCommonViewController?.DiyInsertAddMonitorInputArea(code, funName);
                    break;
            }

            // Listeners receive the text after encoding, so IDE inserts arrive as Base64 when
            // encode was true.
            DiyInsertEvent?.Invoke(KeyboardInputAreaType, code, funName);
            AddPythonQuickInputSensor(eventName, "block_name", tag);
        }


        /// <summary>
        /// Used by the custom keyboard. Routing and encoding match QuickInsertCode, without the use
        /// counter or analytics; when UpdateHead is true it then empties the pinyin buffer,
        /// rebuilds the strip and collapses the "mohu" area.
        /// </summary>
        protected virtual void DiyInsertCode(string code, string funName = "DravilixInsertCode", bool encode = true, bool UpdateHead = true)
        {

            switch (KeyboardInputAreaType)
            {
                case InputAreaType.Terminal:
                    CodeTerminal.DiyInsertTerminal(code, funName);
                    break;
                case InputAreaType.IDE:
                    if (encode)
                    {
                        code = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(code));
                    }

                    _ideBrowser?.EvaluateJavaScript(funName + "(\"" + code + "\")", (data) =>
                    {
                        SetIdeFocused(true);
                    });
                    break;
                case InputAreaType.OJ:
                    _codeIdeCommonViewController.DiyInsertOJInputArea(code, funName);
                    break;
                case InputAreaType.Stage:
                    _codeIdeCommonViewController.DiyInsertStageInputArea(code, funName);
                    break;
                case InputAreaType.Answer:
                    _codeIdeCommonViewController.DiyInsertAnswerInputArea(code, funName);
                    break;
                case InputAreaType.ADD_MONITOR:
                    _codeIdeCommonViewController.DiyInsertAddMonitorInputArea(code, funName);
                    break;
            }

            DiyInsertEvent?.Invoke(KeyboardInputAreaType, code, funName);
            if (UpdateHead)
            {
                pinyuInput = "";
                UpdateHeadCodeList();
                quickInputView.GetChild("mohu").height = 0;
            }
        }

        /// <summary>
        /// Starts from AppProxy's common tracking properties and adds one key and value only when
        /// the key is non-empty, then sends the event through SensorsDataAPI.Track.
        /// </summary>
        public static void AddPythonQuickInputSensor(string eventName, string key = "", object value = null)
        {
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;

            var properties = appProxy.BuildCommonTrackProperties();

            if (!string.IsNullOrEmpty(key))
            {
                properties[key] = value;
            }
            SensorsDataAPI.Track(eventName, properties);
        }

        /// <summary>
        /// Same as the static overload, but copies every entry of extraProps over the common
        /// properties, so a duplicate key replaces the common value.
        /// </summary>
        public void AddPythonQuickInputSensor(string eventName, Dictionary<string, object> extraProps)
        {
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            var properties = appProxy.BuildCommonTrackProperties();

            if (extraProps != null)
            {
                foreach (var kvp in extraProps)
                {
                    properties[kvp.Key] = kvp.Value;
                }
            }

            SensorsDataAPI.Track(eventName, properties);
        }
        public void UpdateSysBtnKeyboardVisible()
        {
            UpdateWebEditorStatus();
        }

        /// <summary>
        /// Backslashes are doubled first, so the backslashes added for quotes and newlines are not
        /// doubled again; for example C:\x" becomes C:\\x\". Null or empty input is returned
        /// unchanged.
        /// </summary>
        private static string EscapeJsString(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        /// <summary>
        /// Calls a page function with one escaped string argument, for example
        /// SetKeyboardType("2"), and logs the name and value once the browser answers.
        /// </summary>
        protected virtual void CallIDEJsCode(string funcName, string value = "")
        {
            _ideBrowser?.EvaluateJavaScript(funcName + "(\"" + EscapeJsString(value) + "\")", (data) =>
            {
                UnityEngine.Debug.Log(funcName + "-----" + value);
            });
        }

        /// <summary>
        /// Forwards reset to the soft IDE controller or to whichever of the two hardware controller
        /// types is present.
        /// </summary>
        protected virtual void OnClickReset()
        {
            if (isSoft)
            {
                _codeIdeCommonViewController.OnClickReset();
            }
            else
            {
                if (_hardwareCodeViewController is PythonMortonViewController pythonMortonViewController)
                {
                    pythonMortonViewController.OnClickReset();
                }
                else if (_hardwareCodeViewController is CppHardwareViewController cppHardwareViewController)
                {
                    cppHardwareViewController.OnClickReset();
                }
            }
        }

        /// <summary>
        /// Soft mode asks the IDE controller to open the system keyboard; hardware mode focuses the
        /// webview image and calls TriggerFocus in the page.
        /// </summary>
        private void OpenSystemKeyboard()
        {
            if (isSoft)
            {
                _codeIdeCommonViewController.WebIDEOpenSystemKeyboard();
            }
            else
            {
                IdeWebviewCom.RequestFocus();
                CallIDEJsCode("TriggerFocus", "");
            }
        }

        /// <summary>
        /// Shows the panel on the custom keyboard page only when the custom keyboard is selected,
        /// the panel is hidden and InitOnRegister has run; otherwise it does nothing.
        /// </summary>
        public virtual void OpenDiyKeyBoardView()
        {
            if (IsIdeNotReady()) return;
            if (useDiyKeyboard && !quickInputView.visible && hasRegistered)
            {
                quickInputView.visible = true;
                needBlurCloseQuickInput = false;
                quickInputView.GetController("showDiy").SetSelectedPage("true");
                showDiyKeyboard = true;
                UpdateQuickInputKeyboardBtn();
                CloseDiyMoreView();
                CheckIdeSize();
            }
        }

        /// <summary>
        /// Records whether the custom or the system keyboard was opened and from where, for example
        /// "IDE_coding" or "Stage".
        /// </summary>
        public void AddSensorOpenKeyBoard(string enterPosition)
        {
            Dictionary<string, object> extraProps = new Dictionary<string, object>();
            extraProps["context_state"] = "open";
            if (useDiyKeyboard)
            {
                extraProps["KeyboardType"] = "DraviLix keyboard";
            }
            else
            {
                extraProps["KeyboardType"] = "System keyboard";
            }

            extraProps["EnterPosition"] = enterPosition;
            this.AddPythonQuickInputSensor("learning_class_keyboard_click", extraProps);
        }
        /// <summary>
        /// With the custom keyboard, any chat view is closed, the page is asked to focus the editor
        /// and the panel opens. With the system keyboard, the panel is closed without refocusing
        /// and the system keyboard is requested.
        /// </summary>
        protected void OnIDEFocusOpenKeyboard()
        {
            if (IsIdeNotReady()) return;
            AddSensorOpenKeyBoard("IDE_coding");
            if (useDiyKeyboard)
            {
                if (IMMainView.IMViewOpen)
                {
                    VeryFacade.Instance.SendNotification("CLOSE_IM_VIEW");
                }

                // Soft and hardware pages name the focus function differently: "IdeFocus" and
                // "ideFocus".
                if (isSoft)
                {
                    CallIDEJsCode("IdeFocus", "");
                }
                else
                {
                    CallIDEJsCode("ideFocus", "");
                }

                OpenDiyKeyBoardView();
            }
            else
            {
                if (quickInputView.visible)
                {
                    CloseQuickInputView(false);
                }

                OpenSystemKeyboard();
            }
        }

        /// <summary>
        /// With the custom keyboard this flips between the snippet page and the keyboard page; the
        /// readiness check applies only when switching to the keyboard. With the system keyboard it
        /// closes the panel and opens the system keyboard, or shows the tip when the IDE is the
        /// target but not focused.
        /// </summary>
        protected virtual void OnClickBtnKeyBoard()
        {
            
            AddSensorOpenKeyBoard("Quickinput");
            if (useDiyKeyboard)
            {
                if (showDiyKeyboard)
                {
                    quickInputView.GetController("showDiy").SetSelectedPage("false");
                    CallIDEJsCode("QuickInputShow", "");
                }
                else
                {
                    if (IsIdeNotReady()) return;
                    quickInputView.GetController("showDiy").SetSelectedPage("true");
                }

                showDiyKeyboard = !showDiyKeyboard;
                UpdateQuickInputKeyboardBtn();
                CheckIdeSize();
            }
            else
            {
                if (quickInputView.visible)
                {
                    CloseQuickInputView(false);
                }

                // The system keyboard is opened directly when the editor already has focus or the
                // target is some other input area.
                if (IdeWebInFoucs || KeyboardInputAreaType != InputAreaType.IDE)
                {
                    OpenSystemKeyboard();
                }
                else if (KeyboardInputAreaType == InputAreaType.IDE)
                {
                    ShowKeyboardTip();
                }
            }
        }

        /// <summary>
        /// Hidden when the panel is not visible; the low-age layout counts only while the snippet
        /// page, not the custom keyboard, is shown.
        /// </summary>
        protected virtual QuickInputOpenType GetQuickInputOpenType()
        {
            if (!quickInputView.visible)
            {
                return QuickInputOpenType.Hide;
            }
            if(!showDiyKeyboard && useLowAgeUI)
            {
                return QuickInputOpenType.QuickLowAge;
            }
            else
            {
                return QuickInputOpenType.Normal;
            }
        }

        /// <summary>
        /// Only the two C++ controller types can block; while either is not ready, a waiting hint
        /// is shown and true is returned.
        /// </summary>
        protected bool IsIdeNotReady()
        {
            if (_codeIdeCommonViewController != null)
            {
                if (_codeIdeCommonViewController is CppCodeViewController cppCodeViewController)
                {
                    if (!cppCodeViewController.IdeIsReady)
                    {
                        VeryFacade.Instance.ShowHint("等待舞台区加载完成....", false);
                        return true;
                    }
                }

                if (_codeIdeCommonViewController is CppNewCodeViewController cppNewCodeViewController)
                {
                    if (!cppNewCodeViewController.IdeIsReady)
                    {
                        VeryFacade.Instance.ShowHint("等待舞台区加载完成....", false);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Notifies listeners of the open type, fits the panel width, then shrinks the webview to
        /// end at the panel when it is shown or restores the default size when it is hidden. The
        /// browser is resized to match, and the page is told to limit or unlimit edit lines.
        /// </summary>
        protected virtual void CheckIdeSize()
        {
            // Both positions are read in global space before anything is resized; the early return
            // below only covers the first C++ controller type.
            Vector2 pos = IdeWebviewCom.LocalToGlobal(Vector2.zero);
            Vector2 p = quickInputView.LocalToGlobal(Vector2.zero);

            if (_codeIdeCommonViewController != null)
            {
                if (_codeIdeCommonViewController is CppCodeViewController cppCodeViewController)
                {
                    if (!cppCodeViewController.IdeIsReady)
                        return;
                }
            }

            VeryFacade.Instance.SendNotification("EVT_PYTHON_QUICK_INPUT_VIEW_SHOW", GetQuickInputOpenType());
            
            UpdateQuickViewWidth();

            if (quickInputView.visible)
            {
                // Global distances are divided by contentScaleFactor to get UI units. Example with
                // scale 1: panel at 500, webview at 300 and default height 800 give 200 + 400 =
                // 600, so the height becomes 600 and y becomes the default Y minus 100.
                var delta = (p.y - pos.y + webImageDefaultHeight / 2f *
                    FairyGUI.GRoot.contentScaleFactor);
                delta /= FairyGUI.GRoot.contentScaleFactor;
                IdeWebviewCom.height = delta;
                IdeWebviewCom.y = webImageDefaultY - (webImageDefaultHeight - delta) / 2f;

                _ideBrowser?.ReSize(
                    (int) (IdeWebviewCom.width), (int) delta);
                CallIDEJsCode("OnLimitEditLine");
            }
            else
            {
                IdeWebviewCom.height = webImageDefaultHeight;
                IdeWebviewCom.y = webImageDefaultY;

                _ideBrowser?.ReSize(
                    (int) (IdeWebviewCom.width), (int) webImageDefaultHeight);
                CallIDEJsCode("OffLimitEditLine");
            }

            UpdateWebEditorStatus();
            _codeIdeCommonViewController?.UpdateStageTurtleTerminalViewSize();
        }

        /// <summary>
        /// Dispatches focus to the soft IDE controller or to one of the two hardware controller
        /// types.
        /// </summary>
        void SetIdeFocused(bool focused)
        {
            if (isSoft)
            {
                _codeIdeCommonViewController.SetIdeFocused(focused);
            }
            else
            {
                if (_hardwareCodeViewController is PythonMortonViewController pythonMortonViewController)
                {
                    pythonMortonViewController.SetIdeFocused(focused);
                }
                else if (_hardwareCodeViewController is CppHardwareViewController cppHardwareViewController)
                {
                    cppHardwareViewController.SetIdeFocused(focused);
                }
            }
        }

        //控制快捷面板类型 是九宫格还是运行界面 index = 0 运行界面 1 九宫格
        public void SetRunState(int index, bool gray = false)
        {
            // The controller lookups use ?. so a view without "runstate" or "gray" skips them;
            // index 1 also routes input back to the IDE, and the terminal is told the run state
            // changed.
            quickInputView.GetController("runstate")?.SetSelectedIndex(index);

            if (index == 1)
            {
                KeyboardInputAreaType = InputAreaType.IDE;
            }

            if (gray) //灰色
            {
                quickInputView.GetController("gray")?.SetSelectedPage("true");
            }
            else
            {
                quickInputView.GetController("gray")?.SetSelectedPage("false");
            }

            CodeTerminal?.RunCodeCallBack();
        }
        /// <summary>
        /// Closing with blur hands focus to the code view; the editor is then marked unfocused.
        /// </summary>
        public virtual void OnEditorBlur()
        {
            CloseQuickInputView(true);
            IdeWebInFoucs = false;
            UpdateWebEditorStatus();
        }

        public virtual void ShowKeyboardTip() 
        {
        }

        public void UpdateWebEditorStatus()
        {
        }

        /// <summary>
        /// The page receives "2" for the custom keyboard and "1" for the system keyboard.
        /// </summary>
        protected void NoticeWebKeyboardType()
        {
            if (useDiyKeyboard)
            {
                CallIDEJsCode("SetKeyboardType", "2");
            }
            else
            {
                CallIDEJsCode("SetKeyboardType", "1");
            }
        }

        /// <summary>
        /// Ignored while English is locked. Otherwise it switches the keyboard type, tells the
        /// page, closes the panel with refocus and reports the switch; choosing the system keyboard
        /// also turns off the page's keyboard listener with "0".
        /// </summary>
        public virtual void OnChangeKeyboardType(bool isDiyKeyboard)
        {
            if (!lockEnglish)
            {
                Debug.Log("OnChangeKeyboardType  " + isDiyKeyboard);

                useDiyKeyboard = isDiyKeyboard;
                NoticeWebKeyboardType();
              
                    CloseQuickInputView(true);
              
                UpdateWebEditorStatus();
                if (useDiyKeyboard)
                {
                    AddPythonQuickInputSensor("learning_class_keyboard_switching", "context_state", "open");
                }
                else
                {
                    AddPythonQuickInputSensor("learning_class_keyboard_switching", "context_state", "close");
                    CallIDEJsCode("EnableKeyboardListener", "0");
                }
            }
        }

        /// <summary>
        /// Marks the editor focused and the IDE as the target; the custom keyboard opens
        /// automatically only when the panel is hidden, the custom keyboard is selected and no
        /// guide is running.
        /// </summary>
        public virtual void OnEditorFocus()
        {
            IdeWebInFoucs = true;
            KeyboardInputAreaType = InputAreaType.IDE;

            if (_appProxy == null)
            {
                _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            }

            if (!quickInputView.visible &&
                useDiyKeyboard && _appProxy.curGuideType == GeneGuideType.None) //引导状态屏蔽键盘打开
            {
                TouchScreenKeyboard.hideInput = false;
                OnIDEFocusOpenKeyboard();
            }
        }

        /// <summary>
        /// The target area is set before the keyboard opens so that its keys go to the stage field.
        /// On focus loss the panel closes only if the stage was still the target, then the IDE
        /// becomes the target again.
        /// </summary>
        public virtual void OnStageInputFieldFocusUpdate(bool open)
        {
            if (open)
            {
                KeyboardInputAreaType = InputAreaType.Stage;
                OpenDiyKeyBoardView();
                if (_codeIdeCommonViewController != null &&
                    _codeIdeCommonViewController.CodeCommonInfo != null &&
                    _codeIdeCommonViewController.CodeCommonInfo.RunInWindowState ==
                    CodeCommonInfo.runInWindowState.Open)
                {
                    AddSensorOpenKeyBoard("Stage_window");
                }
                else
                {
                    AddSensorOpenKeyBoard("Stage");
                }
            }
            else
            {
                if (KeyboardInputAreaType == InputAreaType.Stage)
                {
                    CloseQuickInputView(false);
                }

                KeyboardInputAreaType = InputAreaType.IDE;
            }
        }

        /// <summary>
        /// Same flow as the stage handler, for the answer field and its own analytics positions.
        /// </summary>
        public virtual void OnAnswerInputFieldFocusUpdate(bool open)
        {
            if (open)
            {
                KeyboardInputAreaType = InputAreaType.Answer;
                OpenDiyKeyBoardView();
                if (_codeIdeCommonViewController != null &&
                    _codeIdeCommonViewController.CodeCommonInfo != null &&
                    _codeIdeCommonViewController.CodeCommonInfo.RunInWindowState ==
                    CodeCommonInfo.runInWindowState.Open)
                {
                    AddSensorOpenKeyBoard("Answer_window");
                }
                else
                {
                    AddSensorOpenKeyBoard("Answer");
                }
            }
            else
            {
                if (KeyboardInputAreaType == InputAreaType.Answer)
                {
                    CloseQuickInputView(false);
                }

                KeyboardInputAreaType = InputAreaType.IDE;
            }
        }

        /// <summary>
        /// The current event system's input module, or null when there is no event system or no
        /// module.
        /// </summary>
        BaseInput input => EventSystem.current && EventSystem.current.currentInputModule ? EventSystem.current.currentInputModule.input : null;
        
        
        /// <summary>
        /// Reads the IME composition text from that input, or from UnityEngine.Input when none is
        /// available.
        /// </summary>
        private string compositionString =>
            input != null ? input.compositionString : Input.compositionString;
        private string lastCompositionString = "";
        /// <summary>
        /// In system-keyboard mode, sends the composition text to the page only when it differs
        /// from the last one sent; an explicit browser gets the call directly, otherwise
        /// CallIDEJsCode is used.
        /// </summary>
        public void UpdateIDECompositionString(VeryFS.Framework.Runtime.EmbeddedBrowser brower = null)
        {
            if (!useDiyKeyboard)
            {
                if (compositionString != lastCompositionString)
                {

                    if (brower != null)
                    {
                        brower?.EvaluateJavaScript("InsertCompositionString(\"" + EscapeJsString(compositionString) + "\")", (data) =>
                        {
                        }, true);
                    }
                    else
                    {
                        CallIDEJsCode("InsertCompositionString", compositionString);
                    }


                    UnityEngine.Debug.Log("UpdateIDECompositionString :" + compositionString);
                    lastCompositionString = compositionString;
                }
            }
        }

        /// <summary>
        /// Sends the tip notification once: the flag is cleared on the first call that sees it set
        /// while the custom keyboard is active.
        /// </summary>
        public void ShowDravilixKeyboardTip()
        {
            if (needPlayDravilixKeyboardTip && useDiyKeyboard)
            {
                needPlayDravilixKeyboardTip = false;
                VeryFacade.Instance.SendNotification("EVT_SHOW_DRAVILIX_KEYBOARD_TIP");
            }
        }

        public bool UnitInitKeyboardType(bool bluetoothConnect = false)
        {
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;

            if (!appProxy.HasCheckBluetoothKeyboard)
            {
                appProxy.HasCheckBluetoothKeyboard = true;
                var curUnit = appProxy.GetLearningUnitDetailItem();
            }

            return false;

        }
          /// <summary>
          /// A key-down reported by the editor closes the custom keyboard page if it is showing;
          /// the snippet page stays open.
          /// </summary>
          public void OnEditorKeyDown()
        {
            if (useDiyKeyboard)
            {
                if (quickInputView.visible && showDiyKeyboard)
                {
                    CloseQuickInputView(false);
                }
            }
        }

        /// <summary>
        /// Closes the panel with refocus only when a close is pending, no capture is running, more
        /// than 15 frames have passed since lastBlurFrame, the IDE is the target and no screen
        /// capture is flagged. Example: lastBlurFrame 100 closes at frame 116 but not at 115.
        /// </summary>
        public virtual void CheckBlurCloseQuickInput()
        {
            var frame = Time.frameCount;
            if (needBlurCloseQuickInput && !inCapture)
            {
                if (frame - lastBlurFrame > 15)
                {
                    needBlurCloseQuickInput = false;

                        if (KeyboardInputAreaType == InputAreaType.IDE && !UIUtil.MortonScreenCapture)
                            CloseQuickInputView(true);
                }
            }
        }
       
        /// <summary>
        /// Blocks blur-driven closing while a capture runs and drops any pending close request.
        /// </summary>
        public void HookBeginCapture()
        {
            inCapture = true;
            needBlurCloseQuickInput = false;
        }

        /// <summary>
        /// Ends the capture, drops any pending close request and closes the panel unless a screen
        /// capture is flagged.
        /// </summary>
        public void HookEndCapture()
        {
            inCapture = false;
            needBlurCloseQuickInput = false;
            if (!UIUtil.MortonScreenCapture)
                CloseQuickInputView();
        }

        //内在实现其实也不难支撑，主要是前端的标点实在太少
        //无法显示所有特殊字符
        //切记！！！！！一定不能出现emoj表情，会导致chart bug
        public static string cppSymbolChars = ";<>=(){}\"+-*/%,'![]&|:.@~$_#?^\\《》…¥、          "; //应政策下来的指令，需要变动常用项
        /// <summary>
        /// Character order used by ReplaceSymbolOrder: positions 0 to 11 go to the keyboard symbol
        /// keys and the header, and positions 12 to 35 go to the extra-symbol page.
        /// </summary>
        public static string pythonSymbolChars = "()=':+-*/><,.\"@~$_%[]{}#&|!?^\\;《》…¥、          ";
        /// <summary>
        /// Relabels the symbols from one layout string. Example with cppSymbolChars: ';' goes to
        /// btn_symbol1 and the first header item, and index 12, '/', goes to the first extra
        /// symbol. The string must hold at least 36 characters and at least as many as headEnList
        /// has items.
        /// </summary>
        public void ReplaceSymbolOrder(string symbolChars)
        {
            for (int i = 0; i < 12; i++)
            {
                diyKeyboard.GetChild("btn_symbol" + (i + 1)).asCom.text = symbolChars[i].ToString();
            }

            for (int i = 0; i < headEnList.numItems; i++)
            {
                var symbolChar = headEnList.GetChildAt(i).asButton;
                symbolChar.title = symbolChars[i].ToString();
            }

            for (int i = 0; i < 24; i++)
            {
                var btnTemp = moreSymbols.GetChild("btn_symbol" + (i + 1)).asButton;
                btnTemp.title = symbolChars[i + 12].ToString();
            }
        }
        
        /// <summary>
        /// Tracks the low-age "show comments" toggle; it is reset to false on register and after
        /// each rebuild.
        /// </summary>
        private bool showAllDescs = false;
        /// <summary>
        /// Flips the state, the button's "open" page and every item's description together, so the
        /// three stay in step.
        /// </summary>
        private void OnLowAgeShowCommentClicked()
        {
            if (showAllDescs){
                showAllDescs = false;
                btnShowCommentCtrl.SetSelectedPage("false") ;
                SetAllDescOpenState(false);
            }else{
                showAllDescs = true;
                btnShowCommentCtrl.SetSelectedPage("true") ;
                SetAllDescOpenState(true);
            }
        }
        
        
        /// <summary>
        /// Stores the comment and bulk-delete options and computes the low-age width as the normal
        /// width minus the mission width; for example 1920 - 320 = 1600. InitLowAgeOnCreate should
        /// run first, because it sets the normal width.
        /// </summary>
        public virtual void LowAgeOnRegister(bool enableMobileComment,bool defaultMobileComment,bool bulkDeleteEnabled,float missionWidth,bool _useLowAgeUI )
        {
            _lowAgeQuickViewWidth = _normalQuickViewWidth - missionWidth;

            this.enableMobileComment = enableMobileComment;
            this.defaultMobileComment = defaultMobileComment;
            this.bulkDeleteEnabled = bulkDeleteEnabled;
            lastPcDescUrl = "";
            
            useLowAgeUI = _useLowAgeUI;
            if (lowAgeCtrl != null)
            {
                quickCodeDescLow.visible = false;
                if (useLowAgeUI)
                {
                    lowAgeCtrl.SetSelectedPage("true");
                }
                else
                {
                    lowAgeCtrl.SetSelectedPage("false");
                }
            }
            btnLowAgeShowComment.visible = false;
            showAllDescs = false;
        }
        
        /// <summary>
        /// Bulk delete is enabled in the page only when the low-age layout and the option are both
        /// on; the call always sends "1" or "0".
        /// </summary>
        public void SetBulkDeleteAll()
        {
            if (useLowAgeUI && bulkDeleteEnabled)
                CallIDEJsCode("EnalbledDeleteAll", "1");
            else
            {
                CallIDEJsCode("EnalbledDeleteAll", "0");
            }
        }
        private Controller lowAgeCtrl;
        private Controller btnShowCommentCtrl;

        private GComponent lowAgeFirstTitle;
        protected GComponent quickCodeDescLow;
        private Transition quickCodeDescLowTransition;
        private GButton btnLowAgeShowComment;

        /// <summary>
        /// Binds the low-age widgets only when the panel has a "lowAgeView" child. The low-age
        /// space, enter, delete, run, stop, download, reset and keyboard buttons either send
        /// ExecCommand codes directly or invoke the matching normal button's click.
        /// </summary>
        protected virtual void InitLowAgeOnCreate()
        {
            // 设计变更，修改为固定窗口大小，不再自动延长
            _normalQuickViewWidth = _rootView.width;
            var lowAgeView = quickInputView.GetChild("lowAgeView");
            if (lowAgeView != null)
            {
                lowAgeCtrl = quickInputView.GetController("lowAge");
                if (lowAgeCtrl != null)
                {
                    lowAgeCtrl.SetSelectedPage("false");
                }
                
                btnLowAgeShowComment = quickInputView.GetChild("btnShowComment").asButton;
                btnShowCommentCtrl = btnLowAgeShowComment.GetController("open");
                btnLowAgeShowComment.onClick.Set(OnLowAgeShowCommentClicked);
                lowAgeFirstTitle = quickInputView.GetChild("firstDesc_low").asCom;
                quickCodeDescLow = quickInputView.GetChild("codeDescLow").asCom;
                quickCodeDescLowTransition = quickCodeDescLow.GetTransition("loading");
                // Play(-1, 0, null) repeats the loading transition indefinitely with no delay.
                quickCodeDescLowTransition.Play(-1, 0, null);

                // 设计变更修改按钮映射
                var btnSpace = quickInputView.GetChild("btn_space_low");
                // Space, enter and delete map to ExecCommand "1", "2" and "3", sent unencoded with
                // the tags "#space", "#enter" and "#del".
                btnSpace.onClick.Set(() =>
                {

                    QuickInsertCode("1", "#space", "ExecCommand",false);
                });

                var btnEnter = quickInputView.GetChild("btn_enter_low");
                btnEnter.onClick.Set(() =>
                {
                    QuickInsertCode("2", "#enter", "ExecCommand", false);
                });

                var btnDel = quickInputView.GetChild("btn_del_low");
                btnDel.onClick.Set(() =>
                {
                    QuickInsertCode("3", "#del", "ExecCommand", false);
                });
                
                // The run and stop mirrors are wired only in soft mode.
                if(isSoft)
                {
                    var btnRun = quickInputView.GetChild("btn_run");
                    var btnRunLow = quickInputView.GetChild("btn_run_low");
                    btnRunLow.onClick.Set(() =>
                    {
                        btnRun.onClick.Call();
                    });
                    var btnStop = quickInputView.GetChild("btn_stop").asButton;
                    var btnStopLow = quickInputView.GetChild("btn_stop_low").asButton;
                    btnStopLow.onClick.Set(() =>
                    {
                        btnStop.onClick.Call();
                    });
                
                }
               
                var btnDownload = quickInputView.GetChild("btn_download");
                var btnDownloadLow = quickInputView.GetChild("btn_download_low");
                btnDownloadLow.onClick.Set(() =>
                {
                    btnDownload.onClick.Call();
                });

                var btnReset = quickInputView.GetChild("btn_reset");
                var btnResetLow = quickInputView.GetChild("btn_reset_low");
                btnResetLow.onClick.Set(() =>
                {
                    btnReset.onClick.Call();
                });

                var btnKeyBoard = quickInputView.GetChild("btn_keyboard");
                var btnKeyBoardLow = quickInputView.GetChild("btn_keyboard_low");
                btnKeyBoardLow.onClick.Set(() =>
                {
                    btnKeyBoard.onClick.Call();
                });
            }
        }
        
        /// <summary>
        /// Default widths, replaced by the root width in InitLowAgeOnCreate and by the subtraction
        /// in LowAgeOnRegister.
        /// </summary>
        private float _lowAgeQuickViewWidth = 1600;
        private float _normalQuickViewWidth = 1920;

        /// <summary>
        /// The narrower low-age width applies only while the low-age layout shows its snippet page;
        /// the custom keyboard always uses the normal width.
        /// </summary>
        public virtual void UpdateQuickViewWidth()
        {
            if(useLowAgeUI && !showDiyKeyboard)
            {
                quickInputView.width = _lowAgeQuickViewWidth;
            }
            else
            {
                quickInputView.width = _normalQuickViewWidth;
            }
        }

        /// <summary>
        /// Does nothing when the panel has no "lowWords" list.
        /// </summary>
        protected virtual void RemoveLowAgeQuickInputCodeItem()
        {
            var quickInputWords = quickInputView.GetChild("lowWords");
            if (quickInputWords != null)
            {
                var quickInputWordsList = quickInputWords.asList;
                quickInputWordsList.RemoveChildrenToPool();
            }
        }
        /// <summary>
        /// Fills the low-age list with the same grouping rules as AddQuickInputCodeItem, but a
        /// leading TILE becomes the fixed header title instead of a row. Each button is sized to
        /// its text, and all descriptions are collapsed afterwards. Requires a non-empty template
        /// list.
        /// </summary>
        protected virtual void AddLowAgeQuickInputCodeItem(List<CodeCommonTemplate> codeTemplates)
        {
            var quickInputWords = quickInputView.GetChild("lowWords").asList;
            quickInputWords.RemoveChildrenToPool();
            quickInputView.width = _lowAgeQuickViewWidth;

            int i = 0;
            var firstTemp = codeTemplates[i];
            if (firstTemp.codeTemplateType == "CODE")
            {
                lowAgeFirstTitle.GetChild("title").asTextField.text = "快捷输入";
            }else
            {
                lowAgeFirstTitle.GetChild("title").asTextField.text = firstTemp.showText;
                // The leading TILE is consumed as the header title, so the loop starts at the
                // second template.
                i++;
            }

            GComponent codeInputView = null;
            GList codesInputList = null;

            for (; i < codeTemplates.Count; i++)
            {
                var codeTemp = codeTemplates[i];
                if (codeTemp.codeTemplateType == "CODE")
                {
                    if (codeInputView == null)
                    {
                        codeInputView =
                            quickInputWords.GetFromPool(FairyAssetAddrPre + "QuickInputCodeNewList").asCom;

                        codeInputView.width = quickInputWords.width - 10;
                        codesInputList = codeInputView.GetChild("list").asList;
                        codesInputList.width = codeInputView.width;                    

                        codesInputList.RemoveChildrenToPool();

                    }

                    if (codesInputList.numItems == 0)
                    {
                        quickInputWords.AddChild(codeInputView);
                    }

                    GButton codeItem =
                        codesInputList.GetFromPool(FairyAssetAddrPre + "QuickInputNewCode").asButton;


                    var t = codeItem.GetChild("title").asTextField;
                    t.text = codeTemp.showText;

                    // Buttons are 40 units wider than their title text.
                    codeItem.width = t.width + 40;

                    codeItem.GetController("openDesc").SetSelectedPage("false");

                    codeItem.onRollOver.Set(() =>
                     {
                         SetCodeDescLowInfo(codeTemp, codeItem);
                     });
                    codeItem.onRollOut.Set(() =>
                    {
                        quickCodeDescLow.visible = false;
                    });

                    codeItem.onClick.Set(() =>
                    {
                        // Low-age snippets are inserted through the page's QuickInput function,
                        // Base64-encoded.
                        QuickInsertCode(codeTemp.content, codeTemp.showText, "QuickInput", true);
                    });

                    codesInputList.AddChild(codeItem);
                }
                else if (codeTemp.codeTemplateType == "TILE")
                {
                    if (codesInputList != null && codesInputList.numItems > 0)
                    {
                        codesInputList.ResizeToFit();
                        codeInputView = null;
                        codesInputList = null;
                    }

                    GComponent titleCom =
                        quickInputWords.GetFromPool(FairyAssetAddrPre + "QuickInputTitle").asCom;
                    titleCom.GetChild("title").asTextField.text = codeTemp.showText;
                    quickInputWords.AddChild(titleCom);
                }
                else
                {
                    if (codesInputList != null && codesInputList.numItems > 0)
                    {
                        codesInputList.ResizeToFit();
                        codeInputView = null;
                        codesInputList = null;
                    }
                }
            }
            // A rebuild always starts with descriptions collapsed and the toggle off, so new items
            // match the button.
            btnShowCommentCtrl.SetSelectedPage("false");
            showAllDescs = false;
            SetAllDescOpenState(false);

            if (codesInputList != null)
            {
                codesInputList.ResizeToFit();
            }
        }

        /// <summary>
        /// Puts the bubble's x at the button's horizontal centre and its y half the bubble's height
        /// plus 17 units above the button's top, in panel coordinates.
        /// </summary>
        private void UpdatePcLowDescPos(GComponent codeItem)
        {
            Vector2 w = codeItem.LocalToGlobal(new Vector2(0f, 0f));
            Vector2 q = quickInputView.GlobalToLocal(w);
            quickCodeDescLow.x = q.x + codeItem.width / 2;
            quickCodeDescLow.y = q.y - quickCodeDescLow.height / 2 - 17;// 17是描述相对批注点的偏移量
            
        }
        private string lastPcDescUrl = "";
        /// <summary>
        /// Shows the hover bubble for a low-age button. Text descriptions size the bubble to the
        /// text plus 40. Image descriptions reuse the last image at once when the URL matches;
        /// otherwise they show an 84 by 84 placeholder and resize once the download finishes.
        /// </summary>
        private void SetCodeDescLowInfo(CodeCommonTemplate codeTemp, GComponent codeItem)
        {
            var showPic = quickCodeDescLow.GetController("isPic");
            if (string.IsNullOrEmpty(codeTemp.coverImageUrl))
            {
                showPic.SetSelectedPage("false");
                lastPcDescUrl = "";
                if (string.IsNullOrEmpty(codeTemp.description))
                {
                    quickCodeDescLow.visible = false;
                }
                else
                {
                    quickCodeDescLow.GetChild("title").asTextField.text = codeTemp.description;
                    quickCodeDescLow.width = quickCodeDescLow.GetChild("title").asTextField.width + 40;
                    UpdatePcLowDescPos(codeItem);
                    quickCodeDescLow.visible = true;
                }
            }
            else
            {
                showPic.SetSelectedPage("true");
                // The same URL as the last successful download is shown without reloading.
                if (lastPcDescUrl == codeTemp.coverImageUrl)
                {
                    //返回后不刷新立即显示
                    UpdatePcLowDescPos(codeItem);
                    quickCodeDescLow.visible = true;
                }
                else
                {
                    CustomGLoader picLoader = quickCodeDescLow.GetChild("icon").asLoader as CustomGLoader;
                    quickCodeDescLow.GetController("loadover").SetSelectedPage("false");
                    // Placeholder layout until the download finishes: an 84 by 84 image at x 8
                    // inside a 100-wide bubble.
                    picLoader.SetSize(84, 84);
                    quickCodeDescLow.width = 100;
                    picLoader.x = 8;

                    UpdatePcLowDescPos(codeItem);
                    quickCodeDescLow.visible = true;
                    picLoader.DownloadCallback = (isOk, texture) =>
                    {
                        if (isOk)
                        {
                            if (texture != null)
                            {
                                //隐藏转圈
                                quickCodeDescLow.GetController("loadover").SetSelectedPage("true");

                                lastPcDescUrl = picLoader.url;
                                //等比缩放，最大330
                                float w = texture.width;
                                float h = texture.height;
                                // The width is scaled to the loader's height and clamped to 1 to
                                // 330. Example: a 200 by 100 texture at height 84 gives 168, so
                                // the bubble is 184 wide.
                                float scale = picLoader.height / h;
                                float scaleW = w * scale;
                                scaleW = Mathf.Clamp(scaleW,1,330);
                                picLoader.width = scaleW;
                                picLoader.x = 8;

                                quickCodeDescLow.width = scaleW + 16;
                               
                                UpdatePcLowDescPos(codeItem);
                            }
                        }
                    };
                    // Clearing the icon before assigning the URL makes the assignment a change of
                    // value.
                    quickCodeDescLow.icon = "";
                    quickCodeDescLow.icon = codeTemp.coverImageUrl;
                }
            }
        }

        /// <summary>
        /// Fills a low-age button's description. Text uses "--" when empty and widens the button to
        /// fit. Images get a loading animation and an 84 by 84 loader, with the final sizing left
        /// to FixLowAgeQuickInputPicItem when the download succeeds.
        /// </summary>
        private void AddCodeItemDesc(GComponent codeItem, GTextField textField
            , CodeCommonTemplate codeTemp, GList codeGList)
        {
            var descItem = codeItem.GetChild("desc").asLabel;
            var showPic = descItem.GetController("isPic");

            var loadingAnim = descItem.GetTransition("loading");
            if (loadingAnim != null && loadingAnim.playing)
                loadingAnim.Stop();
            if (string.IsNullOrEmpty(codeTemp.coverImageUrl))
            {
                showPic.SetSelectedPage("false");

                if (string.IsNullOrEmpty(codeTemp.description))
                    descItem.GetChild("title").asTextField.text = "--";
                else
                    descItem.GetChild("title").asTextField.text = codeTemp.description;

                FixLowAgeQuickInputTxtItem(codeItem, descItem);
            }
            else
            {
                //这个控制右上的magic图片，目前不做区分
                showPic.SetSelectedPage("true");
                descItem.GetController("loadover").SetSelectedPage("false");

                CustomGLoader picLoader = descItem.GetChild("icon").asLoader as CustomGLoader;
                picLoader.SetSize(84, 84);
                loadingAnim.Play(-1, 0, null);
                // Short titles get a 100-wide button with the title centred, for example width 40
                // gives x 30. Longer titles widen the button and centre the image, for example 120
                // gives width 160 and image x 38.
                if (textField.width <= 60)
                {
                    codeItem.width = 100;
                    picLoader.x = 8;
                    descItem.width = 100;
                    textField.x = (100 - textField.width) / 2;
                }
                else
                {
                    codeItem.width = textField.width + 40;
                    descItem.width = codeItem.width;
                    picLoader.x = (descItem.width - 84) / 2;
                    textField.x = 20;
                }
                descItem.icon = "";

                picLoader.DownloadCallback = (isOk, texture) =>
                {
                    if (isOk)
                    {
                        if (texture != null)
                        {
                            //隐藏转圈
                            loadingAnim.Stop();
                            descItem.GetController("loadover").SetSelectedPage("true");
                            float w = texture.width;
                            float h = texture.height;
                            float scale = picLoader.height / h;
                            float scaleW = w * scale;
                            FixLowAgeQuickInputPicItem(codeItem, scaleW, picLoader, codeGList);
                        }
                    }
                };
                descItem.icon = codeTemp.coverImageUrl;
            }
        }

        /// <summary>
        /// Widens the button to the wider of title and description plus 40, for example 80 and 150
        /// give 190.
        /// </summary>
        private void FixLowAgeQuickInputTxtItem(GComponent codeItem, GLabel descItem)
        {
            float tw = codeItem.GetChild("title").asTextField.width;
            float dw = descItem.GetChild("title").asTextField.width;
            float max = Mathf.Max(tw, dw);
            codeItem.width = max + 40;
        }

        /// <summary>
        /// Sizes the button around a downloaded image whose scaled width falls into one of three
        /// ranges, then refits the list. Up to 84 the image keeps its width and is centred under a
        /// wider title: 60 with title 100 gives 116 and x 28. From 330 up it is capped at 330 in a
        /// button at least 340 wide. Between those, for example 200 with title 150, the result is
        /// width 216 and x 8.
        /// </summary>
        private void FixLowAgeQuickInputPicItem(GComponent codeItem, float scaleTextWidth, CustomGLoader picLoader, GList codeGList)
        {
            float descWidth = Mathf.Clamp(scaleTextWidth, 1, 330);
            float titleWidth = codeItem.GetChild("title").asTextField.width;
            if (scaleTextWidth <= 84)
            {
                if (scaleTextWidth >= titleWidth)
                {
                    codeItem.width = scaleTextWidth + 16;
                    picLoader.width = scaleTextWidth;
                    picLoader.x = 8;
                }
                else if (scaleTextWidth < titleWidth)
                {
                    codeItem.width = titleWidth + 16;
                    picLoader.width = scaleTextWidth;
                    picLoader.x = (titleWidth + 16 - scaleTextWidth) / 2;
                }
            }
            else if (scaleTextWidth >= 330)
            {
                if (titleWidth <= 330)
                {
                    codeItem.width = 340;
                    picLoader.width = 330;
                    picLoader.x = 8;
                }
                else
                {
                    codeItem.width = titleWidth + 16;
                    picLoader.width = 330;
                    picLoader.x = (titleWidth + 16 - 330) / 2;
                }
            }
            else
            {
                float max = Mathf.Max(titleWidth, scaleTextWidth);
                codeItem.width = max + 16;
                picLoader.width = scaleTextWidth;
                picLoader.x = (max + 16 - scaleTextWidth) / 2;
            }
            codeGList.ResizeToFit();
        }

        /// <summary>
        /// Sets every low-age button to the opened or closed description page with height 190 or
        /// 74, then resizes each group so the list reflows.
        /// </summary>
        private void SetAllDescOpenState(bool open)
        {
            string state = open ? "true" : "false";
            var words = quickInputView.GetChild("lowWords").asList;
            for (int i = 0; i < words.numItems; i++)
            {
                GComponent item = words.GetChildAt(i).asCom;
                GObject listGet = item.GetChild("list");
                if (listGet != null)
                {
                    GList list = listGet.asList;
                    for (int j = 0; j < list.numItems; j++)
                    {
                        var codeItem = list.GetChildAt(j).asCom;
                        codeItem.GetController("openDesc").SetSelectedPage(state);
                        if (open)
                        {
                            codeItem.height = 190;
                        }
                        else
                        {
                            codeItem.height = 74;
                        }
                    }
                    listGet.asList.ResizeToFit();
                }
            }
        }

        /// <summary>
        /// Themes the low-age list, its scrollbar, its function keys, the comment button and the
        /// bubble; returns early when there is no "lowWords" list.
        /// </summary>
        protected void SetLowAgeTheme(string theme)
        {
            var lowAgeView = quickInputView.GetChild("lowWords");
            if (lowAgeView == null) return;
            var words = quickInputView.GetChild("lowWords").asList;
            if (words.scrollPane != null)
            {
                var vtScrollBar = words.scrollPane.vtScrollBar;
                vtScrollBar.GetController("theme").SetSelectedPage(theme);
            }

            for (int i = 0; i < words.numItems; i++)
            {
                GComponent item = words.GetChildAt(i).asCom;
                GObject listGet = item.GetChild("list");
                if (listGet != null)
                {
                    GList list = listGet.asList;
                    for (int j = 0; j < list.numItems; j++)
                    {
                        var codeItem = list.GetChildAt(j).asCom;
                        codeItem.GetController("theme").SetSelectedPage(theme);
                    }
                }
                else
                {
                    item.GetController("theme").SetSelectedPage(theme);
                }
            }

            quickInputView.GetChild("btn_del_low").asCom.GetController("theme").SetSelectedPage(theme);
            quickInputView.GetChild("btn_space_low").asCom.GetController("theme").SetSelectedPage(theme);
            quickInputView.GetChild("btn_enter_low").asCom.GetController("theme").SetSelectedPage(theme);

            btnLowAgeShowComment?.GetController("theme").SetSelectedPage(theme);
            quickCodeDescLow?.GetController("theme").SetSelectedPage(theme);
        }
        
        /// <summary>
        /// Resets the loader to a square and releases its image at once.
        /// </summary>
        private void ReleaseQuickInputLowAgeImages(GComponent codeItem)
        {
            CustomGLoader picLoader = codeItem.GetChild("desc").asCom.GetChild("icon").asLoader as CustomGLoader;
            picLoader.width = picLoader.height;
            picLoader.ReleaseImmediate();
        }
        /// <summary>
        /// Releases each low-age button's image before returning the items to the pool; skipped
        /// when the panel has no "lowWords" list.
        /// </summary>
        protected void OnRemoveLowAgeQuickInput()
        {
            var lowAgeView = quickInputView.GetChild("lowWords");
            if (lowAgeView == null) return;
            var words = quickInputView.GetChild("lowWords").asList;
            for (int i = 0; i < words.numItems; i++)
            {
                GComponent item = words.GetChildAt(i).asCom;
                GObject listGet = item.GetChild("list");
                if (listGet != null)
                {
                    GList list = listGet.asList;
                    for (int j = 0; j < list.numItems; j++)
                    {
                        var codeItem = list.GetChildAt(j).asCom;
                        ReleaseQuickInputLowAgeImages(codeItem);
                    }
                }
            }
            words.RemoveChildrenToPool();
        }
    }
}
