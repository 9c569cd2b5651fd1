/*
 * Drives one selectable option button in the answering panel. Refresh reads the option id from its
 * first argument, then labels the button from the shared vote data: yes/no votes get one fixed
 * label for id 0 and the other for any other id, and other vote types get the letter from
 * LiveVoteData.Int2Char. Selection state lives only in the wrapped FairyGUI button, and
 * SetClickCallback reports this option's id to the owning panel.
 */
using UnityEngine;
using VeryFS.Framework.Runtime;
using System;
using FairyGUI;
using VeryFS.Framework.Utility;
using Hetu;

namespace Scripts.Hotfix
{
    public class OptionButton : UIBase
    {
        public int Id { get; private set; }
        private GButton btn;
        [UIName]
        private GTextField title;
        private LiveDataQuestion m_Data;

        public override void OnCreate(GComponent component)
        {
            base.OnCreate(component);
            btn = Component.asButton;
        }

        public override void OnEnter(params object[] Datas)
        {
            base.OnEnter(Datas);
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override void Refresh(params object[] Datas)
        {
            base.Refresh(Datas);
            // Datas[0] must be a boxed int, or the cast throws.
            Id = (int)Datas[0];

            m_Data = LivePlayerManager.Instance.GetLiveData<LiveDataQuestion>(Common.MsgType.Msg_Vote);
            if (m_Data.VoteData.Type == LiveVoteData.VoteType.YesOrNo)
            {
                title.text = Id == 0 ? "是" : "否";
            }
            else
                title.text = $"{LiveVoteData.Int2Char(Id)}";
        }

        public void SetSelect(bool select)
        {
            btn.selected = select;
        }

        public bool IsSelected()
        {
            return btn.selected;
        }

        public void SetClickCallback(Action<int> callback)
        {
            // Set replaces any earlier handler, so calling this again does not stack callbacks.
            // The closure reads Id at click time, so it reports the id from the latest Refresh.
            btn.onClick.Set(() =>
            {
                callback?.Invoke(Id);
            });
        }
    }
}
