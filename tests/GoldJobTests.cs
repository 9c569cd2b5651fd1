/*
 * Runs the app with the "collections" data set to check spending coins on roles. OpenCollection
 * signs in, opens the profile tab (#3) and its Func1, waits for the 120-coin balance, then
 * switches to the role tab. Both tests start there. The first tries a role the balance can't
 * cover, then buys one it can through a confirm box, and checks the exchange request, the new
 * balance and the coin detail. The second makes the exchange answer with an error and checks that
 * the balance and unlock button stay.
 */
using System.IO;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// Coins from the start: the role collection (opened from the profile tab's Func1) spends the
    /// coins of the bill account on a role the learner can afford, refuses one too dear, and the
    /// coin detail lists the account's changes.
    /// </summary>
    public class GoldJobTests
    {
        /// <summary>
        /// Path prefix shared by the role tip popup's buttons.
        /// </summary>
        private const string Tip = "PopupCollectionActorTip.Collection/PopupCollectionActorTip/";

        private static void OpenCollection(AppRun app)
        {
            app.Start();
            app.SignIn();
            app.Do("click HomepageView.Universal/root/tabCom/tabList/#3");
            app.Do("click HomepageView.Universal/root/contentList/n3/Func1");
            app.WaitFor("txt [GTextField] \"120\"");
            app.Do("click CollectionPage.Collection/tab_radio/role");
        }

        [Fact]
        public void CoinsAreSpentOnARoleAndRefusedForOneTooDear()
        {
            using (var app = new AppRun("collections"))
            {
                OpenCollection(app);

                app.Do("click CollectionPage.Collection/list/list/#1");
                app.WaitFor("Name [GTextField] \"Star Dragon\"");
                app.Do("click " + Tip + "OKBtn");
                // Too dear: the tip says "金币不足", and no exchange request goes out, so the refusal
                // happens on the device.
                app.WaitFor("text [GTextField] \"金币不足\"");
                Assert.DoesNotContain(app.Requests, r => r.Contains("/mall-service/v1/goodsExchange"));
                app.Do("click " + Tip + "CloseBtn");

                // Item #0 is affordable, and OK on its tip opens a message box to confirm before
                // buying.
                app.Do("click CollectionPage.Collection/list/list/#0");
                app.WaitFor("Name [GTextField] \"Paper Cat\"");
                app.Do("click " + Tip + "OKBtn");
                app.WaitFor("MsgBox.Common [");
                app.Do("click MsgBox.Common/MsgBox/okButton");
                string exchange = app.WaitForRequest("/mall-service/v1/goodsExchange");
                Assert.Contains("\"productId\":7001", exchange);
                Assert.Contains("\"currencyType\":\"Coin\"", exchange);
                // The balance falls from 120 to 20, so the role cost 100, and the tip's button
                // turns to "去使用".
                string bought = app.WaitFor("txt [GTextField] \"20\"");
                Assert.Contains("OKBtn [GButton] \"去使用\"", bought);

                app.Do("click " + Tip + "CloseBtn");
                app.Do("click CollectionPage.Collection/coin_bar");
                // The coin bar opens the detail list, page 1 of 8 rows for currencyType 1 and
                // eventType 0. One row is the +30 weekly quest reward.
                string detail = app.WaitFor("change_num [GTextField] \"+30\"");
                Assert.Contains("title [GTextField] \"Weekly quest reward\"", detail);
                Assert.Contains(app.Requests, r => r.Contains("/bill-service/v1/getUserCurrencyChangeDetail?userId=10001&currencyType=1&current=1&pageSize=8&eventType=0"));
            }
        }

        [Fact]
        public void APurchaseTheServerRefusesKeepsTheCoinsAndSaysWhy()
        {
            using (var app = new AppRun("collections"))
            {
                // Written before OpenCollection, so the exchange answers errcode 4003, and its
                // errmsg text is what the prompt shows.
                File.WriteAllText(Path.Combine(app.Data, "mall-service", "v1", "goodsExchange.json"), "{\"errcode\": 4003, \"errmsg\": \"The role is off the shelf\"}");
                OpenCollection(app);

                app.Do("click CollectionPage.Collection/list/list/#0");
                app.WaitFor("Name [GTextField] \"Paper Cat\"");
                app.Do("click " + Tip + "OKBtn");
                app.WaitFor("MsgBox.Common [");
                app.Do("click MsgBox.Common/MsgBox/okButton");
                app.WaitForRequest("/mall-service/v1/goodsExchange");
                string refused = app.WaitFor("prompt [GTextField] \"The role is off the shelf\"");
                // The balance stays 120 and the button still reads "解锁".
                Assert.Contains("txt [GTextField] \"120\"", refused);
                Assert.Contains("OKBtn [GButton] \"解锁\"", refused);
            }
        }
    }
}
