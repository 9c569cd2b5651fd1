/*
 * Fills in a challenge-complete panel and counts down to the next level. The constructor stores
 * the view, result parameters and callback, then runs Init. Init shows time, memory, passed cases
 * and the result with a success sound, shows and animates the coin section when the parameters ask
 * for it, and finally starts a countdown of about 3.2 seconds that ends by invoking the callback.
 * Init catches its own exceptions, so a failure before CountDown is only logged and the callback
 * never fires.
 */
using System;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    
public class OJChallengeCompleteView2 
{
    private const string TAG = "[OJChallengeCompleteView2]";

    private FairyGUI.GComponent _viewCom;
    protected LessonProxy _lessonProxy;
    private VeryFacade Facade
    {
        get { return VeryFacade.Instance; }
    }
    
    OJCompleteParams2 _ojCompleteParams;

    private Action _countDownEndCallback;

    public OJChallengeCompleteView2(FairyGUI.GComponent view, OJCompleteParams2 ojCompleteParams, Action coutDownCallback)
    {
        _viewCom = view;
        _ojCompleteParams = ojCompleteParams;
        _countDownEndCallback = coutDownCallback;
        // Init has no awaits, so it runs through to CountDown's first delay and the labels are set
        // before the constructor returns.
        Init();
    }

    public async void Init()
    {
        try
        {
            _lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;

            SetSuccessBox(_ojCompleteParams?.codeCommonErrorInfo);
            

            var courseProxy = Facade.RetrieveProxy("CourseProxy") as Proxies.CourseProxy;
            
            // Null parameters or showCoin false hide the coin section.
            var noGold = _ojCompleteParams == null || !_ojCompleteParams.showCoin;
            var goldCtl = _viewCom.GetController("gold");
            goldCtl.SetSelectedPage(noGold ? "false" : "true");
            // Reads the page back instead of using noGold; the two always agree here.
            if (goldCtl.selectedPage == "true")
            {
                InitCoin();
            }
            CountDown();
        }
        catch (Exception e)
        {
            Debug.LogError($"{TAG} OnRegister exception {e.Message}");
        }
    }

    /// <summary>
    /// 初始化金币数据
    /// </summary>
    void InitCoin()
    {
        var coinReceived = _ojCompleteParams.coinReceived;
        var coinNum = _ojCompleteParams.coinNum;
        _viewCom.GetController("received").SetSelectedPage(coinReceived ? "true" : "false");
        GTextField goldCntText = _viewCom.GetChild("goldCnt").asTextField;
        goldCntText.text = $"+0";//去掉bug， 不要让播放过程中的残影显示为获得满金币
        GoldLog.Log("old oj coin num " + coinNum.ToString());
        //只有第一次获得勇士币才播放动画
        if (!coinReceived)
        {
            // Coins that were already received stay at "+0" with no animation or sound.
            UIUtil.PlayNumberChangeAnim(goldCntText, "+{0}", 0, coinNum, 60, null, () =>
            {
                //每3帧播放一次音效
                if (Time.frameCount % 3 == 0)
                    AudioModule.PlaySound("audio/goldReward/gold.mp3", AudioChannel.Music);
            });
        }
    }

    /// <summary>
    /// 设置成功框
    /// </summary>
    /// <param name="pei"></param>
    private void SetSuccessBox(CodeCommonErrorInfo pei)
    {
        if (pei == null)
        {
            return;
        }

        var timeAndMem = _viewCom.GetChild("timeAndMem_text").asTextField;
        // Example: timeCost 12 and memoryCost 256 show as "12/256"; units are whatever the data
        // uses.
        timeAndMem.text = $"{pei.timeCost}/{pei.memoryCost}";


        var casePass = _viewCom.GetChild("casePass_text").asTextField;
        casePass.text = $"{pei.passCaseCount.ToString()}/{pei.caseCount.ToString()}";

        var result = _viewCom.GetChild("result_text").asTextField;
        result.text = PythonSoftUtil.GetResultShow( pei.result);
        AudioModule.PlaySound("audio/sb3Pass.mp3", AudioChannel.PopupDialog);
    }

    /// <summary>
    /// Empty, so disposing does not stop a countdown that is already running or its callback.
    /// </summary>
    public void Dispose()
    {
        
    }
    public async void CountDown() 
    {
        var countDownTxt = _viewCom.GetChild("countDown").asTextField;
        countDownTxt.visible = true;
        // The "3" text stays up for 1.2 s (200 + 1000 ms), then "2" and "1" for 1 s each, and the
        // callback fires at about 3.2 s.
        countDownTxt.text = "3秒后进入下一关";
        await FSTask.Delay(200);
        await FSTask.Delay(1000);
        countDownTxt.text = "2秒后进入下一关";
        await FSTask.Delay(1000);
        countDownTxt.text = "1秒后进入下一关";
        await FSTask.Delay(1000);
        _countDownEndCallback?.Invoke();
    }
}
}
