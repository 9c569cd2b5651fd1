/*
 * Changes the model's outfit from a suit name in args[0]. The name is mapped through suitDic to an
 * equip id and applied to the model as a preview. The server is then asked to save it; on success
 * the change is applied again with the save flag and stored locally. A hint is shown either way,
 * then Complete runs after 500 ms. A missing argument or unknown name completes at once.
 */
using Scripts.Application.Models;
using Scripts.Hotfix;
using System.Collections.Generic;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class Player3DState_Change : Player3DState
    {
        // suitName与suitId的映射关系
        private readonly Dictionary<string, int> suitDic = new()
    {
        {"商务简约",1110 },
        {"商务简约带花",1115 },
        {"商务简约带白色站立",1120 },
        {"商务简约带白色坐着",1125 },
        {"商务简约带白色躺着",1130 },
        {"职业服装",1013 },
        {"精致礼服",1012 },

    };

        public override string Name => "HtChange";

        public override void OnEnter(string[] args)
        {
            try
            {
                // An empty args array completes immediately; a null one throws here and the catch
                // below still calls Complete.
                if (args.Length > 0)
                {
                    Change(args[0]);
                }
                else
                {
                    Complete();
                }
            }
            catch (System.Exception e)
            {
                Complete();
                LogInternal("换装异常: " + e.Message, true);
            }
        }

        /// <summary>
        /// Because this is async void, the caller's try/catch only covers the part before the first
        /// await; exceptions after it do not reach OnEnter.
        /// </summary>
        private async void Change(string suitName)
        {
            if (suitDic.ContainsKey(suitName))
            {
                int combineEquipId = suitDic[suitName];
                //临时换装
                PlayerModel.ChangeEquip(combineEquipId, ModelType.Equip);
              
                //请求 保存服装到服务器
                bool success = await player3dProxy.RequestWearEquip();
                if (success)
                {               
                    //保存 换装数据  
                    PlayerModel.ChangeEquip(combineEquipId, ModelType.Equip, true);
                    PlayerModel.SaveEquip();
                    VeryFacade.Instance.ShowHint("换装成功");
                    LogInternal("换装成功: " + suitName);
                }
                else
                {
                    VeryFacade.Instance.ShowHint("换装失败");
                    LogInternal("换装失败: " + suitName, true);
                }
                // On both success and failure, Complete is reached only after this 500 ms pause.
                await FSTask.Delay(500);
                Complete();
            }
            else
            {
                // Unknown suit names change nothing and complete straight away.
                Complete();
            }
        }
    }
}
