using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Cysharp.Threading.Tasks;
using FairyGUI;
using Hetu.Block;
using Hetu.IDE;
using LitJson;
using PureMVC.Interfaces;
using Newtonsoft.Json;
using Scripts.Hotfix;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using VeryFS.Utilities.Log;
using StringUtil = Scripts.Brush.StringUtil;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using UnityEngine.Rendering;
using ZenFulcrum.EmbeddedBrowser;
using Debug = UnityEngine.Debug;
using FileSystemExtent = VeryFS.Framework.Runtime.FileSystemExtent;
using Dravilix.Morton3D.Player;

namespace Scripts.Hotfix {
public partial class CppNewCodeViewController : ScratchMortonViewController, ICodeIdeViewController
{
    // The embedded stage's layers, and the pending OJ-input callback.
    private GComponent _EmbedStage;
    private GComponent _Stage;
    private GButton _ScaleStage;
    private bool _isNeedRegCallBack;
    private Action<string, bool, bool> _regCallBack;

    //需要返回当前编辑代码
    public async FSTask<byte[]> GetCodeDraft()
    {
#if UNITY_EDITOR && CCScratch && (UNITY_WEBGL || UNITY_EDITOR_OSX || UNITY_EDITOR_WIN)
        UnityEngine.Debug.LogError("C++版暂不支持这个接口调用");
        return default(byte[]);
#else
        var sb            = new System.Text.StringBuilder();
        var editorContent = await GetEditorString();
        sb.Append(editorContent);
        var bytes = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
        
        
        byte[] fileBuff = null;
        if (openCodePages != null && openCodePages.Count > 1)
        {
            int i = 0;
            foreach (var openCodePage in openCodePages)
            {
                if (i == 0)
                {
                    i++;
                    continue;
                }
                
                string filePath = openCodePage;
                string path = null;
                List<BlockItemInfo> blockItemInfos = FileSystemExtent.Instance.GetFileBlocksInfo(VirtualConst.ROOT_SETTING + "/" + filePath, out path);
                foreach (var blockItemInfo in blockItemInfos)
                {
                    path = path.Replace("/home/code/", "");
                }
                if (blockItemInfos != null && blockItemInfos.Count == 0)
                {
                    OpenFileError("Cpp/CodeIde::GetCodeDraft角色Python代码读取失败！");
                    UnityEngine.Debug.LogErrorFormat("角色Python代码读取失败！fileName=" + VirtualConst.ROOT_SETTING + "/" + filePath);
                }
                else
                {
                    int blockIndex = 0;
                    foreach (var blockInfo in blockItemInfos)
                    {
                        var openFileContent =  FileSystemExtent.Instance.OpenFileFromBlocksInfos(blockInfo.BlokInfo);
                        var result = new byte[openFileContent.Length + 1];
                        result[0] = (byte)FileContentTypeEx.FloatPython;
                        ByteUtil.PushFront(result, openFileContent.Length);
                        blockIndex++;

                        if (blockIndex > 1)
                        {
                            //暂时不支持多个blockinfo的情况。如果发现，将该文件转移到root目录下，只使用第一个block's
                            OpenFileError("Cpp/CodeIde::GetCodeDraft角色Python代码读取失败操作的图片文件块数大于1！");
                            UnityEngine.Debug.LogErrorFormat("OpenFile操作的图片文件块数大于1！{0}", blockInfo.BlokInfo[0].Path);
                        }
                        fileBuff = result;
                    }
                }
            }
        }

        return await FSTask<byte[]>.Create(() =>
        {
            return bytes;
        });
#endif
    }

    /// <summary>
    /// 获取代码标签列表，如果模式不支持多代码文件，返回null
    /// </summary>
    /// <returns></returns>
    public List<string> GetCodeList()
    {
        return openCodePages;
    }

    //选择具体的一个代码文件
    public void OnSelectCode(string fileName)
    {
        //显示代码编辑器
        groupBtns.visible = true;
        if (curOpenFileName == fileName)
        {
            RefreshCodeItem();
        }
        else
        {
            SaveEditingStrToMem(curOpenFileName,()=>
            {
                curOpenFileName = fileName;
                CheckCurOpenFile();
                RefreshCodeItem();
            });
        }
    }

    public void OnSelectCode(int index)
    {
        var fileName = openCodePages[index];
       OnSelectCode(fileName);
    }

    public void CloseSelectCode(int index)
    {
        StopRun(false);
        SaveEditingStrToMem(curOpenFileName,()=>
        {
            RemoveItemFromCodeFileList(index);
        });
    }

    public GGroup groupBtns { get; set; }

    public void RefreshCodeItem()
    {
        onRefreshCodeItem?.Invoke(curOpenFileName);
        SetEditorByOpenName();
    }

    public async FSTask LoadSB3Player(string sb3Url, bool unloadLast = false)
    {
        if (SceneController.Instance.isPushScene) return;
        if (unloadLast)
            sb3Url = string.Empty;
        
        if (_cppCodeCommonInfo.fullScreenCodeTurtle) return;

        _Stage = _Worker.GetChild("图  层  容  器") as GComponent;

        GComponent gLayer;

        if (AvailablePlatform.currningPlatform == SupportPlatform.Mobile)
        {
            gLayer = (UIPackage.CreateObject("CodeProject", "C++StageCom") as GComponent);
            ((GTextField)gLayer.GetChild("WaterMarkAtul")).text = _cppCodeCommonInfo.stageWaterText;
            GComponent webLayer = gLayer.GetChild("WebLayer").asCom;

            LogManager.LogEventy(15, "显示分层乌龟面板或者图表显示面板");

            if (!_cppCodeCommonInfo.isScratch)
            {
                Facade.SendNotification("EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE", true);

            
            }


            _Stage.AddChild(gLayer);

            _EmbedStage = gLayer.GetChild("EmbedStage") as GComponent;
            _ideWebviewCom = (gLayer.GetChild("IDEWebView") as GImage);
            _webH5ViewCom = gLayer.GetChild("WebH5View") as GImage;


            if (_EmbedStage.asCom.scrollPane != null)
            {
                _EmbedStage.asCom.scrollPane.onDrag.Add(new EventCallback0(() =>
                {
                    if (_EmbedStage.asCom.scrollPane.isDragged)
                        ScrollStage(_EmbedStage.asCom.scrollPane.touchDragMoveVector.x, _EmbedStage.asCom.scrollPane.touchDragMoveVector.y);


                }));
            }


            _ideWebviewCom.visible = true;



            _webH5ViewCom_View = webLayer.GetChild("HTMLView") as GComponent;

            _webH5Browser.SetVisible(true);
            _webH5ViewCom_View.visible = true;
            _webH5ViewCom_View.alpha = 1f;
            Texture webViewTexture = Resources.Load<Texture>("webView/1");
            string webViewName = "1";
            if (!_cppCodeCommonInfo.isScratch) {
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict["常规android"] = "1";
                if (_cppCodeCommonInfo.isTeacherMode)
                {
                    dict["教师机"] = "2";
                    dict["教师机loc1"] = "3";
                    dict["教师机loc2"] = "4";
                }
                else {
                    dict["学生机"]      = "5";
                    dict["学生机2-4"]      = "6";
                    dict["学生机2-4b"]      = "7";
                    dict["学生机1-2"]      = "8";
                }

                foreach (var strName in dict)
                {
                    if (_cppCodeCommonInfo.priFabTypeBean.name.Contains(strName.Key))
                    {
                        webViewName = strName.Value;
                    }
                }

                webViewTexture = Resources.Load<Texture>("webView/" + webViewName);
            }
            _webH5ViewCom.texture = new NTexture(webViewTexture); 
            gLayer.GetChild("BGMask").visible = true;
        }
        else
        {
            gLayer = (UIPackage.CreateObject("CodeProject", "CppStageCom") as GComponent);
            gLayer.GetChild("BGMask").visible = true;
            ((GTextField)gLayer.GetChild("WaterMarkAtul")).text = _cppCodeCommonInfo.stageWaterText;
            _Stage.AddChild(gLayer);

            _EmbedStage = gLayer.GetChild("EmbedStage") as GComponent;
            _ideWebviewCom = gLayer.GetChild("IDEWebView") as GImage;
            _webH5ViewCom = gLayer.GetChild("WebH5View") as GImage;
            SetStageMask(true);


            // 面板缩放限制
            if (AvailablePlatform.currningPlatform == SupportPlatform.PC)
            {
                _ScaleStage = gLayer.GetChild("RDragArea") as GButton;
                _ScaleStage.onTouchBegin.Add(OnClickScaleStage);
                _ScaleStage.onDragMove.Add(OnDragScaleStage);
                _ScaleStage.onTouchEnd.Add(OnReleaseDragArea);
            }
        
            // 乌龟画布拖拽
            if (_EmbedStage.asCom.scrollPane != null)
            {
                _EmbedStage.asCom.scrollPane.onDrag.Add(new EventCallback0(() =>
                {
                    if (_EmbedStage.asCom.scrollPane.isDragged)
                        ScrollStage(_EmbedStage.asCom.scrollPane.touchDragMoveVector.x, _EmbedStage.asCom.scrollPane.touchDragMoveVector.y);
                }));
            }
           
        }
        
        VirtualConst currVirtualConst =
            VirtualConst.currentVirtualConst[VirtualConst.currPriFabTypeMode];
        _canvusScaleLimitMax = currVirtualConst._canvusScaleLimitMax;
        _canvusScaleLimitMin = currVirtualConst._canvusScaleLimitMin;

        if (_flashAreas == null)
        {
            _flashAreas = new System.Collections.Generic.Dictionary<string, FlashArea>();
            _flashAreas.Add("", null);
            _flashAreas.Add("TURTLE", new FlashMaterial());
            _flashAreas.Add("SPRITE_SET", new FlashMaterial());
        }

        _flashAreas[""]       = null;
        _flashAreas["INDEX"]  = null;
        _flashAreas["BLOCKS"] = null;
        _flashAreas["TURTLE"].UI.CheckControlWorkAreaSize();
        _flashAreas["SPRITE_SET"].UI.CheckControlWorkAreaSize();

        OnSwitchStage(VirtualConst.STAGETURTLEMODE.ByValue == _stageMode ? "TURTLE" : "DEFAULT");

        turtleController = new TurtleStageController((glcTurtle as GComponent));

        int     cellW = 15;
        ushort     minX  = 0, maxX = 653;
        ushort[,] posColorCounts;
        if (currVirtualConst._stageHalf)
        {
            minX  =  325;
            cellW =  30;
        }

        if (VirtualConst.STAGETURTLEMODE.Full == VirtualConst.currStageTurtleMode)
        {
            cellW = 30;
            maxX  = 325;


            turtleController.SpriteMap.Width  = 653;
            turtleController.SpriteMap.Height = 424;
        }

        turtleController.SpriteMap.size = 1000;
        posColorCounts = new ushort[(int)VirtualConst.VIRTUAL_WIDTH / cellW, (int)VirtualConst.VIRTUAL_HEIGHT / cellW];

        turtleController.SpriteMap.unitPx = cellW;

        for (int x = minX / cellW; x < maxX / cellW && x < posColorCounts.GetLength(0); x++)
            for (int y = 0; y < posColorCounts.GetLength(1); y++)
                posColorCounts[x, y] = 1;

        turtleController.SpriteMap.PixelColorMask = posColorCounts;
        turtleController.SpriteMap.redraw();
        _Stage.visible = true;
        _EmbedStage.visible = false;
        turtleController.RedrawHelper.IsAnsyc = true;

        if (VirtualConst.currPriFabTypeMode == 1 ||
            VirtualConst.currPriFabTypeMode == 6 ||
            VirtualConst.currPriFabTypeMode == 7 ||
            VirtualConst.currPriFabTypeMode == 8) //通用版学生
        {
            turtleController.SpriteMap.DrawGrid();
        }

        //如果是云渲染解决卡顿问题
        if (WebAPI.Instance.isCloudRender)
        {
            turtleController.RedrawHelper.IsAnsyc = false;
        }

        #region 海龟全屏时UI矩阵中心点需要特殊处理，这里两个坐标求平均值得到海龟全屏矩阵中心点
        if (VirtualConst.STAGETURTLEMODE.Full == VirtualConst.currStageTurtleMode&&_mask!=null) {
            int ww1 = (int)(_mask.xMax);
            int ww2 = (int)(_mask.xMin);
            int hh1 = (int)(_mask.yMax);
            int hh2 = (int)(_mask.yMin);
            float middleW = (float)(ww1 + ww2) / 2;
            float middleH = (float)(hh1 + hh2) / 2;
            turtleController.SpriteMap.middleVector = new Vec2(middleW, middleH);
        } else {
            turtleController.SpriteMap.middleVector = new Vec2(turtleController.SpriteMap.Width / 2, turtleController.SpriteMap.Height / 2);
        }
        #endregion

        _EmbedStage.SetPosition((VirtualConst.MAIN_WIDTH - _EmbedStage.width) / 2, _EmbedStage.y, 0);

        SetTurtlePioAreaPos();
    }

    private async FSTask OnResult(string result)
    {
        // OVERRIDE_FLAG:应用层重新适配执行结果（处理换行符的问题）
        result = global::IL2CppUtility.CheckOutStr(result);
        Debug.Log($"playerloader公共库返回cpp输出 {result} Doversion CppVersion");

        PrintToTerminal(result);

        
        //最终结果不包含 EventListener.noInputCallBackCommand（noInput回调发出的命令），执行执行一次等待弹窗。  回调执行过会传 noInputCallbackCommond 直接等待用户下一次输入
        if (!result.Contains(TurtleCmd.WAIT_INPUT))
        {
            TrackTeacherScreenCache.Instance.Add(new TrackTeacherScreenInfo
            {
                EventType = TrackTeacherScreenType.TurtleTake,
                Datas =  new List<string>(1)
                {
                    _courseProxy.CurQuestion.commonInfo.firstQuestionIndex +"."+_courseProxy.CurQuestion.commonInfo.questionIndex.ToString()
                },
                Time = await Server.Now
            });
            WaitInput();
        }

    }

    private void PrintToTerminal(string str, bool error = false)
    {
        if(onPrintTerminal != null)
        {
            var  printStr = str;
            printStr = printStr.CheckOutStr();
            printStr = printStr.CppUBBTextConvert();
            string[] strArr = { "\\n", "\r\n" };
            var strs = printStr.Split(strArr, StringSplitOptions.None);
            for (int i = 0; i < strs.Length; i++)
            {
                onPrintTerminal(strs[i], error);
            }
        }
    }
    private void PrintToTerminal(string[] strs, bool error = false)
    {
        if (onPrintTerminal != null)
        {
            for (int i = 0; i < strs.Length; i++)
            {
                var printStr = strs[i];
                printStr = printStr.CheckOutStr();
                printStr = printStr.CppUBBTextConvert();

                onPrintTerminal(printStr, error);
            }
        }
    }

    private void WaitInput()
    {
        onWaitInput?.Invoke();
    }

    private void StopExcutePython(bool isNeedCallKill = true)
    {
        if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
        {
            AudioModule.ReSetFmodAudio();
        }
        if (!isNeedCallKill)
        {
            _webH5Browser?.SetVisible(false);
            _webH5ViewCom_View.visible = false;
        }
        //这里需要展示文件树 开关
        Facade.SendNotification("EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE", true);
        if (isNeedCallKill)
        {
            this.CallJsCode("Kill");
        }
    }

    //设置当webH5有截图的时候显示这个截图  当iframe加载成功的时候关闭webH5的快照
    private void SetWebH5Snapshot(string url)
    {
        webH5SnapshotUrl = url;
    }

    public void SetErrorLineAndInfo(CPPNewErrorInfo cppNewErrorInfo)
    {
        if (!_cppCodeCommonInfo.errorPositioning || !IsNeedTranslate && _cppCodeCommonInfo.errorTranslateType != ErrorTranslateType.ORIGINAL) return;
        try
        {
            var jsonData = new JsonData();
            jsonData.SetJsonType(JsonType.Array);
            //错误高亮
            if (cppNewErrorInfo != null)
            {
                if (cppNewErrorInfo.ojParserErrorResult != null)
                {
                    if (cppNewErrorInfo.ojParserErrorResult.ParsedErrors != null)
                    {
                        if (this.IsExplainMode && IsNeedPosError)
                        {
                            if (cppNewErrorInfo.cppNewErrorExplainInfo != null)
                            {
                                string errorResult = cppNewErrorInfo.cppNewErrorExplainInfo.explainResult;
                                //拆分成每行
                                var lines = LineRegex.Split(errorResult);
                                for (int i = 0; i < lines.Length; i++)
                                {
                                    var lineJson = new JsonData();
                                    if (LineNumberRegex.IsMatch(lines[i]))
                                    {
                                        try
                                        {
                                            var lineText = LineNumberRegex.Match(lines[i]).Value;
                                            lineJson["row"] = LineNumberRegex.Match(lines[i]).Groups[1].Value;
                                            var strErrorMessage = lines[i].TrimStart().TrimEnd();;
                                            strErrorMessage = strErrorMessage.Replace(lineText, "");
                                            strErrorMessage = IsNeedPosError ? strErrorMessage : "";
                                            lineJson["errorMessage"] = strErrorMessage;
                                            jsonData.Add(lineJson);
                                        }
                                        catch (Exception e)
                                        {
                                            IL2Log.LogError(e.Message,"CppNewCodeViewControllerSetErrorLineAndInfo");
                                        }
                                   
                                    }
                                  
                                }

                            }
                        }
                        else
                        {
                            int displayCounts = cppNewErrorInfo.ojParserErrorResult.ParsedErrors.Count > 3 &&
                                                _cppCodeCommonInfo.errorTranslateType == ErrorTranslateType.ONLY_ERROR
                                ? 3
                                : cppNewErrorInfo.ojParserErrorResult.ParsedErrors.Count;
                            	//如果错误显示超过3行，只显示3行吧（cpp）
                            for (int i = 0; i < displayCounts; i++)
                            {
                                var lineJson = new JsonData();
                                lineJson["row"] = cppNewErrorInfo.ojParserErrorResult.ParsedErrors[i].LineNumber.ToString();

                                var strErrorMessage = string.IsNullOrEmpty(cppNewErrorInfo.ojParserErrorResult.ParsedErrors[i].TranslateLaterStrs) ? cppNewErrorInfo.ojParserErrorResult.ParsedErrors[i].WarningMsgStrs : cppNewErrorInfo.ojParserErrorResult.ParsedErrors[i].TranslateLaterStrs;
                                if (string.IsNullOrEmpty(strErrorMessage)) continue;
                                strErrorMessage = patternRegex.Replace(strErrorMessage, "");
                                strErrorMessage = strErrorMessage.TrimStart().TrimEnd();
                                strErrorMessage = IsNeedPosError || IsNeedPosExplain ? strErrorMessage : "";
                                strErrorMessage = IsEmptyPosInfo ? "" : strErrorMessage;
                                
                                lineJson["errorMessage"] = strErrorMessage; 
                                if (cppNewErrorInfo.ojParserErrorResult.ParsedErrors[i].LineNumber == 0 && string.IsNullOrEmpty(strErrorMessage))
                                    continue;
                                
                                jsonData.Add(lineJson);
                            }

                        }
                       
                    }
                }
            }
            string message = jsonData.ToJson();
            
            message = message.ProtectedUBBParseReverse();
            string encodedString = Uri.EscapeUriString(message);
            CallJsCode("SetErrorInfos", encodedString);

        }
        catch (Exception e)
        {
            IL2Log.LogError(e.Message, TAG);
        }
    }
 
    public void InitBrowserEx(EmbeddedBrowser browser)
    {
        browser.RegisterFunction("window.ToggleShowImitationArea",
            new Browser.JSCallback((JSONNode args) =>
            {
                VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.ShowHint("该行代码已锁定");
            }));
        browser.RegisterFunction("window.ToggleShowImitationArea",
            new Browser.JSCallback((JSONNode args) =>
            {
                //设置了 需要需要模仿的 行
                
                //设置了 需要模仿的代码
                
                //设置了是否直接开启校验
                
                Singleton<StreamerManager>.Instance.IsOpenSimulate = true;
                string str = args.AsJSON;
                var res = LitJson.JsonMapper.ToObject(str);
                Singleton<StreamerManager>.Instance.Lock(res[0].As<int>());
            }));
        browser.RegisterFunction("window.SetUserInputOpenImitation",
            new Browser.JSCallback((JSONNode args) =>
            {
                //当用户输入的时候 前面代码有需要锁住
                Singleton<StreamerManager>.Instance.Unlock();
            }));
        browser.RegisterFunction("window.NotifyImitation",
            new Browser.JSCallback((JSONNode args) =>
            {
                string str = args.AsJSON;
                var res = LitJson.JsonMapper.ToObject(str);
                
                Singleton<StreamerManager>.Instance.SetCursor(new ScratchMortonMonacoEditor.SetCursorModel
                {
                    column = res[1].As<int>() + 1,
                    row = res[0].As<int>()
                });
            }));

        browser.RegisterFunction(
            "window.SetInput", new Browser.JSCallback((args) =>
            {
                
            }));

        browser.RegisterFunction(
            "window.EditorFocus", new Browser.JSCallback((args) => { EditorWorkAreaScale(true); }));

        browser.RegisterFunction(
            "window.OnEditorBlur", new Browser.JSCallback((args) => { EditorWorkAreaScale(false); }));

        browser.RegisterFunction("window.SetGutterWidth", new Browser.JSCallback((args) =>
        {
            if (AvailablePlatform.currningPlatform == SupportPlatform.PC)
            {
                this.CallJsCode("SetGutterWidth", "20");
            }
            else
            {
                this.CallJsCode("SetGutterWidth", "35");
            }
        }));
        browser.RegisterFunction("window.OnWebError",
            new Browser.JSCallback((args) =>
            {
                //且前端的值为1的时候
                string str = args.AsJSON;
                var res = LitJson.JsonMapper.ToObject(str);
                if (res[0].As<int>() == 1)
                {
                    //设置当网页渲染失败的时候需要重载一些数据
                    CommonWebIdeUtil.Instance.IsIdeWebNullErrorNeedReload = true;
                }
            }));

        browser.RegisterFunction("window.OnWebNeedReload",
            new Browser.JSCallback((args) => { CommonWebIdeUtil.Instance.IsIdeWebNullErrorNeedReload = true; }));

        browser.RegisterFunction("window.GetVariable", new Browser.JSCallback((args) =>
        {
            if (StageView == null)
            {
                Debug.LogError("代码跑了~但是拿不到舞台....");
                return;
            }

            var value = StageView.GetVariableValue(args.As<string>());
            PrintToTerminal($"GetVariable {args.As<string>()} = {value}");

            ReturnScratchVariable(args.As<string>());
        }));
        browser.RegisterFunction("window.SetVariable", new Browser.JSCallback(async (v) =>
        {
            await FSTaskUtility.WaitUntil(() =>
            {
                return StageView != null && StageView.contentLoaded;
            });

            if (StageView == null)
            {
                Debug.LogError("代码跑了~但是拿不到舞台....");
                return;
            }

            string str = v.AsJSON;
            var res = LitJson.JsonMapper.ToObject(str);
            var key = res[0].ToJson();
            key = !string.IsNullOrEmpty(key) ? key.Replace("\"", "") : "";
            var value = res[1].ToJson();
            value = !string.IsNullOrEmpty(value) ? value.Replace("\"", "") : "";
            if (StageView.ContainVariable(key))
            {
                StageView.SetVariableValue(key, value);
            }
        }));
        browser.RegisterFunction("window.RunProject", new Browser.JSCallback((args) =>
        {
            if (StageView == null)
            {
                Debug.LogError("代码跑了~但是拿不到舞台....");
                return;
            }

            RunCode("normal");
        }));
        browser.RegisterFunction("window.OpenQuickInput", new Browser.JSCallback((args) =>
        {
            if (StageView == null)
            {
                Debug.LogError("代码跑了~但是拿不到舞台....");
                return;
            }

            OnHardkeyboardClick();
        }));
        browser.RegisterFunction("window.ClearConsole", new Browser.JSCallback((args) => { ClearConsole(); }));
        browser.RegisterFunction("window.ResetOutput", new Browser.JSCallback((args) =>
        {
            try
            {
                
                if (_ideBrowser != null) _ideBrowser.browser.RunJS("function ResetProgramAfterJSdown(str) { if(window.msgPrintResult)window.msgPrintResult(str); }", null);
                if (_webH5Browser != null) _webH5Browser.browser.RunJS("function ResetProgramAfterJSdown(str) { if(window.msgPrintResult)window.msgPrintResult(str); }", null);
            }
            catch (Exception e) {  IL2Log.LogError(e.Message,"ResetProgramAfterJSdown");}

        }));
        browser.RegisterFunction("window.WaitInput", new Browser.JSCallback((args) =>
        {
            VerifyStudentRunSuccessOrNot();
            WaitInput();
        }));
        browser.RegisterFunction("window.SetOutput", new Browser.JSCallback((args) =>
        {
            string str = args.AsJSON;
            var res = LitJson.JsonMapper.ToObject(str);
            var finalValue = StringUtil.Unescape(StringUtil.ConvertToMono(res[0].ToJson(), browser.browser));
            if (_cppCodeCommonInfo.hidePrintBoxResult)
            {
                if (_courseProxy.LearningProxy != null)
                {
                    _courseProxy.LearningProxy.TrackErrors(VeryFacade.Instance.RetrieveProxy<CourseProxy>().CurQuestion.content.url, (VeryFacade.Instance.RetrieveProxy<CourseProxy>().CurQuestion.template as CodeQuestionTemplate)?.editorCode, "HIDDEN_PRINT_ERROR", finalValue, _cppCodeCommonInfo.SubmitLoseParam);

                }
                var cppCodeMessageType = CppCodeMessageType.CCError;

                if (CodeCommonErrorInfo != null)
                {
                }
                else
                {
                    cppCodeMessageType = CppCodeMessageType.CCOutput;
                }

                var isSysError = CodeCommonErrorInfo != null && CodeCommonErrorInfo.IsSystemError();
                CombineErrorToTerminalAndErrorBox(cppCodeMessageType, finalValue, false, isSysError);
            }
            else
            {
                PrintToTerminal(finalValue);
            }
            
        }));
        browser.RegisterFunction("window.SetError", new Browser.JSCallback((args) =>
        {
            string str = args.AsJSON;
            var res = LitJson.JsonMapper.ToObject(str);

            var errorMsg = $"{res[0].ToJson()}";
            var finalValue = StringUtil.Unescape(StringUtil.ConvertToMono(errorMsg, browser.browser));
            if (_courseProxy.LearningProxy != null)
            {
                _courseProxy.LearningProxy.TrackErrors(VeryFacade.Instance.RetrieveProxy<CourseProxy>().CurQuestion.content.url, (VeryFacade.Instance.RetrieveProxy<CourseProxy>().CurQuestion.template as CodeQuestionTemplate)?.editorCode, "REG_ERROR", finalValue, _cppCodeCommonInfo.SubmitLoseParam);

            }
 
            var cppCodeMessageType = CppCodeMessageType.CCError;
            var isSysError = CodeCommonErrorInfo.IsSystemError();
            
            CombineErrorToTerminalAndErrorBox(cppCodeMessageType, finalValue, false, isSysError);
        }));
        browser.RegisterFunction("window.ExcuteFinish", new Browser.JSCallback(args =>
        {
            //代码执行完毕，此时是否需要提交数据，获取额外数据，外层请求额外数据的时候，是否需要filteronload等，保持外层的统一性
            string str = args.AsJSON;
            var res = LitJson.JsonMapper.ToObject(str);
            bool autoSave = true;
            if (res != null && res.Count>0) {
                autoSave = string.Equals(res[0].ToString(), "true", StringComparison.OrdinalIgnoreCase);
            }
            // 有可能代码处理完回调先于runCode，再重置下状态 
            if (_commonInfo.isRunning)
                StopRun(false);

            Debug.LogFormat("{1}生成提交参数和草稿---运行Finish---code{0} Doversion CppVersion ",GetEditorString(),System.DateTime.Now);
            if (CodeCommonErrorInfo == null)
            {
                CheckExecAfterRun(CloseBox, autoSave);
            }
            else
            {
                var isSysError = CodeCommonErrorInfo.IsSystemError();
                CheckExecAfterRun(CloseBox, autoSave, isSysError);
            }
            
            Debug.LogFormat("{1}生成提交参数和草稿--自动---运行Finish---code{0} Doversion CppVersion ",GetEditorString(),System.DateTime.Now);
            _commonInfo.isExcuteFinish = true;
            _cppCodeCommonInfo.isCanRun = true;
            UpdateRunState();
            CommonWebIdeUtil.Instance.IsIdeWebNullErrorNeedReload = true;
        }));
        browser.RegisterFunction("window.ListDir", new Browser.JSCallback(((args) =>
        {
            string str = args.AsJSON;
            var res = LitJson.JsonMapper.ToObject(str);
            string filePath = res[0].ToJson();
            if (!string.IsNullOrEmpty(filePath))
            {
                filePath = filePath.Replace("\"", "");
            }

            filePath = System.IO.Path.GetRelativePath(_cppCodeCommonInfo.curRunCodeDir, filePath);
            var newFilePath = VirtualConst.ROOT_SETTING + filePath;

            string path2;
            var childNames = FileSystemExtent.Instance.GetFileOrDirectoryNames(newFilePath,
                out path2, FileSystemExtent.FILES);
            var listJson = LitJson.JsonMapper.ToJson(childNames);
            CallJsCode("CppListReturn", System.Uri.EscapeUriString(listJson));
        })));
        browser.RegisterFunction("window.UpdateSnapshot", new Browser.JSCallback(((args) =>
        {
            string str = args.AsJSON;
            var res = LitJson.JsonMapper.ToObject(str);
            string url = res[0].ToJson();
            if (!string.IsNullOrEmpty(url))
            {
                url = url.Replace("\"", "");
            }

            if (_cppCodeCommonInfo != null)
            {
                _cppCodeCommonInfo.plotPixMap = url;
                if (_cppCodeCommonInfo.cppCodeRunInfo != null)
                {
                    _cppCodeCommonInfo.cppCodeRunInfo.plotPixMap = url;
                }
            }

            if (CodeQuestionProxy != null)
            {
                if (CodeQuestionProxy.CodeQuestionData != null) {
                    if (CodeQuestionProxy.CodeQuestionData.cppCodeDraftInfo != null)
                    {
                        CodeQuestionProxy.CodeQuestionData.cppCodeDraftInfo.plotPixMap = url;
                    }
                    if (CodeQuestionProxy.CodeQuestionData.cppCodeRunInfo != null)
                    {
                        CodeQuestionProxy.CodeQuestionData.cppCodeRunInfo.plotPixMap = url;
                    }
                }

            }

            SetWebH5Snapshot(url);
            SendCustomNotification(CommonWebIdeUtil.EVT_CC_POST_CODE_RUNINFO, _cppCodeCommonInfo);
        })));
        browser.RegisterFunction("window.OnCloseDirectly", new Browser.JSCallback((args) =>
        {
            StageView.AnsweringOutput();
            NavigateBack();
        }));
        browser.RegisterFunction("window.onH5Ready", new Browser.JSCallback(async (args) =>
        {
            IL2Log.LogOnline("window.onH5Ready", TAG);
            Vector3 mousePos = Input.mousePosition;
            Vector3 newPos = mousePos;
            if (mousePos.x >= 0f && mousePos.x <= Screen.width && mousePos.y >= 0f && mousePos.y <= Screen.height)
            {
                newPos.y = Screen.height - newPos.y;
            }
            else
            {
                newPos = new Vector3(Screen.width, Screen.height);
            }
            PythonWebServer.Instance.SimulateMouseClick((int)newPos.x, (int)newPos.y);
        }));
        browser.RegisterFunction("window.AlertContent", new Browser.JSCallback((args) =>
        {
            string str = args.AsJSON;
            var res = LitJson.JsonMapper.ToObject(str);
            var content = res[0].ToJson();
            if (content.Contains("Error") || content.Contains("failed") || content.Contains("Failed"))
            {
                PrintToTerminal($"<color='#FFD8D8'>{content}</color>");
            }
            else
            {
                PrintToTerminal($"<color=#ffffff>{content}</color>");
            }
        }));

        //  IDE 、JSFile 都是C#控制Web 生命周期的，后续可以将C#的一些功能放到web中浏览器可能会进行一些优化
        browser.RegisterFunction("window.JSFileStatus", new Browser.JSCallback((args) =>
        {
            string str = args.AsJSON;
            var res = LitJson.JsonMapper.ToObject(str);
            var jsFileId = res[0].ToJson();
            jsFileId = !string.IsNullOrEmpty(jsFileId) ? jsFileId.Replace("\"", "") : "";
            var jsStatus = res[1].ToJson();
            jsStatus = !string.IsNullOrEmpty(jsStatus) ? jsStatus.Replace("\"", "") : "";
            Debug.Log("[CodeViewController] Web--JSFileStatus:jsFileId=" + jsFileId + "被销毁");
            WebIdeUtil.Instance.SetJSStateSubWebOxygen(jsFileId, jsStatus);

        }));
        

        
        browser.RegisterFunction("window.VerifyValue", new Browser.JSCallback((args) =>
        {
            
            string str = args.AsJSON;
            var res = LitJson.JsonMapper.ToObject(str);
            _jsValueContent = res[0].ToString();
        }));
        browser.RegisterFunction("window.UpdateEditorCursorPos", new Browser.JSCallback(((args) =>
        {
            string str = args.AsJSON;
            var res = LitJson.JsonMapper.ToObject(str);
            var pos = res[0].ToJson();
            pos = pos.Replace("\"", "");
            UpdateEditorCursorPos(pos);
        })));

        browser.RegisterFunction("window.RunCodeClick",
            new Browser.JSCallback((args) => { On_Run_CodeClick(null, null); }));

        browser.RegisterFunction("window.ResetClick",
            new Browser.JSCallback((args) => { OnButtonResetClick(null, null); }));

        browser.RegisterFunction("window.StopRunClick",
            new Browser.JSCallback((args) => { On_StopRun_CodeClick(null, null); }));

        browser.RegisterFunction("window.MobileScan", new Browser.JSCallback(OnMobileScanClickCallback));

        browser.RegisterFunction("window.TrackEvent", new Browser.JSCallback((args) =>
        {
            string str = args.AsJSON;
            var res = LitJson.JsonMapper.ToObject(str);
            var type = res[0].ToJson();
            type = !string.IsNullOrEmpty(type) ? type.Replace("\"", "") : "";
            LogManager.LogEventy(27, "TrackEvent" + type);
        }));

        browser.RegisterFunction("window.TrackEvent", new Browser.JSCallback((args) =>
        {
            try
            {
                var argsDic = LitJson.JsonMapper.ToObject<List<string>>(args.AsJSON);// selectEventName, eventValue
                
                if (argsDic.Count == 2)
                {
                    TrackEventFromWeb(argsDic[0], argsDic[1]);
                }
                else
                {
                    UnityEngine.Debug.LogErrorFormat("window.TrackEvent EventLength!=2");
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("window.TrackEvent Event{0} Exap", e.Message);
            }
        }));

        browser.RegisterFunction("window.WriteHardwareRegister", new Browser.JSCallback(args =>
        {
            string str = args.AsJSON;
            var res = LitJson.JsonMapper.ToObject(str);
            Debug.LogFormat("devuser--- cpp h write register {0}", res.ToJson());
            var dataArray = res[1];
            var data = new byte[dataArray.Count];
            for (int i = 0; i < dataArray.Count; i++)
            {
                data[i] = (byte)(int)dataArray[i];
            } 
            Singleton<HardwareManager>.Instance.WriteHardwareRegister((byte)int.Parse(res[0].ToString()), data);
        }));

        InitCCDebugBrowserPC(browser);
        InitBroswer_Mobile(browser);
    }

    private void TrackEventFromWeb(string eventKey, string eventValue = "")
    {
    }

    #region AI能力调用

    private void UpdateEditorCursorPos(string pos)
    {
        var posArray = pos.Split(',');
        if (posArray.Length == 2)
        {
            float percentX = float.Parse(posArray[0]);
            float percentY = float.Parse(posArray[1]);
            var localPos =
                _ideWebviewCom.LocalToGlobal(new Vector2(percentX * _ideWebviewCom.width - _ideWebviewCom.width / 2,
                    percentY * _ideWebviewCom.height - _ideWebviewCom.height / 2));
            Input.compositionCursorPos = localPos;
        }
    }

    protected void SetWebH5Visiable(bool visiable)
    {
        try
        {
            _webH5Browser?.SetVisible(visiable);
            _webH5ViewCom_View.visible = visiable;
            _webH5ViewCom_View.alpha = visiable? 1: 0;
            _webH5ViewCom.visible = visiable;
            _webH5Browser?.SetVisibleAlpha(visiable? 1 : 0);
            if (visiable)
            {
                webH5WebCaptureCount++;
                _cppNewCodeCommonTerminal.HideDragLineView();
            }
            else
            {
                if (webH5WebCaptureCount > 0)
                {
                    _cppNewCodeCommonTerminal.ShowDragLineView();
                    webH5WebCaptureCount--;
                }
            }
        }
        catch (Exception e)
        {
            IL2Log.LogOnline(e.Message, "CppNewCodeViewController-SetWebH5Visiable");
        }
        
        
        IL2Log.LogOnline(string.Format("SetWebH5Visiable={0}", visiable), TAG);
    }

    private void ReturnScratchVariable(string key)
    {
        var value = StageView?.GetVariableValue(key);
        value = string.IsNullOrEmpty(value) ? "" : value;

        string strJs = $"ScratchRunEnd";
        _ideBrowser?.EvaluateJavaScript(strJs + "(" + JsonConvert.ToString(value) + ")", (data => { }), false);
    }

    //获取需要输入的输入源
    private async FSTask GetRegInfoForOjError(string errorMsg,Action<string, bool, bool> callback,bool isJsToOJMode,bool isRun = false)
    {
        var dict = new Dictionary<string, List<string>>();
        dict.Add("message", new List<string>() { errorMsg });
        int thispri = await AIManager.Instance.JsToOJ(dict, 2);
        
        if (thispri == 1)
        {
            _isNeedRegCallBack = true;
            _regCallBack = callback;
            PrintToTerminal(HAD_ACCESS_CLOSED);
            return;
        }
        _isNeedRegCallBack = false;
        _regCallBack = null;

        var valueList = AIManager.Instance.GetJsToOjValue(1);
        
        string atomValue = "";
        if(valueList.Count >= 3 && valueList[2] == "compile")
        {
            atomValue = "compile";
        }

        if (valueList == null || valueList.Count == 0 || valueList[0] == AIConstant.No)
        {
            string printStr ="";
            if (!string.IsNullOrEmpty(atomValue) && AIConstant.No == atomValue)
            {
                _isNeedRegCallBack = false;
                _regCallBack = null;

                printStr = HAD_ACCESS_CLOSED;
            }
            else
            {
                PrintToTerminal(HAD_ACCESS_CLOSED);
                if (!isJsToOJMode)
                    CombineErrorToTerminalAndErrorBox(CppCodeMessageType.ScratchOutput, errorMsg);
                return;
            }
            PrintToTerminal(printStr);
        }

        
        var errorIndex = errorMsg.GetIndexFromOjError();
        var explainResult = errorIndex > 0 ? await AIManager.Instance.RegManualExplainError(dict, errorMsg) : string.Empty;

        _isNeedRegCallBack = true;
        _regCallBack = callback;

        var errorJsonData = new JsonData()
        {
            ["errorIndex"] = errorIndex.ToString(),
            ["errorType"] = "JS",
            ["errorMessage"] = errorMsg,
            ["explainResult"] = explainResult,
        };

        var printValue = valueList[0];
        if (printValue == AIConstant.PressEnter)
        {
            printValue = HAD_PRESS_ENTER;
        }
        else if (string.IsNullOrEmpty(printValue))
        {
            printValue = HAD_ACCESS_CLOSED;
        }

        if (!string.IsNullOrEmpty(explainResult))
        {
            printValue = explainResult;
        }
        
        PrintToTerminal(printValue);
        
        if(isJsToOJMode)
        {
            UIManager.Instance.GetUIComponentFromCache<CPPNewExplainErrorBox>().CodeCommonErrorInfo = new CPPNewErrorInfo()
            {
                ojParserErrorResult = null,
                cppNewErrorExplainInfo = new CppNewErrorExplainInfo
                {
                    originResult = errorMsg,
                    explainResult = explainResult,
                    errorIndex = errorIndex.ToString()
                }
            };
            return;
        }
        if (string.IsNullOrEmpty(explainResult))
        {
            if (!isJsToOJMode)
                CombineErrorToTerminalAndErrorBox(CppCodeMessageType.ScratchOutput, errorMsg);
            return;
        }

        var showErrorMsg = explainResult;

        {
            var codeCommonPieces = new List<CodeCommonPiece>();
            var codeCommonPiece = new CodeCommonPiece();
            codeCommonPiece.type = "regError";
            codeCommonPiece.content = showErrorMsg;
            codeCommonPieces.Add(codeCommonPiece);
            CodeViewControllerUtil.SetPlayerErrorMsg(this, showErrorMsg, codeCommonPieces);
            LogManager.LogEventy(showErrorMsg, 13, Scratch3IDEProxy.PYTHON_DES_SOURCEER03, false);
        }
        
        //AI真正输出结果时候需要转换的时间
        await AIManager.Instance.GenAISoundInterval();

        if (isRun)
        {
            callback(errorJsonData.ToJson(), false, false);
        }
    }

    /// <summary>
    /// 运行代码报错
    /// </summary>
    public async void RunCodeErrorTips(string errorMsg)
    {
        if (_cppCodeCommonInfo.isTeacherMode)
        {
            //教师机不走大数据
            return;
        }

        try
        {
            runErrorUuid = Guid.NewGuid().ToString();

            string codeTxt = await this.GetEditorString();


            WebAPI api = WebAPI.Instance;
            if (_cppCodeCommonInfo.answerUrl != null)
            {
                await api.SendCppPythonRunError(codeTxt, _cppCodeCommonInfo.answerUrl, runErrorUuid, errorMsg);
            }
            else
            {
                await api.SendCppPythonRunError(codeTxt, "", runErrorUuid, errorMsg);
            }
        }
        catch (Exception e)
        {
            Debug.LogErrorFormat("GetLatestMistakeSubject Exception {0}", e.Message);
        }
    }

    protected async void CombineErrorToTerminalAndErrorBox(CppCodeMessageType cppCodeMessageType, string errorMsg,
        bool isCheckAfter = true, bool isSysError = false,string defaultCheckAfterMsg=null,bool isAutoSave = true) //增加字段传参
    {
        var answerBuilder = await this.ForcePrepareSnapshotAnswer(isAutoSave
            ? Dravilix.Morton3D.Player.EventBuilder.EventType.AutoSave
            : Dravilix.Morton3D.Player.EventBuilder.EventType.STATIC_COMMIT);
        var answerBuilderCopy = answerBuilder;
        answerBuilderCopy.SetSaveType(1);
        answerBuilderCopy.SetCommitEventType(isAutoSave
            ? Dravilix.Morton3D.Player.EventBuilder.EventType.AutoSave
            : Dravilix.Morton3D.Player.EventBuilder.EventType.STATIC_COMMIT);

        var isRight = GetIsRightStatus(false);
        answerBuilderCopy.SetIsRight(isRight);

        
        
        if (!string.IsNullOrWhiteSpace(errorMsg))
        {
            var errorInfo= new JsonData()
            {
                ["step"] = isSysError ? "compile" : (isCheckAfter ? "result" : "regex"),
                ["detail"] = errorMsg
            };
            answerBuilderCopy.SetErrorInfo(errorInfo.ToJson());
            answerBuilderCopy.SetRunErrorType((isSysError || isCheckAfter) ? Dravilix.Morton3D.Player.EventBuilder.RunCodeErrorType.pythonError : Dravilix.Morton3D.Player.EventBuilder.RunCodeErrorType.notErrorReg);

        }
        else
        {
            answerBuilderCopy.SetErrorInfo(string.Empty);
        }
        
        RunCodeErrorTips(errorMsg);

        if (string.IsNullOrEmpty(OssHelper.LastOssURL))
        {
            OssHelper.LastOssURL = _cppCodeCommonInfo.draftUrl;
        }

        _courseProxy.LearningProxy.TrackClassRunCodeFinish(this._isHomework, errorMsg, false,
            OssHelper.LastOssURL,
            (int)(Time.realtimeSinceStartup - LastRunStartTime),
            string.IsNullOrWhiteSpace(_cppCodeCommonInfo.controlBoardType) ? "none" : _cppCodeCommonInfo.controlBoardType,
            Singleton<HardwareManager>.Instance.HardwareStatus == ScratchIDE.Proxy.HardwareStatusEnum.HardwareConnectedSucceed);
        OssHelper.LastOssURL = "";
        StopRun(false);
        List<CodeCommonPiece> contentPiece = new List<CodeCommonPiece>();
        CodeCommonPiece contentObj = new CodeCommonPiece();
        contentObj.type = "softwareRegError";
        contentObj.content = errorMsg;
        contentPiece.Add(contentObj);
        
        if (_courseProxy.CurQuestion?.template is CodeQuestionTemplate question && cppCodeMessageType!=CppCodeMessageType.ScratchOutput  &&!string.IsNullOrEmpty(errorMsg))
        {
            question.WrongTimes++;
        }

        if (isCheckAfter)
        {
            string sourceErrorMsgNoTranslate = errorMsg;
            GetCodes(async (string code) =>
            {
                if (cppCodeMessageType is CppCodeMessageType.ScratchError or CppCodeMessageType.CCError)
                {
                    sourceErrorMsgNoTranslate = errorMsg;
                    errorMsg = errorMsg.ProtectedUBBParse();
                    PrintToTerminal(errorMsg, true);
                }

                var value = _cppCodeCommonInfo.CheckRegAfterPlay(code, isSysError);
                //如果是close，JsToOjMode or Error，模式
                if (string.IsNullOrEmpty(value) && cppCodeMessageType is not CppCodeMessageType.ScratchError and not CppCodeMessageType.CCError)
                {
                    sourceErrorMsgNoTranslate = errorMsg;
                    errorMsg = errorMsg.ProtectedUBBParse();
                    PrintToTerminal(errorMsg, true);
                }
                //如果走JsToOJMode检验显示或者System+没有匹配到正则.最终需要取到defaultMsg 默认给提示
                if ((!isSysError || _cppCodeCommonInfo.ptoSUseCCMode) && !string.IsNullOrEmpty(defaultCheckAfterMsg) && string.IsNullOrEmpty(value))
                {
                    value = defaultCheckAfterMsg;
                    sourceErrorMsgNoTranslate = value;
                }
                
                if (!string.IsNullOrEmpty(value))
                {
                    PythonSoftContentPiece contentObj1 = new PythonSoftContentPiece();
                    if (isSysError)
                    {
                        contentObj1.type = "TransferError";
                    }
                    else
                    {
                        contentObj1.type = "softwareRegError";
                    }
                    contentObj1.content = value;
                    contentPiece.Add(contentObj1);
                    
                    value = value.CheckOutStr();
                    this.ShowErrorMsg(value, contentPiece);
                    sourceErrorMsgNoTranslate = value;
                    var newError = value.ProtectedUBBParse();
                    PrintToTerminal(newError, true);
                    var errorInfo= new JsonData()
                    {
                        ["step"] = isSysError ? "compile" : "regex",
                        ["detail"] = value
                    };
                    
                    answerBuilderCopy.SetIsRight(0);
                    answerBuilderCopy.SetErrorInfo(errorInfo.ToJson());
                    answerBuilderCopy.SetRunErrorType(isSysError ? Dravilix.Morton3D.Player.EventBuilder.RunCodeErrorType.pythonError : Dravilix.Morton3D.Player.EventBuilder.RunCodeErrorType.notErrorReg);
                    var errorResult =  string.IsNullOrEmpty(sourceErrorMsgNoTranslate)
                        ?  errorMsg
                        : (string.IsNullOrEmpty(errorMsg)
                            ? value
                            : sourceErrorMsgNoTranslate + "\n" + value);
                    _cppCodeCommonInfo.cppCodeRunInfo.SetData(this._cppCodeCommonInfo, CppCodeRunState.Error,
                        errorResult, string.IsNullOrEmpty(value)
                            ? cppCodeMessageType
                            : CppCodeMessageType.SystemError);
                    TryCommitCurrentQuestionAnswer(answerBuilderCopy);
                }
                else
                {
                    this.ShowErrorMsg(errorMsg, contentPiece);
                    var sourceErrorMsg = errorMsg;
                    if (cppCodeMessageType == CppCodeMessageType.CompileError)
                    {
                        ClearConsole();
                        sourceErrorMsg = errorMsg;
                        errorMsg = errorMsg.ProtectedUBBParse();
                        errorMsg = CovertErrorInfoForTranslate(cppCodeMessageType,errorMsg,CodeCommonErrorInfo as CPPNewErrorInfo);

                        if (!IsNeedTranslate)
                        {
                            if (!string.IsNullOrEmpty(errorMsg))
                            {
                                string msg = await this.CheckSystemError(errorMsg,new string[] { "main\\.c:" },false);
                                errorMsg = msg;
                                sourceErrorMsg = errorMsg;
                            }
                        }
                     
                    
                        answerBuilderCopy.SetIsRight(0);
                        if (_cppCodeCommonInfo.errorTranslateType == ErrorTranslateType.ONLY_ERROR && !string.IsNullOrEmpty(errorMsg))
                        {
                            if (IsNotNeedTranslate(errorMsg))
                            {
                                PrintToTerminal(errorMsg, true);
                            }
                            else
                            {
                                PrintToTerminal(ERROR_EXPLAIN_ING, true);
                            }
                
                        }
                        else
                        {
                            PrintToTerminal(errorMsg, true);
                
                
                        }
                
                    }
                
                    var errorInfo= new JsonData()
                    {
                        ["step"] =  "result",
                        ["detail"] = sourceErrorMsg
                    };
                    if (!string.IsNullOrEmpty(sourceErrorMsg))
                    {
                        answerBuilderCopy.SetErrorInfo(errorInfo.ToJson());
                        answerBuilderCopy.SetRunErrorType(Dravilix.Morton3D.Player.EventBuilder.RunCodeErrorType.notErrorReg);
                        answerBuilderCopy.SetIsRight(0);
                    }
                    else
                    {
                        answerBuilderCopy.SetIsRight(3);
                    }
                   
                    var    errorResult = string.IsNullOrEmpty(sourceErrorMsgNoTranslate)
                        ? errorMsg
                        : (string.IsNullOrEmpty(errorMsg)
                            ? value
                            : sourceErrorMsgNoTranslate + "\n" + value);

                    _cppCodeCommonInfo.cppCodeRunInfo.SetData(this._cppCodeCommonInfo, CppCodeRunState.Error,
                        errorResult, string.IsNullOrEmpty(value)
                            ? cppCodeMessageType
                            : CppCodeMessageType.SystemError);
                    TryCommitCurrentQuestionAnswer(answerBuilderCopy);
                }
            
            });
        
        }
        else
        {
            var sourceErrorMsg = errorMsg;
            errorMsg = errorMsg.ProtectedUBBParse();
            this.ShowErrorMsg(errorMsg, contentPiece);
            errorMsg = CovertErrorInfoForTranslate(cppCodeMessageType,errorMsg,CodeCommonErrorInfo as CPPNewErrorInfo);
            if (!string.IsNullOrEmpty(errorMsg))
            {
                PrintToTerminal(errorMsg, true);
            }
            if (!string.IsNullOrEmpty(sourceErrorMsg))
            {
                answerBuilderCopy.SetErrorInfo(sourceErrorMsg);
                answerBuilderCopy.SetRunErrorType(Dravilix.Morton3D.Player.EventBuilder.RunCodeErrorType.notErrorReg);
                answerBuilderCopy.SetIsRight(0);
            }
            else
            {
                answerBuilderCopy.SetIsRight(3);
            }
            _cppCodeCommonInfo.cppCodeRunInfo.SetData(this._cppCodeCommonInfo, CppCodeRunState.Error,
                sourceErrorMsg, cppCodeMessageType);
            TryCommitCurrentQuestionAnswer(answerBuilderCopy);
        }
        
        
        
        
    }

    //Jira:SB3DGA-302 云盘户用户 cpp版切换步骤不可操作
    public async FSTask<byte[]> GetContentFromServer(string ur, Action<byte[]> callBack = null,
        bool isUseCache = true, bool overriderCache = false)
    {

        var bytes = await GameResourceHotFix.GetResourceBytes(ur, isUseCache, overriderCache);

        await FSTask.CompletedTask;

        callBack?.Invoke((byte[]) bytes);

        return (byte[]) bytes;
    }

    public void CallJsCode(string funcName, string value = "", bool enableLog = true)
    {
        if (_ideBrowser != null)
        {
            _ideBrowser.EvaluateJavaScript(funcName + "(\"" + value + "\")", (data =>
            {
                IL2Log.Log(funcName + "-----IDE-----" + value, TAG);
            }), false);
        }
        else
        {
            IL2Log.LogOnlineTag("IDE is NULL", TAG);
        }

        if (_webH5Browser != null)
        {
            _webH5Browser?.EvaluateJavaScript(funcName + "(\"" + value + "\")", (data =>
            {
                IL2Log.Log("-----webH5-----" + value, TAG);
            }), false);
        }
    }

    #endregion
}
}
