/*
 * Shows one student's name in the hand-up view. Refresh reads an id and a name from the first two
 * data items, selects the self style when the id matches the logged-in user, hides the item when
 * the name is empty, and loops t1 only for the self style. HandUp plays t0 only for other
 * students.
 */
using FairyGUI;

using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 3D举手名字框
    /// </summary>
    public class HandUpStudentNameItem : UIBase
    {
        public string Id { get; private set; }
        public string Name { get; private set; }

        [UIName]
        private Controller isSelf;
        [UIName]
        private GLabel nameLabel;
        [UIName]
        private Transition t0;
        [UIName]
        private Transition t1;

        private AppProxy m_AppProxy;

        // UI组件初始化
        public override void OnCreate(GComponent component)
        {
            base.OnCreate(component);
        }

        // UI展示刷新
        public override void Refresh(params object[] Datas)
        {
            base.Refresh(Datas);
            m_AppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            // At least two entries are needed. A non-string name becomes null, which hides the
            // item.
            Id = Datas[0] as string;
            Name = Datas[1] as string;
            isSelf.selectedIndex = Id == m_AppProxy.UserInfo.id.ToString() ? 1 : 0;
            nameLabel.text = Name;
            SetVisible(!string.IsNullOrEmpty(Name));
            if (Visible) { PlayIdleAnim(); }
        }

        private void PlayIdleAnim()
        {
            if (isSelf.selectedIndex == 1)
            {
                t1?.Play();
            }
        }

        public void HandUp(bool handUp)
        {
            if (handUp && isSelf.selectedIndex == 0) { t0?.Play(); }
        }
    }
}
