/*
 * Holds the per-user state for the 3D avatar feature and keeps it in step with the server through
 * the WebAPI singleton. That state is the owned (cupboard) items, the shop catalogue, the
 * viewed-item lists and the free makeup count. Most request methods await a WebAPI call, check
 * errorCode == 0 and read requestedData["data"]; inside a try, any exception is logged through
 * Error and not thrown. OnRegister must run before any request, because every call takes UserId
 * from appProxy. The red-dot "new item" checks combine shopDic, cupboardEquipList, both viewed
 * lists and suit parent data from EquipData. Outgoing payloads split makeup-type items, which
 * carry color ids, from all other equipment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Scripts.Application.Models;
using LitJson;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using IDEGUI.Data;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Registered with the facade under Name; other code reaches it by that string through
    /// RetrieveProxy.
    /// </summary>
    public class Player3DProxy : VeryProxy
    {
        public const string Name = "Player3DProxy";
        /// <summary>
        /// The new keyword hides the base NAME, so reading NAME through this type gives the same
        /// string as Name.
        /// </summary>
        public new const string NAME = Name;
        /// <summary>
        /// Besides its use here, this id is dropped when the cupboard list is read, always counts
        /// as owned in IsInCupboard, and is sent as an extra wear item by SendInitAvatar.
        /// </summary>
        public const int EmptyOrnamentId = 1056;
        /// <summary>
        /// Set in OnRegister. A request made before registration throws NullReferenceException on
        /// UserId; the try blocks below catch and log it, but the two FirstTimeEnterUI methods do
        /// not.
        /// </summary>
        AppProxy appProxy;

        public override string ProxyName { get; } = Name;
        Player3DModel playerModel = AvatarMgr.Instance.PlayerModel;

        /// <summary>
        /// The key holds the user id, so accounts that share a device keep separate viewed lists;
        /// for user 42 the key is "cupboard_view_key_42".
        /// </summary>
        public string CupboardViewKey => $"cupboard_view_key_{appProxy.UserId}";
        public bool IsInitAvatar => isInitAvatar;

        public bool JustDressUp
        {
            get => justDressUp;
            set => justDressUp = value;
        }

        public bool IsFirstTimeEnterUI => isFirstTimeEnterUI;
        public bool IsInWhiteList => isInWhiteList;

        /// <summary>
        /// Ids the user has opened in the cupboard, stored only on the device through PlayerPrefs.
        /// </summary>
        public readonly List<int> viewedCupboardList = new List<int>();
        /// <summary>
        /// Ids the server reports as already viewed in the shop, filled by GetViewedShopList and
        /// added to locally by OnShopItemClick.
        /// </summary>
        readonly List<int> viewedShopList = new List<int>();
        /// <summary>
        /// Owned item ids from the server, plus the ids of suits whose parts are all owned;
        /// GetCupboardList adds those suit ids.
        /// </summary>
        readonly List<int> cupboardEquipList = new List<int>();
        /// <summary>
        /// Shop catalogue keyed by equipId, filled once by RequestShopInfo; the key doubles as the
        /// lookup for productId and price.
        /// </summary>
        public readonly Dictionary<int, ShopData> shopDic = new Dictionary<int, ShopData>();

        /// <summary>
        /// Raised on every set of LeftFreeMakeupCount, even when the new value equals the old one.
        /// </summary>
        public Action<int> OnFreeMakeupCountChange;

        int _leftFreeMakeupCount = 0;
        public int LeftFreeMakeupCount
        {
            get => _leftFreeMakeupCount;
            set
            {
                _leftFreeMakeupCount = value;
                OnFreeMakeupCountChange?.Invoke(value);
            }
        }

        /// <summary>
        /// Both values come from RequestPlayer3DSummary, and LeftFreeMakeupCount is derived from
        /// their difference.
        /// </summary>
        int ConstFreeMakeupMaxCount = 0;
        int hasMakeupCount = 0;
        /// <summary>
        /// Price of a makeup save once the free saves are used up. It is read from the shop entry
        /// with costumeType 0 and stays 0 until RequestShopInfo has run.
        /// </summary>
        public int makeupCostCoin = 0;
        bool isInitAvatar = false;
        bool isFirstTimeEnterUI = false; //现在的判断为：接口判空//
        bool isInWhiteList = false;
        bool justDressUp = false;

        public List<int> CupboardEquipList => cupboardEquipList;

        // Framework methods
        public override void OnRegister()
        {
            base.OnRegister();
            // The as cast leaves appProxy null if the proxy registered under that name is not an
            // AppProxy.
            appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
        }

        public async void GetWhiteList()
        {
            // Reads the AB test result that AppProxy already holds and stores it for
            // IsInWhiteList; nothing is fetched here.
            isInWhiteList = appProxy.IsAbTestHit(AppProxy.EABTestBatchType.IsInCharacter3DWhiteList);
        }


        /// <summary>
        /// The viewed cupboard list is rebuilt from PlayerPrefs first. Then the worn equipment and
        /// the worn makeup are fetched in that order and the model is initialized from them. If the
        /// first request fails, the model's current equipment and colors are reused instead.
        /// </summary>
        public async FSTask GetInitAvatar(bool showWhenComplete = true)
        {
            try
            {
                InitCupbaordViewList();

                List<int> equipList = null;
                Dictionary<ModelType, int> colorDic = null;

                WebAPI webAPI = WebAPI.Instance;
                // Set before the request, so the avatar counts as shown while the data is still
                // loading; Visible is decided afterwards.
                AvatarMgr.Instance.Camera.ShouldShowAvatar = true;
                await webAPI.RequestEquipsOnDress(appProxy.UserId);
                if (webAPI.errorCode == 0)
                {
                    var data = webAPI.requestedData["data"];
                    // If the server reports no worn equipment, the makeup request is skipped and
                    // Initialize receives null for both collections.
                    if (data != null && data.Count > 0)
                    {
                        equipList = new List<int>();
                        colorDic = new Dictionary<ModelType, int>();
                        foreach (string key in data.Keys)
                        {
                            // Only the values are used; the keys of the equipment object are
                            // ignored.
                            equipList.Add(data.ReadInt(key));
                        }

                        await webAPI.RequestMakeupOnDress(appProxy.UserId);

                        // data now holds the makeup response, since requestedData is overwritten
                        // by the second request.
                        data = webAPI.requestedData["data"];
                        if (data != null && data.Count > 0)
                        {
                            foreach (string key in data.Keys)
                            {
                                var one = data[key];
                                var equipId = one.ReadInt("itemId");
                                var equipData = EquipData.GetData(equipId);
                                var color = one.ReadInt("colorId");
                                equipList.Add(equipId);
                                // Two makeup entries of the same Type make Add throw
                                // ArgumentException; the catch then logs it and Initialize is
                                // never called.
                                colorDic.Add(equipData.Type, color);
                            }
                        }
                    }

                    // On success the camera shows the avatar only when the caller asked for it.
                    AvatarMgr.Instance.Camera.Visible = showWhenComplete;
                }
                else
                {
                    // On failure the avatar is shown only if the model already has equipment to
                    // display.
                    if (AvatarMgr.Instance.PlayerModel.CurretnEquip.Count > 0)
                    {
                        AvatarMgr.Instance.Camera.Visible = showWhenComplete;
                    }

                    // New collections are built from the model's current ones, so Initialize does
                    // not receive the model's own instances.
                    equipList = new List<int>(AvatarMgr.Instance.PlayerModel.CurretnEquip);
                    colorDic = new Dictionary<ModelType, int>(AvatarMgr.Instance.PlayerModel.CurrentModelColor);
                    Facade.ShowHint("网络错误", false);
                }

                AvatarMgr.Instance.PlayerModel.Initialize(equipList, colorDic);
            }
            catch (Exception e)
            {
                Error("RequestShopInfo: " + e.Message);
            }
        }

        /// <summary>
        /// Duplicate ids are ignored. A new id rewrites the whole pipe-joined list, so viewed ids
        /// [3, 7] are stored as "3|7".
        /// </summary>
        public void ViewCupboardItem(int equipId)
        {
            if (!viewedCupboardList.Contains(equipId))
            {
                viewedCupboardList.Add(equipId);
                var save = string.Join('|', viewedCupboardList);
                PlayerPrefs.SetString(CupboardViewKey, save);
                // Writes the preference to disk at once, so the viewed state outlives a crash or
                // forced quit.
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Pieces that fail int.TryParse are dropped, so a damaged stored string only loses those
        /// entries.
        /// </summary>
        void InitCupbaordViewList()
        {
            viewedCupboardList.Clear();
            if (PlayerPrefs.HasKey(CupboardViewKey))
            {
                var temp = PlayerPrefs.GetString(CupboardViewKey);
                var ids = temp.Split('|');
                foreach (var idStr in ids)
                {
                    if (int.TryParse(idStr, out var id))
                    {
                        viewedCupboardList.Add(id);
                    }
                }
            }
        }

        /// <summary>
        /// 是否有该部件的柜子新物品
        /// </summary>
        /// <param name="modelType"></param>
        /// <returns></returns>
        public bool HasNewCupboardItem(ModelType modelType)
        {
            // ModelType.Multi matches every type, so it asks whether any owned item is new. The
            // loop stops at the first match.
            foreach (var equipId in cupboardEquipList)
            {
                var equip = EquipData.GetData(equipId);
                if ((modelType == ModelType.Multi || modelType == equip.Type) && IsNewCupboardItem(equipId))
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsNewCupboardItem(int equipId)
        {
            // Cupboard newness uses the local viewed list, not the server one, and parts of a suit
            // are never new on their own.
            return (!viewedCupboardList.Contains(equipId)) && (!IsBelongToSuit(equipId));
        }

        /// <summary>
        /// The response is an object of groups, each an array of items with an itemId. The list is
        /// cleared only after a successful request, so a failed one keeps the previous contents.
        /// </summary>
        public async FSTask GetCupboardList()
        {
            try
            {
                WebAPI webAPI = WebAPI.Instance;
                await webAPI.RequestCupboardList(appProxy.UserId);
                if (webAPI.errorCode == 0)
                {
                    cupboardEquipList.Clear();
                    var data = webAPI.requestedData["data"];
                    if (data != null && data.Count > 0)
                    {
                        foreach (string key in data.Keys)
                        {
                            var one = data[key];
                            foreach (JsonData child in one)
                            {
                                var id = child.ReadInt("itemId");
                                if (id != EmptyOrnamentId)
                                {
                                    cupboardEquipList.Add(id);
                                }
                            }
                        }
                    }

                    // Adds a suit's own id when all of its parts are owned. For example, suit 500
                    // with parts {10, 11}, both in the list, appends 500; this makes
                    // IsInCupboard(500) true.
                    var dic = AvatarMgr.Instance.PlayerModel.SuitDic;
                    foreach (var pair in dic)
                    {
                        var isAllIn = true;
                        foreach (var one in pair.Value)
                        {
                            if (!cupboardEquipList.Contains(one))
                            {
                                isAllIn = false;
                                break;
                            }
                        }

                        if (isAllIn)
                        {
                            var suitId = pair.Key;
                            cupboardEquipList.Add(suitId);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Error("GetCupboardList: " + e.Message);
            }
        }

        /// <summary>
        /// The response is an array of ids. int.Parse throws FormatException on a non-numeric
        /// element; that is logged, and the list keeps the ids parsed before it.
        /// </summary>
        public async FSTask GetViewedShopList()
        {
            try
            {
                WebAPI webAPI = WebAPI.Instance;
                await webAPI.RequestViewedShopList(appProxy.UserId);
                if (webAPI.errorCode == 0)
                {
                    viewedShopList.Clear();
                    var data = webAPI.requestedData["data"];
                    if (data != null && data.Count > 0)
                    {
                        foreach (var one in data)
                        {
                            viewedShopList.Add(int.Parse(one.ToString()));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Error("GetViewedShopList: " + e.Message);
            }
        }

        /// <summary>
        /// 道具界面点击道具，则认为浏览了，直接发协议记录已读
        /// </summary>
        /// <param name="equipId"></param>
        public void OnShopItemClick(int equipId)
        {
            // The id is marked viewed locally before the server confirms, so the red dot clears
            // even if the send fails. At most one id is sent per click.
            List<int> clickEquiList = new List<int>();
            var data = EquipData.GetData(equipId);
            if (!viewedShopList.Contains(equipId))
            {
                clickEquiList.Add(equipId);
                viewedShopList.Add(equipId);
            }

            if (clickEquiList.Count > 0)
            {
                // Not awaited; SendClickShopItem catches and logs its own errors.
                SendClickShopItem(clickEquiList);
            }
        }

        /// <summary>
        /// ForgeEquipJson drops makeup-type ids, so viewing a makeup item sends an empty partItems
        /// array.
        /// </summary>
        public async FSTask SendClickShopItem(List<int> equips)
        {
            try
            {
                bool rlt = false;
                JsonData json = new JsonData();
                json["userId"] = appProxy.UserId;
                json["partItems"] = ForgeEquipJson(equips);
                WebAPI webAPI = WebAPI.Instance;
                await webAPI.ViewShopItem(json);
                if (webAPI.errorCode == 0)
                {
                    rlt = true;
                }
                else
                {
                    Error(webAPI.errorMsg);
                }
            }
            catch (Exception exception)
            {
                Error("SendClickShopItem: " + exception.Message);
            }
        }

        /// <summary>
        /// 道具是否为新道具
        /// 1.不在服务器已NEW列表
        /// 2.不在柜子
        /// 3.如果是单品的，不是一个套件的一部分
        /// </summary>
        /// <param name="equipId"></param>
        /// <returns></returns>
        public bool IsShopItemNew(int equipId)
        {
            // Unlike IsNewCupboardItem, this checks the server's viewed list and also counts owned
            // items as not new.
            return (!viewedShopList.Contains(equipId)) && (!cupboardEquipList.Contains(equipId)) && (!IsBelongToSuit(equipId));
        }

        /// <summary>
        /// True only when the item has a parent (ParentId != 0) and that parent is a suit unit; an
        /// item with ParentId 0 is never a suit part.
        /// </summary>
        bool IsBelongToSuit(int equipId)
        {
            var rlt = false;
            var data = EquipData.GetData(equipId);
            if (data.ParentId != 0)
            {
                var pData = EquipData.GetData(data.ParentId);
                if (pData.IsSuitUnit)
                {
                    rlt = true;
                }
            }

            return rlt;
        }

        /// <summary>
        /// 该分类是否有新物品，用于UI小红点的显示
        /// </summary>
        /// <param name="modelType"></param>
        /// <returns></returns>
        public bool HasNewShopItem(ModelType modelType)
        {
            // shopDic can hold placeholder suit entries added by RequestShopInfo, so suits are
            // checked here too.
            foreach (var pair in shopDic)
            {
                var equipData = EquipData.GetData(pair.Key);
                if ((modelType == ModelType.Multi || modelType == equipData.Type) &&
                    IsShopItemNew(pair.Key))
                {
                    return true;
                }
            }

            return false;
        }

    /// <summary>
    /// 请求商店信息
    /// </summary>
    /// <returns></returns>
    public async FSTask RequestShopInfo()
        {
            try
            {
                // Acts as a cache: once shopDic holds entries, later calls send no request. A
                // response with only the makeup price entry leaves it empty, so the next call
                // requests again.
                if (shopDic.Count == 0)
                {
                    WebAPI webAPI = WebAPI.Instance;
                    await WebAPI.Instance.GetPlayer3DShopInfo(appProxy.UserId);
                    if (webAPI.errorCode == 0)
                    {
                        shopDic.Clear();
                        var data = webAPI.requestedData["data"];
                        if (data != null)
                        {
                            foreach (JsonData one in data)
                            {
                                var shopData = new ShopData(one);
                                // The entry with costumeType 0 carries the makeup save price, not
                                // a wearable item.
                                if (shopData.costumeType == 0)
                                {
                                    makeupCostCoin = shopData.price;
                                    continue;
                                }

                                // Ids unknown to EquipData.EquipDict are skipped, so EquipData
                                // lookups on shopDic keys elsewhere only see known ids.
                                if (!EquipData.EquipDict.ContainsKey(shopData.equipId))
                                {
                                    continue;
                                }

                                shopDic.Add(shopData.equipId, shopData);
                            }
                        }

                        //个别套件是隐藏的，但是是套件部件的父节点
                        var suitDic = AvatarMgr.Instance.PlayerModel.SuitDic;
                        // When every part of a suit is on sale but the suit itself is not listed,
                        // a placeholder entry carrying only the suit's equipId is added. The suit
                        // then shows in shopDic and in the new-item checks.
                        foreach (var pair in suitDic)
                        {
                            var isAllIn = true;
                            foreach (var one in pair.Value)
                            {
                                if (!shopDic.ContainsKey(one))
                                {
                                    isAllIn = false;
                                    break;
                                }
                            }

                            if (isAllIn && (!shopDic.ContainsKey(pair.Key)))
                            {
                                var temp = new ShopData(null);
                                temp.equipId = pair.Key;
                                shopDic.Add(temp.equipId, temp);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Error("RequestShopInfo: " + e.Message);
            }
        }

        void FakeShopData()
        {
        }

        /// <summary>
        /// Sums the prices of the child parts that are not owned and are on sale. For parts {10,
        /// 11, 12} with 10 owned, 11 priced 30 and 12 absent from the shop, the result is 30.
        /// </summary>
        public int GetCombinePrice(int equipId)
        {
            var rlt = 0;
            var childs = AvatarMgr.Instance.PlayerModel.GetChildEquips(equipId);
            foreach (var child in childs)
            {
                if (!cupboardEquipList.Contains(child) && shopDic.ContainsKey(child))
                {
                    rlt += shopDic[child].price;
                }
            }

            return rlt;
        }

        /// <summary>
        /// 是否已在柜子中（也可以表示是否已经购买拥有了）
        /// </summary>
        /// <param name="equipId"></param>
        /// <returns></returns>
        public bool IsInCupboard(int equipId)
        {
            var equip = EquipData.GetData(equipId);
            // Body items count as owned only when all their child parts are owned; any other item
            // is owned if listed or if it is EmptyOrnamentId.
            return equip.Type == ModelType.Body ? IsCombineInCupboard(equipId) : (cupboardEquipList.Contains(equipId) || equipId == EmptyOrnamentId);
        }

        /// <summary>
        /// True when there are no child parts, because the loop never clears rlt.
        /// </summary>
        public bool IsCombineInCupboard(int equipId)
        {
            var rlt = true;
            var childs = AvatarMgr.Instance.PlayerModel.GetChildEquips(equipId);
            foreach (var child in childs)
            {
                if (!cupboardEquipList.Contains(child))
                {
                    rlt = false;
                    break;
                }
            }

            return rlt;
        }

        /// <summary>
        /// Sends the current wear items, the current makeup and a fixed extra list in one
        /// initialization call. Returns true only when the server reports errorCode 0.
        /// </summary>
        public async FSTask<bool> SendInitAvatar()
        {
            bool rlt = false;
            try
            {
                //提取位置0的装备信息
                List<int> extraEquipList = new List<int>();
                var pinchDic = new Dictionary<ModelType, List<int>>();
                pinchDic.Add(ModelType.Hair, new List<int>() {1004, 1017, 1018});
                pinchDic.Add(ModelType.Jaw, new List<int>() {1005, 1021, 1022});
                pinchDic.Add(ModelType.Face, new List<int>() {1003, 1025, 1026});
                pinchDic.Add(ModelType.Suit, new List<int>() {1031, 1032, 1033, 1030, 1014, 1006});
                pinchDic.Add(ModelType.ClotheOrnamentLeft, new List<int>() {Player3DProxy.EmptyOrnamentId});
                // Flattens the per-type id lists into one list of 16 ids (3 + 3 + 3 + 6 + 1).
                foreach (var pair in pinchDic)
                {
                    extraEquipList.AddRange(pair.Value);
                }

                JsonData json = new JsonData();
                json["userId"] = appProxy.UserId;
                // Makeup-type items are left out of wearItems by ForgeEquipJson and sent in
                // pinchItems instead.
                json["wearItems"] = ForgeEquipJson(AvatarMgr.Instance.PlayerModel.CurretnEquip);
                json["pinchItems"] = ForgeMakeupJson();
                json["extraWearItems"] = ForgeEquipJson(extraEquipList);
                WebAPI webAPI = WebAPI.Instance;
                await webAPI.InitAvatar(json);
                if (webAPI.errorCode == 0)
                {
                    rlt = true;
                }
                else
                {
                    Error(webAPI.errorMsg);
                }
            }
            catch (Exception exception)
            {
                Error("RequestInitAvatar: " + exception.Message);
            }

            return rlt;
        }

        /// <summary>
        /// The modal wait is closed after the catch, so it also closes when the request throws.
        /// </summary>
        public async FSTask<bool> RequestWearEquip()
        {
            bool rlt = false;
            try
            {
                TriggerWaitingLoaing(true);
                var equips = AvatarMgr.Instance.PlayerModel.CurretnEquip;
                var equipJson = ForgeEquipJson(equips);
                // When no ClotheOrnamentLeft item is worn, an entry for that part with itemId 0
                // and productId 0 is appended, so the payload always names that part.
                if (!HasOrnament(equips))
                {
                    var defaultOrnament = new JsonData();
                    defaultOrnament["partId"] = (int) ModelType.ClotheOrnamentLeft;
                    defaultOrnament["itemId"] = 0;
                    defaultOrnament["productId"] = 0;
                    equipJson.Add(defaultOrnament);
                }

                JsonData json = new JsonData();
                json["userId"] = appProxy.UserId;
                json["partItems"] = equipJson;
                WebAPI webAPI = WebAPI.Instance;
                await webAPI.WearEquip(json);
                if (webAPI.errorCode == 0)
                {
                    // Left true for callers to read and reset through JustDressUp.
                    justDressUp = true;
                    rlt = true;
                }
                else
                {
                    Error(webAPI.errorMsg);
                }
            }
            catch (Exception exception)
            {
                Error("RequestWearEquip: " + exception.Message);
            }

            TriggerWaitingLoaing(false);
            return rlt;
        }

        bool HasOrnament(List<int> equips)
        {
            var rlt = false;
            for (int i = 0; i < equips.Count; i++)
            {
                var data = EquipData.GetData(equips[i]);
                if (data.Type == ModelType.ClotheOrnamentLeft)
                {
                    rlt = true;
                    break;
                }
            }

            return rlt;
        }

        /// <summary>
        /// Returns the server's errorCode, where 0 means success. If an exception is caught before
        /// the request completes, rlt keeps its initial 0.
        /// </summary>
        public async FSTask<int> RequestBuyEquip(List<int> equips)
        {
            int rlt = 0;
            try
            {
                TriggerWaitingLoaing(true);
                JsonData json = new JsonData();
                json["userId"] = appProxy.UserId;
                json["partItems"] = ForgeEquipJson(equips);
                WebAPI webAPI = WebAPI.Instance;
                await webAPI.BuyEquip(json);
                // A successful purchase does not change cupboardEquipList here.
                rlt = webAPI.errorCode;
                if (webAPI.errorCode == 0)
                {
                }
                else
                {
                    Error(webAPI.errorMsg);
                }
            }
            catch (Exception exception)
            {
                Error("RequestBuyEquip: " + exception.Message);
            }

            TriggerWaitingLoaing(false);
            return rlt;
        }

        public async FSTask<bool> RequestSaveMakeup()
        {
            bool rlt = false;
            try
            {
                TriggerWaitingLoaing(true);
                JsonData json = new JsonData();
                json["userId"] = appProxy.UserId;
                json["partItems"] = ForgeMakeupJson();
                WebAPI webAPI = WebAPI.Instance;
                await webAPI.SaveMakeup(json);
                if (webAPI.errorCode == 0)
                {
                    // Free saves are used first: a count of 2 drops to 1 and raises
                    // OnFreeMakeupCountChange. At 0 or below, the local coin total is reduced by
                    // makeupCostCoin instead.
                    if (LeftFreeMakeupCount > 0)
                    {
                        LeftFreeMakeupCount--;
                    }
                    else
                    {
                        DataUser.GlobalTotalCoin -= makeupCostCoin;
                    }

                    rlt = true;
                }
                else
                {
                    Error(webAPI.errorMsg);
                }
            }
            catch (Exception exception)
            {
                Error("RequestMakeup: " + exception.Message);
            }

            TriggerWaitingLoaing(false);
            return rlt;
        }

        public async FSTask<bool> RequestPlayer3DSummary()
        {
            bool rlt = false;
            try
            {
                WebAPI webAPI = WebAPI.Instance;
                await webAPI.RequestPlayer3DSummary(appProxy.UserId);
                if (webAPI.errorCode == 0)
                {
                    rlt = true;
                    var data = webAPI.requestedData["data"];
                    if (data != null)
                    {
                        ConstFreeMakeupMaxCount = data.ReadInt("pinchFreeCount");
                        hasMakeupCount = data.ReadInt("pinchCount");
                        // For pinchFreeCount 3 and pinchCount 1, the free count left is 2. If
                        // pinchCount exceeds pinchFreeCount the result is negative, and
                        // RequestSaveMakeup then charges coins.
                        LeftFreeMakeupCount = ConstFreeMakeupMaxCount - hasMakeupCount;
                        isInitAvatar = data.ReadBool("isInit");
                    }
                }
            }
            catch (Exception exception)
            {
                Error("RequestPlayer3DSummary: " + exception.Message);
            }

            return rlt;
        }

        public async FSTask RequestFirstTimeEnterUI()
        {
            WebAPI webAPI = WebAPI.Instance;
            var storedValue = await webAPI.RecordUserActionAsync(appProxy.UserId, "FirstTimeEnterUI");
            // A null or empty stored value means nothing was recorded yet, so this is the first
            // visit. SaveFirstTimeEnterUI writes "true" under the same key. Neither method catches
            // exceptions.
            isFirstTimeEnterUI = string.IsNullOrEmpty(storedValue);
        }

        public async FSTask SaveFirstTimeEnterUI()
        {
            WebAPI webAPI = WebAPI.Instance;
            await webAPI.SaveUserDataAsync(appProxy.UserId, "FirstTimeEnterUI", "true");
        }

        public async FSTask<bool> SaveCaptureScreen(string imgUrl)
        {
            bool rlt = false;
            try
            {
                WebAPI webAPI = WebAPI.Instance;
                await webAPI.SavePortraitCapture(appProxy.UserId, imgUrl);
                if (webAPI.errorCode == 0)
                {
                   rlt = true;
                }
                else
                {
                    Error(webAPI.errorMsg);
                }
            }
            catch (Exception exception)
            {
                Error("SaveCaptureScreen: " + exception.Message);
            }

            return rlt;
        }

        /// <summary>
        /// Builds the payload entries for non-makeup items. SetJsonType makes an empty input
        /// serialize as an empty array, not as null.
        /// </summary>
        JsonData ForgeEquipJson(List<int> equips)
        {
            var jsonData = new JsonData();
            jsonData.SetJsonType(JsonType.Array);
            for (int i = 0; i < equips.Count; i++)
            {
                var equipId = equips[i];
                var equip = EquipData.GetData(equipId);
                if (IsMakeupEquip(equip.Type))
                {
                    continue;
                }

                JsonData temp = new JsonData();
                temp["partId"] = (int) equip.Type;
                temp["itemId"] = equipId;
                // productId comes from the shop catalogue and is 0 for items not on sale, such as
                // default items.
                temp["productId"] = shopDic.ContainsKey(equipId) ? shopDic[equipId].productId : 0;
                jsonData.Add(temp);
            }

            return jsonData;
        }

        JsonData ForgeMakeupJson()
        {
            // Reads the model directly, not a parameter. Only makeup-type items are sent, and each
            // gets its current color id, or 0 when no color is set for its type.
            var currentEquips = AvatarMgr.Instance.PlayerModel.CurretnEquip;
            var curColorDic = AvatarMgr.Instance.PlayerModel.CurrentModelColor;
            var jsonData = new JsonData();
            jsonData.SetJsonType(JsonType.Array);
            for (int i = 0; i < currentEquips.Count; i++)
            {
                var equipId = currentEquips[i];
                var equip = EquipData.GetData(equipId);
                if (IsMakeupEquip(equip.Type))
                {
                    JsonData temp = new JsonData();
                    temp["partId"] = (int) equip.Type;
                    temp["itemId"] = equipId;
                    temp["productId"] = shopDic.ContainsKey(equipId) ? shopDic[equipId].productId : 0;
                    temp["colorId"] = curColorDic.ContainsKey(equip.Type) ? curColorDic[equip.Type] : 0;
                    jsonData.Add(temp);
                }
            }

            return jsonData;
        }

        /// <summary>
        /// These five types make up the makeup set; they go to makeup payloads and are excluded
        /// from equipment payloads.
        /// </summary>
        bool IsMakeupEquip(ModelType type)
        {
            return type == ModelType.Eyebrow || type == ModelType.Eye || type == ModelType.Lip || type == ModelType
                .Makeup || type == ModelType.Blush;
        }

        public void Track(string key, Dictionary<string, object> prop = null)
        {
            // The common properties come first; caller properties with the same key overwrite
            // them.
            var param = appProxy.BuildCommonTrackProperties(true);
            if (prop != null)
            {
                foreach (var pair in prop)
                {
                    param[pair.Key] = pair.Value;
                }

                prop = null;
            }

            SensorsAnalytics.SensorsDataAPI.Track(key, param);
        }

        /// <summary>
        /// Callers pair a true call with a false call after their request, so the modal wait
        /// closes.
        /// </summary>
        public void TriggerWaitingLoaing(bool trigger)
        {
            if (trigger)
            {
                UIModule.ShowModalWait();
            }
            else
            {
                UIModule.CloseModalWait();
            }
        }

        /// <summary>
        /// 是否有新商城道具
        /// </summary>
        /// <returns></returns>
        public bool ExistNewEquipment()
        {
            // Checks only the server's viewed list, so owned items and suit parts still count
            // here, unlike IsShopItemNew.
            foreach (var pair in shopDic)
            {
                if (!viewedShopList.Contains(pair.Key))
                {
                    return true;
                }
            }

            return false;
        }

        private void Error(string msg)
        {
            // The [Player3D] prefix groups these errors in the log; each caller adds its own
            // method tag.
            Log.Error($"[Player3D] {msg}");
        }
    }
}
