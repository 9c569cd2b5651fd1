/*
 * Wraps a FairyGUI component that shows one quest's reward target. The constructor or Create binds
 * the state controller and the title and count text fields, and an Add or Anchor method places the
 * component in the UI. Init fetches the app proxy, subscribes to quest status changes and renders;
 * UnInit hides the component and unsubscribes. Init must run before RefreshContent or UnInit,
 * because both use the proxy that Init stores.
 */
using FairyGUI;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class QuestWidget
    {
        private GTextField _titleField;
        private GTextField _cntField;

        private GComponent _root;
        private AppProxy _appProxy;
        private Controller _stateCtrl;
        private Quest _quest;

        public GComponent Component => _root;

        public QuestWidget(GComponent component)
        {
            _root = component;
            _stateCtrl = _root.GetController("state");
            _titleField = component.GetChild("title").asTextField;
            _cntField = component.GetChild("cnt").asTextField;
        }
        
        public static QuestWidget Create()
        {
            // Creates the QuestWidget object from the Universal package and wraps it.
            GComponent component = UIPackage.CreateObject("Universal", "QuestWidget").asCom;
            return new QuestWidget(component);
        }

        public void AddAsChild(GComponent target)
        {
            if (target == null)
            {
                return;
            }

            target.AddChild(Component);
            // The x offset is fixed at 20 and y centres the component vertically. For example, a
            // target 100 high and a widget 40 high give y = 30. The relation keeps it centred when
            // the target resizes.
            Component.x = 20;
            Component.y = (target.height - Component.height) * 0.5f;
            Component.AddRelation(target, RelationType.Middle_Middle);
        }
        
        
        public void AddAsSibling(GObject target, GComponent fallback)
        {
            if (target == null)
            {
                AddAsChild(fallback);
                return;
            }

            // The component joins the target's parent, so the target must already have one.
            target.parent.AddChild(Component);
            // Sits 20 units to the right of the target and is centred on it; Left_Right keeps that
            // gap when the target moves or changes width.
            Component.x = target.x + target.width + 20; // 边距.
            Component.y = target.y + (target.height - Component.height) * 0.5f;
            Component.AddRelation(target, RelationType.Middle_Middle);
            Component.AddRelation(target, RelationType.Left_Right);
        }
        
        public void AnchorTo(GObject target, GComponent fallback)
        {
            if (target == null)
            {
                AddAsChild(fallback);
                return;
            }

            // Overlays the target's top-left corner and follows that corner through the two
            // relations.
            target.parent.AddChild(Component);
            Component.x = target.x;
            Component.y = target.y;
            Component.AddRelation(target, RelationType.Top_Top);
            Component.AddRelation(target, RelationType.Left_Left);
        }

        // 与组件的数据源绑定.
        public void Init(Quest quest)
        {
            _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            // Removing the handler before adding it stops repeated Init calls from subscribing
            // twice.
            _appProxy.QuestManager.OnQuestStatusChanged -= HandleQuestStatusChanged;
            _appProxy.QuestManager.OnQuestStatusChanged += HandleQuestStatusChanged;
            
            _quest = quest;
            RefreshContent();
        }

        public void RefreshContent()
        {
            // Hidden when there is no quest or when the quest manager says weekly-study targets
            // should not be shown.
            if (_quest == null || !_appProxy.QuestManager.NeedShowQuestTarget(QuestBigType.WeeklyStudy))
            {
                _root.visible = false;
                return;
            }
            _root.visible = true;
            if (_quest.IsCompleted)
            {
                // The completed state does not touch the text fields, so they keep whatever they
                // last showed.
                _stateCtrl.selectedIndex = 1;
            }
            else
            {
                _stateCtrl.selectedIndex = 0;
                _titleField.text = _quest.ConditionDesc;
                // For example, RewardCoins 30 on an ExpiredIncomplete quest shows "+0".
                _cntField.text = $"+{_quest.RuntimeRewardCoins}";
            }
        }

        public void UnInit()
        {
            _root.visible = false;
            // UnInit does not free the component; Dispose does that separately and can be called
            // again once _root is null.
            _appProxy.QuestManager.OnQuestStatusChanged -= HandleQuestStatusChanged;
        }

        public void Dispose()
        {
            _root?.Dispose();
            _root = null;
        }
        
        private void HandleQuestStatusChanged(Quest quest)
        {
            // Other quests are filtered out by reference equality, so only the bound Quest
            // instance triggers a redraw.
            if (quest != _quest)
            {
                return;
            }
            RefreshContent();
        }
    }
}
