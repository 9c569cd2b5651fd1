/*
 * Defines the UI-view blocks for title, icon, child properties, transparency, controller state,
 * transitions and progress. Each Define class builds its block's section of labels and inputs in
 * OnCreate, and its Name is the key that SpriteUIView.IsValidBlock switches on. The paired
 * Statement reads those inputs by position in Execute, acts on stack.Target as a UIView and
 * returns NextIndex to continue. Several statements serve two defines and tell them apart by
 * testing block.define's type.
 */
using Hetu.Block;
using VeryFS.Creation.Runtime;
using Hetu.Block.Instructions;
using Hetu.IDE;
using VeryFS.Utilities;
using VeryFS.Creation.Runtime;

namespace Scripts.Hotfix
{
    internal sealed class SetTitleDefine : BlockDefineHotfixImpl<SetTitle>
    {
        /// <summary>
        /// SpriteUIView.IsValidBlock matches this name and offers the block only when the view
        /// reports ExistTitle.
        /// </summary>
        public override string Name { get { return "SetTitle"; } }

        protected override void OnCreate(Block block)
        {
            // The Title text input becomes parameter 0, which SetTitle.Execute reads; the label
            // takes no parameter slot.
            block.GetSection(0).AddLabel("set title").AddVariable("Title".Str(), VariablePopupType.Text);
        }
    }

    internal class SetTitle : Statement
    {
        public override int Execute(IInstructionStack stack)
        {
            HotLog.Trace("{0}( \"{1}\" )", this.ToString(), block.GetParameterValue(stack, 0).AsString);

            var str = block.GetParameterValue(stack, 0).AsString;
            // A target that is not a UIView is ignored, and the block simply passes on to the next
            // instruction.
            var view = stack.Target as UIView;
            if (view != null)
            {
                view.Title = str;
            }

            return NextIndex;
        }
    }

    internal sealed class SetIconDefine : BlockDefineHotfixImpl<SetIcon>
    {
        public override string Name { get { return "SetIcon"; } }

        protected override void OnCreate(Block block)
        {
            // The icon parameter is picked from IconDropList, so its value has the form image
            // name, dot, package name.
            block.GetSection(0).AddLabel("set icon").AddVariable(new IconDropList());
        }
    }

    internal class SetIcon : Statement
    {
        public override int Execute(IInstructionStack stack)
        {
            HotLog.Trace("{0}( \"{1}\" )", this.ToString(), block.GetParameterValue(stack, 0).AsString);

            var str = block.GetParameterValue(stack, 0).AsString;
            var view = stack.Target as UIView;
            if (view != null)
            {
                view.Icon = str;
            }

            return NextIndex;
        }
    }

    internal class SetFontSize : Statement
    {
        public override int Execute(IInstructionStack stack)
        {
            HotLog.Trace("{0}( \"{1}\" )", this.ToString(), block.GetParameterValue(stack, 0).AsString);

            var str = block.GetParameterValue(stack, 0).AsString;
            var view = stack.Target as UIView;
            if (view != null)
            {
                view.Icon = str;
            }

            return NextIndex;
        }
    }

    internal sealed class SetChildPropertyStringDefine : BlockDefineHotfixImpl<SetChildProperty>
    {
        public override string Name { get { return "SetChildStringProperty"; } }

        protected override void OnCreate(Block block)
        {
            // Three parameters in order: the child name from ChildDropList, the property key from
            // ChildStringProperties, and free text for the value. SetChildProperty reads them as
            // 0, 1 and 2.
            block.GetSection(0).AddLabel("set child")
                .AddVariable(new ChildDropList(block))
                .AddFixedDroplist(new ChildStringProperties(block))
                .AddVariable("", VariablePopupType.Text)
                ;
        }
    }

    internal sealed class SetChildPropertyListDefine : BlockDefineHotfixImpl<SetChildProperty>
    {
        public override string Name { get { return "SetChildListProperty"; } }

        protected override void OnCreate(Block block)
        {
            // Same three-parameter layout as the string variant, but the key is fixed to icon and
            // the value comes from ChildPropertyTargetList.
            block.GetSection(0).AddLabel("set child")
                .AddVariable(new ChildDropList(block))
                .AddFixedDroplist(new string[] { "icon" })
                .AddVariable(new ChildPropertyTargetList(block));
        }
    }

    internal class SetChildProperty : Statement
    {
        public override int Execute(IInstructionStack stack)
        {
            HotLog.Trace("{0}( \"{1}\" )", this.ToString(), block.GetParameterValue(stack, 0).AsString);

            // A non-UIView target skips the update; child name, key and value are passed through
            // as strings for the view to apply.
            var uiView = stack.Target as UIView;
            if (uiView != null)
            {
                var childName = block.GetParameterValue(stack, 0).AsString;
                var propertyKey = block.GetParameterValue(stack, 1).AsString;
                var propertyValue = block.GetParameterValue(stack, 2).AsString;
                uiView.SetChildProperty(childName, propertyKey, propertyValue);
            }

            return NextIndex;
        }
    }

    [HetuExtension("UI")]
    [BlockDefineExtensionHotfix("looks")]
    internal sealed class SetTransparencyUIDefine : BlockDefineHotfixImpl<SetUITransparency>
    {
        public override string Name { get { return "SetTransparencyUI"; } }

        protected override void OnCreate(Block block)
        {
            // Registers UIView as this define's object type, which
            // SpriteUIViewAPI.StaticIsTargetBlock checks through IsValidObjectType.
            base.SetObjectTypes(typeof(UIView));
            block.GetSection(0).AddLabel("set transparency to")
                .AddVariable("0", VariablePopupType.Number);
        }
    }

    internal class SetUITransparency : Statement
    {
        public override int Execute(IInstructionStack stack)
        {
            // The input is a percentage: 50 becomes a transparency of 0.5, and 100 becomes 1.
            var alpha = block.GetParameterValue(stack, 0).AsInt;
            if (debug) HotLog.Trace("{0}( {1} ) ...", this, alpha);

            var uiView = stack.Target as UIView;
            uiView.Transparency = alpha / 100F;

            return NextIndex;
        }
    }

    internal sealed class SetControllerStateDefine : BlockDefineHotfixImpl<SetControllerState>
    {
        public override string Name { get { return "SetControllerState"; } }

        protected override void OnCreate(Block block)
        {
            // Both language branches add the same two controller lists in the same order, so
            // Execute reads the controller name at index 0 and the value at index 1 whatever the
            // labels say.
            if (I18NEx.Language == "zh")
            {
                block.GetSection(0).AddLabel("设置控制器")
                    .AddVariable(new ControllerList(block, true))
                    .AddLabel("状态")
                    .AddVariable(new ControllerList(block, false));
            }
            else
            {
                block.GetSection(0).AddLabel("set control")
                    .AddVariable(new ControllerList(block, true))
                    .AddLabel("'value")
                    .AddVariable(new ControllerList(block, false));
            }
        }
    }

    internal class SetControllerState : Statement
    {
        public override int Execute(IInstructionStack stack)
        {
            var name = block.GetParameterValue(stack, 0).AsString;
            var value = block.GetParameterValue(stack, 1).AsString;
            if (debug) HotLog.Trace("{0}( {1} {2} ) ...", this, name, value);

            var uiView = stack.Target as UIView;
            uiView.SetControllerState(string.Empty, name, value);

            return NextIndex;
        }
    }

    internal sealed class PlayTransitionDefine : BlockDefineHotfixImpl<PlayTransition>
    {
        public override string Name { get { return "PlayTransition"; } }

        protected override void OnCreate(Block block)
        {
            block.GetSection(0).AddLabel("播放").AddVariable(new TransitionList());
        }
    }

    /// <summary>
    /// Shares the PlayTransition statement, which stops instead of playing whenever the define is
    /// not PlayTransitionDefine.
    /// </summary>
    internal sealed class StopTransitionDefine : BlockDefineHotfixImpl<PlayTransition>
    {
        public override string Name { get { return "StopTransition"; } }

        protected override void OnCreate(Block block)
        {
            block.GetSection(0).AddLabel("停止").AddVariable(new TransitionList());
        }
    }

    internal class PlayTransition : Statement
    {
        public override int Execute(IInstructionStack stack)
        {
            var name = block.GetParameterValue(stack, 0).AsString;
            if (debug) HotLog.Trace("{0}( {1} ) ...", this, name);

            var uiView = stack.Target as UIView;
            // The define type, not a parameter, selects play or stop; both act on the transition
            // named by parameter 0.
            if (block.define is PlayTransitionDefine)
            {
                uiView.PlayTransition(string.Empty, name);
            }
            else
            {
                uiView.StopTransition(string.Empty, name);
            }

            return NextIndex;
        }
    }

    internal sealed class SetProgressBarValueDefine : BlockDefineHotfixImpl<SetProgressBarValue>
    {
        /// <summary>
        /// This name and AddProgressBarValue are offered only for views whose Type is ProgressBar.
        /// </summary>
        public override string Name { get { return "SetProgressBarValue"; } }

        protected override void OnCreate(Block block)
        {
            block.GetSection(0).AddLabel("设置进度").AddVariable("0", VariablePopupType.Number);
        }
    }

    /// <summary>
    /// Shares SetProgressBarValue; the define type makes Execute add to the current value instead
    /// of replacing it.
    /// </summary>
    internal sealed class AddProgressBarValueDefine : BlockDefineHotfixImpl<SetProgressBarValue>
    {
        public override string Name { get { return "AddProgressBarValue"; } }

        protected override void OnCreate(Block block)
        {
            block.GetSection(0).AddLabel("增加进度").AddVariable("0", VariablePopupType.Number);
        }
    }

    internal class SetProgressBarValue : Statement
    {
        public override int Execute(IInstructionStack stack)
        {
            var value = block.GetParameterValue(stack, 0).AsFloat;

            var uiView = stack.Target as UIView;
            // For example, with Value at 40 and an input of 25, the add block leaves 65 while the
            // set block leaves 25.
            if (block.define is AddProgressBarValueDefine)
            {
                uiView.Value += value;
            }
            else
            {
                uiView.Value = value;
            }

            return NextIndex;
        }
    }
}
