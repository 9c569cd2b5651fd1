/*
 * Adds a "sensing" reporter for UIView targets that returns the sender name of a click message
 * found in the stack's context. When no such message is found, it returns an empty string. The
 * lookup passes a fixed message id and a predicate that accepts every candidate.
 */
using Hetu.Block;
using Hetu.Block.Instructions;
using Hetu.IDE;
using System;
using VeryFS.Creation.Common;
using VeryFS.Creation.Editor;
using VeryFS.Creation.Runtime;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    using VeryFS.Creation.Runtime;
    using VeryFS.Utilities;

    [Hetu.IDE.HetuExtension("UI", false)]
    [BlockDefineExtensionHotfix("sensing")]
    internal sealed class SpriteClickedSenderNameDefine : BlockDefineHotfixImpl<SpriteClickedSenderName>
    {
        public override string Name => "SpriteClickedSenderName";
        public override int SortId => 1;
        protected override void OnCreate(Hetu.Block.Block block)
        {
            SetObjectTypes(new Type[] { typeof(UIView) });
            block.GetSection(0).AddLabel("点击发送者");
        }
    }

    internal class SpriteClickedSenderName : Hetu.Block.Instructions.Operation
    {
        public override SimpleValue ReturnValue(IInstructionStack stack)
        {
            var context = stack.Context;
            // Because the predicate always returns true, the result is whichever message of this
            // type SelectMessageById yields for that id.
            var msg = context.SelectMessageById<ObjectClickMesasge>(103, msg => true);
                     
            if(msg != null)
            {
                mValue.Set(msg.senderName);
            }
            else
            {
                // mValue is a field reused across calls, so clearing it here stops an earlier
                // sender name from being reported again.
                mValue.Set(string.Empty);
            }
            
            return mValue;
        }
    }
}
