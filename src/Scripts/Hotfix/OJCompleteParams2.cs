/*
 * Holds the values for an OJ completion page: the run's error info, whether to show the coin
 * animation, the treasure coin count and whether it was received.
 */
using FairyGUI;
using FairyGUI.Utils;
using Newtonsoft.Json;
using Scripts.Hotfix.Proxies;
using System;
using UnityEngine;
using UnityEngine.UI;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Random = UnityEngine.Random;

namespace Scripts.Hotfix
{
    public class OJCompleteParams2
    {
        public CodeCommonErrorInfo codeCommonErrorInfo;
        public bool showCoin;//是否展示动画
        public int coinNum;//宝藏里的墨豆数量
        public bool coinReceived;

    }
}
