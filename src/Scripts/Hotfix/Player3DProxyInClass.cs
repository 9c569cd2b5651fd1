/*
 * Loads the player's 3D avatar outfit from the server and saves it back, using the shared WebAPI
 * singleton and the user id from the app proxy. GetInitAvatar fetches the worn equipment and
 * makeup, then initializes the player model with item ids and per-type colors. RequestWearEquip
 * and RequestSaveMakeup read the model's current items and send them in two separate requests,
 * split by whether each item's type counts as makeup. Each request reads its outcome from the
 * WebAPI instance's errorCode and requestedData after the await. OnRegister must run first, since
 * every request uses the stored app proxy.
 */
using System.Collections.Generic;
using LitJson;
using Scripts.Application.Models;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;


namespace Scripts.Hotfix
{
    public class Player3DProxyInClass : VeryProxy
    {
        public const string Name = "Player3DProxyInClass";
        public override string ProxyName { get; } = Name;

        private AppProxy appProxy;

        public override void OnRegister()
        {
            base.OnRegister();
            // The proxy is looked up by name. If no AppProxy is registered there, the cast yields
            // null, and the requests throw on UserId, which their catch blocks log.
            appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
        }

        public async FSTask GetInitAvatar()
        {
            try
            {
                WebAPI api = WebAPI.Instance;
                await api.RequestEquipsOnDressInClass(appProxy.UserId);
                if (api.errorCode == 0)
                {
                    JsonData datas = api.requestedData["data"];
                    // An empty in-class outfit falls back to the general dressing request, whose
                    // reply replaces requestedData; that is why data is read again below.
                    if (datas == null || datas.Count == 0)
                    {
                        await api.RequestEquipsOnDress(appProxy.UserId);
                    }

                    datas = api.requestedData["data"];
                    if(datas != null && datas.Count > 0)
                    {
                        List<int> equips = new List<int>();
                        Dictionary<ModelType,int> modelColor = new Dictionary<ModelType, int>();
                        // Each value of the data object is taken as an equipped item id, and the
                        // keys themselves are not used.
                        foreach (var key in datas.Keys)
                        {
                            equips.Add(JsonDataExtension.ReadInt(datas, key));
                        }

                        // Each makeup entry adds its item id and a color keyed by the item's type.
                        // Two entries of the same type make Dictionary.Add throw, which the catch
                        // logs, and the model is then not initialized.
                        await api.RequestMakeupOnDress(appProxy.UserId);
                        datas = api.requestedData["data"];
                        if (datas != null && datas.Count > 0)
                        {
                            foreach (var key in datas.Keys)
                            {
                                JsonData data = datas[key];
                                int itemId = JsonDataExtension.ReadInt(data, "itemId");
                                EquipData equipData = EquipData.GetData(itemId);
                                int colorId = JsonDataExtension.ReadInt(data, "colorId");

                                equips.Add(itemId);
                                modelColor.Add(equipData.Type, colorId);
                            }
                        }
                        else
                        {
                            // Without saved makeup, three fixed item ids are added instead, with
                            // no colors.
                            equips.Add(1008);
                            equips.Add(1045);
                            equips.Add(1007);
                        }

                        Player3DController.Instance.PlayerModel.Initialize(equips, modelColor);
                    }
                    else
                    {
                        // With no equipment at all, the model is initialized with null lists.
                        Player3DController.Instance.PlayerModel.Initialize(null, null);
                    }
                }
                else
                {
                    // On a server error, the model is re-initialized with copies of its current
                    // items and colors, so the shown avatar stays as it was while a hint reports
                    // the network error.
                    List<int> equips = new List<int>(Player3DController.Instance.PlayerModel.CurretnEquip);
                    Dictionary<ModelType, int> modelColor = new Dictionary<ModelType, int>(Player3DController.Instance.PlayerModel.CurrentModelColor);
                    Player3DController.Instance.PlayerModel.Initialize(equips, modelColor);

                    Facade.ShowHint("网络错误");
                }
            }
            catch (System.Exception e)
            {
                VeryFS.Framework.App.Log.Error("RequestShopInfo: " + e.Message);
            }
        }

        public async FSTask<bool> RequestWearEquip()
        {
            // The result stays false on a server error code or on any exception, and both cases
            // are logged through Error.
            bool result = false;
            try
            {
                JsonData json = new JsonData();
                json["userId"] = appProxy.UserId;
                json["partItems"] = ForgeEquipJson(Player3DController.Instance.PlayerModel.CurretnEquip);

                WebAPI api = WebAPI.Instance;
                await api.WearEquipInClass(json);
                if (api.errorCode == 0)
                {
                    result = true;
                }
                else
                {
                    Error(api.errorMsg);
                }
            }
            catch (System.Exception e)
            {
                Error("RequestWearEquip: " + e.Message);
            }

            return result;
        }

        /// <summary>
        /// Builds the wear request's part list from non-makeup items only, one object per item with
        /// its type as partId and a productId of 0. For example, three items where one is lips give
        /// a two-element array. Setting the array type first keeps the result an array even when no
        /// item qualifies.
        /// </summary>
        private JsonData ForgeEquipJson(List<int> equips)
        {
            JsonData json = new JsonData();
            json.SetJsonType(JsonType.Array);
            for (int i = 0; i < equips.Count; i++)
            {
                EquipData equipData = EquipData.GetData(equips[i]);
                if (!IsMakeupEquip(equipData.Type))
                {
                    JsonData item = new JsonData();
                    item["partId"] = (int)equipData.Type;
                    item["itemId"] = equips[i];
                    item["productId"] = 0;
                    json.Add(item);
                }
            }

            return json;
        }

        public async FSTask<bool> RequestSaveMakeup()
        {
            bool result = false;
            try
            {
                JsonData json = new JsonData();
                json["userId"] = appProxy.UserId;
                json["partItems"] = ForgeMakeupJson();

                WebAPI api = WebAPI.Instance;
                await api.SaveMakeup(json);
                if (api.errorCode == 0)
                {
                    result = true;
                }
                else
                {
                    Error(api.errorMsg);
                }
            }
            catch (System.Exception e)
            {
                Error("RequestMakeup: " + e.Message);
            }

            return result;
        }

        /// <summary>
        /// Mirrors ForgeEquipJson but keeps only makeup items, and adds each item's colorId, which
        /// falls back to 0 when its type has no stored color.
        /// </summary>
        private JsonData ForgeMakeupJson()
        {
            List<int> equips = Player3DController.Instance.PlayerModel.CurretnEquip;
            Dictionary<ModelType,int> modelColor = Player3DController.Instance.PlayerModel.CurrentModelColor;
            JsonData json = new JsonData();
            json.SetJsonType(JsonType.Array);
            for (int i = 0; i < equips.Count; i++)
            {
                EquipData equipData = EquipData.GetData(equips[i]);
                if (IsMakeupEquip(equipData.Type))
                {
                    JsonData item = new JsonData();
                    item["partId"] = (int)equipData.Type;
                    item["itemId"] = equips[i];
                    item["productId"] = 0;
                    item["colorId"] = modelColor.ContainsKey(equipData.Type) ? modelColor[equipData.Type] : 0;
                    json.Add(item);
                }
            }
            return json;
        }

        private bool IsMakeupEquip(ModelType type)
        {
            // Exactly these five types count as makeup, and every other type is sent as wearable
            // equipment.
            return type is ModelType.face or ModelType.lash or ModelType.lips or ModelType.decoration or ModelType.eyebrow;
        }
        
        private void Error(string msg)
        {
            // Tags every message from this proxy so its errors can be told apart in the shared
            // log.
            Log.Error("[Player3D_InClass] " + msg);
        }
    }
}
