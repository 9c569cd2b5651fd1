/*
 * Drives one highlight row. It fills the row's title, gold count, number and type controllers from
 * a HighLightItemData and keeps the row hidden until Show. Show reveals it after a delay, plays
 * its t0 transition and picks a sound from the row's color page. The delayed call is tagged with
 * the instance, so Dispose can cancel a reveal that has not happened yet.
 */
using System;
using FairyGUI;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    internal class HighLightItemView
    {
        public GComponent View;

        private HighLightItemData _data;
        
        public HighLightItemView(GComponent view)
        {
            View = view;
            Init();
        }
        
        public HighLightItemView(GComponent view, HighLightItemData data)
        {
            View = view;
            _data = data;
            Init();
        }

        /// <summary>
        /// Runs on construction and on every data update, so the row is always hidden again;
        /// without data, hiding is all it does.
        /// </summary>
        private void Init()
        {
            View.visible = false;
            
            if (_data != null)
            {
                SetTile(_data.title);
                SetCoinNum(_data.goldNum);
                SetLightNum(_data.num);
                SetLightUnit(_data.highLightUnit);
            }
        }
        
        public void Show(float delay, Action completeCallback = null)
        {
            GTween.DelayedCall(delay).SetTarget(this).OnComplete(() =>
            {
                View.visible = true;
                // Plays the transition once with no delay. completeCallback runs when the
                // transition ends, not when the row appears.
                View.GetTransition("t0").Play(1, 0, () =>
                {
                    completeCallback?.Invoke();
                });
                
                var controller = View.GetController("color");
                
                // The color page comes from SetTile, so it depends on the last title set; any page
                // other than yellow or white yields an empty sound name.
                var name = controller.selectedPage switch
                {
                    "yellow" => "audio/unitfinish/highLight_allright.mp3",
                    "white" => "audio/unitfinish/highLight_normal.mp3",
                    _ => string.Empty
                };
                AudioUtil.PlaySound(name);
            });
        }

        public void UpdateData(HighLightItemData data)
        {
            _data = data;
            Init();
        }
        
        private void SetTile(string title)
        {
            GTextField tile = View.GetChild("title").asTextField;
            tile.text = title;
            var controller = View.GetController("color");
            
            // Only an exact match with this fixed text selects yellow; any other title, empty
            // included, selects white.
            controller.SetSelectedPage(title == "全部一次答对" ? "yellow" : "white");
        }

        private void SetCoinNum(int coinNum)
        {
            GTextField coin = View.GetChild("goldCnt").asTextField;
            coin.text = coinNum.ToString();
        }
        
        private void SetLightNum(int lightNum)
        {
            GTextField light = View.GetChild("lightNum").asTextField;
            light.text = lightNum.ToString();
        }

        private void SetLightUnit(HighLightUnit lightUnit)
        {
            var controller = View.GetController("type");
            
            // Each known unit maps to its own type page; any other value selects none.
            var page = lightUnit switch
            {
                HighLightUnit.Question => "question",
                HighLightUnit.Focus => "focus",
                HighLightUnit.Video => "video",
                HighLightUnit.InTime => "intime",
                _ => "none"
            };

            controller.SetSelectedPage(page);
        }
        
        public void Dispose()
        {
            // Kills tweens targeted at this instance, which stops a pending Show delay before the
            // row becomes visible.
            GTween.Kill(this);
        }
    }
}
