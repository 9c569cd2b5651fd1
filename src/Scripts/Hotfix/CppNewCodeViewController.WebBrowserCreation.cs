/*
 * Creates, or reuses, the embedded web browsers for the code IDE and the optional H5 preview
 * inside FairyGUI components, and waits until their pages report ready. CheckWebCodeIde is the
 * entry path: it may check the JS code first, may take a shared browser from CommonWebIdeUtil, and
 * then calls CreateWebBrowser. CreateWebBrowserEx waits in two phases, first for IsLoaded and then
 * for a JavaScript "pageStatus" containing "loaded". At fixed retry counts it reloads the page,
 * forces a JS download and restarts the local Python server if it is not running. The shared
 * createWebBroswrState field is NewIDE or H5 only while a creation call is running, and None
 * afterwards.
 */
using System;
using System.Linq;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework;
using Scripts.Application;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using FairyGUI;
using LitJson;


namespace Scripts.Hotfix
{
    public partial class CppNewCodeViewController:ScratchMortonViewController, ICodeIdeViewController
    {

        /// <summary>
        /// If a browser already exists this returns true at once and shows it again only under the
        /// new loading flow. Otherwise it waits 20 ms, creates the browser and returns whether
        /// creation gave a non-null browser.
        /// </summary>
        async FSTask<bool> CreateWebBrowser()
        {
            // The component is hidden first, so with an existing browser and the old loading flow
            // it stays hidden.
            _ideWebviewCom.visible = false;
            if (_ideBrowser !=null)
            {
                if (GlobalDefine.IsUseNewLoading)
                {
                    _ideBrowser.IsClose = false;
                    _ideWebviewCom.visible = true;
                }
                
                return true;
            }
            await FSTask.Delay(20);
            createWebBroswrState = CreateWebBroswrState.NewIDE;
           _ideBrowser= await CreateWebIdeCom(_ideWebviewCom, CodeIDEServer, createWebBroswrState);
            createWebBroswrState = CreateWebBroswrState.None;
            // Only a PrepareCourseArgument launch turns on the back scroll wheel; any other
            // argument type casts to null and skips it.
            var prepareArgument = AppModule.LaunchArgument as PrepareCourseArgument;
            if (prepareArgument != null)
            {
                _ideBrowser?.OpenBackScrollWheel();
            }
            SetBrowserTitle(_ideBrowser, "ide");
            return _ideBrowser !=null;
        }
        
        /// <summary>
        /// Returns true when H5 is unsupported, so false only means a failed creation while H5 is
        /// supported. _webH5ViewCom_View is visible during creation and hidden after it in both
        /// branches, but the early return leaves it as it was.
        /// </summary>
        async FSTask<bool> CheckWebBrowserH5()
        {
            if (_webH5Browser !=null)
            {
                return true;
            }
            _webH5ViewCom.visible = false;
            _webH5ViewCom_View.visible = true;
            if (_cppCodeCommonInfo.isSupportH5) 
            {
                if (_webH5Browser == null)
                {
                    createWebBroswrState = CreateWebBroswrState.H5;
                    _webH5Browser = await CreateWebIdeCom(_webH5ViewCom, CodeWebViewServer, createWebBroswrState);
                    createWebBroswrState = CreateWebBroswrState.None;
                    CodeCommonH5DevInfo.ReportDeviceInfo(_webH5Browser);
                }
                
                SetBrowserTitle(_webH5Browser, "popupH5");
                // A newly created H5 browser starts hidden.
                _webH5Browser?.SetVisible(false);
                _webH5ViewCom_View.visible = false;
                return _webH5Browser != null;
            } 
            else
            {
                _webH5ViewCom_View.visible = false; 
                return true;
            }
        }

        async FSTask<EmbeddedBrowser> CreateWebBrowserEx(GImage webViewCom , string webUrl, CreateWebBroswrState createWebBroswrState)
        {
            PythonWebServer.ServerPath = CppNewConstDefine.WebCodeType;

            EmbeddedBrowser _ideBrowser  = null;
            var originalX = webViewCom.x;
            webViewCom.visible = false;
            // The component's game object is inactive while EmbeddedBrowser.Create runs and is
            // switched back on right after.
            webViewCom.displayObject.gameObject.SetActive(false);
            _ideBrowser = EmbeddedBrowser.Create(webUrl, webViewCom, false, false,true);
            webViewCom.displayObject.gameObject.SetActive(true);
            _ideBrowser.SetUnDestroyOnLoad();
            var count = 0;

            // Phase one waits 200 ms per pass. At count 150 it reloads through GetNewPortHttpURL.
            // At 250 and 350 it also forces a JS download and restarts the Python server if it has
            // stopped. Past 500 a message box appears.
            while (_ideBrowser != null && !_ideBrowser.IsLoaded)
            {
                count++;
                if (count == 150 || count == 250 || count == 350)
                {
                    if (count == 250 || count == 350)
                    {
                        await ForceDownloadJsCode();
                        await FSTask.Delay(200);
                        if(!PythonWebServer.Instance.IsRunning)
                        {
                            PythonWebServer.RestartPythonServer();
                            await FSTask.Delay(200);
                        }
                      
                        IL2Log.LogError("强制清除IDE缓存->Wait Webview Load", TAG);
                    }
                    await FSTask.Delay(100);
                    _ideBrowser?.LoadURL(GetNewPortHttpURL(createWebBroswrState, webUrl), true);

                    await FSTask.Delay(200);
                }

                if (count > 500)
                {
                    Debug.Log("CppNewCodeViewController等待webBrowser Isload次数超过500=====");
                    var ret =
                        await UIModule.MsgBox("加载IDE失败", webUrl, MsgBoxType.Ok, "ideLoadErr");
                    // Result 0 abandons the browser, sends IDE_QUIT_FROM_ERR and returns null. Any
                    // other result reloads the original URL, not the port-adjusted one.
                    if (ret == 0)
                    {
                        //退出
                        _ideBrowser.Hide();
                        _ideBrowser = null;
                        Facade.SendNotification("IDE_QUIT_FROM_ERR");
                        UnityEngine.Debug.Log("CppNewCodeViewController 等待_webH5Browser  IDE退出 ");
                        return null;
                    }
                    //重新加载
                    _ideBrowser?.LoadURL(webUrl, true);
                    _ideBrowser?.SetVisible(false);
                    // Resetting count restarts the whole retry schedule, so this phase keeps going
                    // as long as the user chooses to reload.
                    count = 0;
                }

                IL2Log.LogOnline(string.Format("Wait Webview Load {0}", count),TAG);
                await FSTask.Delay(200);
            }

            // Phase two polls every 100 ms. loaded_web is set only inside the EvaluateJavaScript
            // callback, so the break sees whatever the callback has set by then. Any result
            // containing "loaded" counts.
            var loaded_web = false;
            int loop = 0;
            int maxRetryCount = 400;
            while (!loaded_web)
            {
                if (_ideBrowser == null)
                {
                    Debug.Log("CppNewCodeViewController 循环中Browser置空，直接返回=====");
                    return null;
                }

                _ideBrowser?.EvaluateJavaScript("pageStatus",
                    (ret) =>
                    {
                        if (ret == "loaded" || (ret != null && ret.Contains("loaded"))) loaded_web = true;
                        Debug.Log("ret-----------" + ret + "------------------------");
                    },false);
                Debug.Log("EmbeddedBrowser loaded " + loaded_web + " with loop " + loop);
                if (loaded_web) break;
                await FSTask.Delay(100);
                loop++;

                // Uses the same reload scheme as phase one, with the first plain reload at 120
                // instead of 150.
                if (loop == 120 || loop == 250 || loop == 350)
                {
                    if (loop == 250 || loop == 350)
                    {
                        await ForceDownloadJsCode();
                        await FSTask.Delay(200);
                        if(!PythonWebServer.Instance.IsRunning)
                        {
                            PythonWebServer.RestartPythonServer();
                             await FSTask.Delay(200);
                        }
                     
                        IL2Log.LogError("强制清除IDE缓存->EmbeddedBrowser loaded", TAG);
                    }
                    await FSTask.Delay(100);
                    _ideBrowser?.LoadURL(GetNewPortHttpURL(createWebBroswrState, webUrl), true);
                    
                    await FSTask.Delay(200);
                }
                //如果循环次数大于最大循环次数，跳出循环
                if (loop > maxRetryCount)
                {
                    IL2Log.LogError($"循环次数大于--{maxRetryCount}");
                    break;
                }
            }

            SetClientOS();
            InitBrowserEx(_ideBrowser);
            webViewCom.visible = true;

            // The AirTest JavaScript hooks and the __OnH5Msg callback are registered only when
            // both testing flags are set.
            if (AppDefines.IsTesting && AppDefines.IsAirTest)
            {
                InitAirTestJavaScript(_ideBrowser);
                _ideBrowser?.RegisterFunctionEx("__OnH5Msg", OnH5Msg);
            }

            return _ideBrowser;
        }

       /// <summary>
       /// Under the old loading flow CheckJsCode runs first. With isRemoveLoading, a shared browser
       /// found by WebCodeType name fills _ideBrowser, which makes CreateWebBrowser take its
       /// early-return path. InitBrowserEx and the title are then applied to whichever browser
       /// results.
       /// </summary>
       async FSTask<bool> CheckWebCodeIde()
       {
           if (!GlobalDefine.IsUseNewLoading)
           {
               await CheckJsCode();
           }
           var isLoad =false ;
           if (_ideBrowser == null && GlobalDefine.isRemoveLoading)
           {
               _ideBrowser = await CommonWebIdeUtil.Instance.GetEmbeddedBrowserByName(CppNewConstDefine.WebCodeType);
           }
           isLoad = await CreateWebBrowser();
           if(_ideBrowser !=null)
               InitBrowserEx(_ideBrowser);
            if (_ideBrowser !=null)
                    SetBrowserTitle(_ideBrowser, "ide");
            // When a shared browser image exists, it is copied into _ideViewComSource at scale 1,
            // and the browser is resized to that component's width and height.
            if (CommonWebIdeUtil.newCppBroswerImg !=null)
            {
                SimpleCopyImage(_ideViewComSource, CommonWebIdeUtil.newCppBroswerImg);
                CommonWebIdeUtil.newCppBroswerImg.scale= Vector2.one;
                _ideBrowser?.ReSize((int)_ideViewComSource.width,(int)_ideViewComSource.height);
            }
            
                // A failed load is reported only after the image copy and resize above have run.
                if (!isLoad)
                {
                    UnityEngine.Debug.LogError("Cpp->CheckWebCodeIde->失败");
                    return false;
                }
                
               
            return true;
       }
    }
}
