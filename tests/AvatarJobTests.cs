using System.IO;
using System.Threading;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// The avatar screen from the start, for a returning user (the first-visit record and the avatar
    /// summary answered): the shop's parts that the equipment table holds, one tried on and bought
    /// with coins, then back to the home page (tests/data/avatar-shop).
    /// </summary>
    public class AvatarJobTests
    {
        [Fact]
        public void TheShopListsTheTablesPartsOfItsAnswerAndAPairOfShoesIsBought()
        {
            const string Custom = "PlayerCustomUI.3DPlayer/";
            using (var app = new AppRun("avatar-shop"))
            {
                app.Start();
                app.SignIn();
                app.WaitForOutput("[Player3d] HomepagePlayerShopTask InitAvatar done", 60);
                app.Do("click HomepageView.Universal/root/contentList/n0/userProfile/player_shop");
                app.WaitFor("  PlayerCustomUI.3DPlayer [", 60);

                // The shoes: the shop offers three, of which the table holds 1007 (30) and 1038 (40).
                app.Do("click " + Custom + "content/equip_radio_group/#4");
                string shoes = app.WaitFor("num [GTextField] \"30\"");
                Assert.Contains("num [GTextField] \"40\"", shoes);
                Assert.DoesNotContain("num [GTextField] \"50\"", shoes);

                // 1007 is tried on (marked looked at) and bought: the coins go down by its price.
                app.Do("click " + Custom + "content/list_shop/#1");
                app.WaitForRequest("POST api.eduapp.example /mall-service/v1/avatar/shop/view {\"userId\":10001,\"partItems\":[{\"partId\":8,\"itemId\":1007,\"productId\":501}]}");
                app.Do("click " + Custom + "content/list_shop/#1/btn_price");
                string popup = app.WaitFor("  PopupShopBuy.3DPlayer [");
                Assert.Contains("price [GTextField] \"30\"", popup);
                app.Do("click PopupShopBuy.3DPlayer/PopupShopBuy/btn_ok");
                app.WaitForRequest("POST api.eduapp.example /mall-service/v1/avatar/buy {\"userId\":10001,\"partItems\":[{\"partId\":8,\"itemId\":1007,\"productId\":501}]}");
                string bought = app.WaitFor("txt [GTextField] \"90\"");
                Assert.DoesNotContain("PopupShopBuy.3DPlayer", bought);
                Assert.DoesNotContain("[Error] [Player3D]", app.Output);

                // Back home (the stage's default backdrop shown again), the server's new balance shows.
                File.WriteAllText(Path.Combine(app.Data, "bill-service", "v1", "billAccount.json"), "{\"errcode\": 0, \"data\": {\"num\": 90}}");
                app.Do("click " + Custom + "btn_back");
                app.WaitFor("userCoin [GTextField] \"90\"");
                Thread.Sleep(1000); // the avatar screen slides off (0.3 s: UniversalInitialization.OnBackView)
                Assert.DoesNotContain("PlayerCustomUI.3DPlayer", app.Tree());
            }
        }
    }
}
