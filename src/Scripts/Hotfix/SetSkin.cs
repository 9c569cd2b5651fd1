/*
 * Adds two "looks" blocks that set the say and think bubble styles from SkinDropList options
 * filtered by name prefix. Both defines share the SetSkin statement, which tells them apart by
 * define type. It writes the chosen value into the scene's "@/saystyle" or "@/thinkstyle" custom
 * property and marks that property modified.
 */
using Hetu.Block;
using Hetu.Block.Instructions;
using Hetu.IDE;
using UnityEngine;
using VeryFS.Creation.Editor;
using VeryFS.Creation.Runtime;
using VeryFS.Utilities;


namespace Scripts.Hotfix
{
    [Hetu.IDE.HetuExtension("UI", false)]
    [BlockDefineExtensionHotfix("looks")]
    internal sealed class SetSaySkinDefine : BlockDefineHotfixImpl<SetSkin>
    {
        public override string Name => "SetSaySkin";
        public override int SortId => 1;
        protected override void OnCreate(Hetu.Block.Block block)
        {
            block.GetSection(0).AddLabel("设置说的样式为").AddVariable(new SkinDropList("SKIN_SayBubble_"));
        }
    }

    [Hetu.IDE.HetuExtension("UI", false)]
    [BlockDefineExtensionHotfix("looks")]
    internal sealed class SetThinkSkinDefine : BlockDefineHotfixImpl<SetSkin>
    {
        public override string Name => "SetThinkSkin";
        public override int SortId => 1;
        protected override void OnCreate(Hetu.Block.Block block)
        {
            block.GetSection(0).AddLabel("设置思考的样式为").AddVariable(new SkinDropList("SKIN_ThinkBubble_"));
        }
    }

    public class SetSkin : Hetu.Block.Statement
    {

        public override int Execute(IInstructionStack stack)
        {
            SimpleProperty prop = null;
            // Checking the define's type is what lets one statement serve both blocks; any other
            // define leaves prop null.
            if(block.define is SetSaySkinDefine)
            {
                string key1 = "@/saystyle";
                if (stack.Scene.HasCustomProperty(key1))
                {
                    prop = stack.Scene.GetCustomProperty(key1) as SimpleProperty;
                }
            }
            else if (block.define is SetThinkSkinDefine)
            {
                string key1 = "@/thinkstyle";
                if (stack.Scene.HasCustomProperty(key1))
                {
                    prop = stack.Scene.GetCustomProperty(key1) as SimpleProperty;
                }
            }
            

            // If the scene lacks the property, or it is not a SimpleProperty, the block does
            // nothing and the script moves on.
            if (prop != null)
            {
                var value = block.GetParameterValue(stack, 0).AsString;

                prop.Value.Set(value);
                prop.MarkModified();
            }
            return NextIndex;
        }
    }
}
