// Stand-in for the block IDE's typed-in block parameter (the block IDE is not here).
using Hetu.Block.Instructions;
using VeryFS.Creation.Runtime;

namespace Hetu.Block
{
    /// <summary>A parameter typed into the block: it reports the text it holds.</summary>
    public class LiteralOperation : Operation
    {
        /// <summary>The kind of editor the parameter opens.</summary>
        public readonly VariablePopupType popupType;

        public LiteralOperation(string value, VariablePopupType popupType)
        {
            this.popupType = popupType;
            mValue.Set(value);
        }

        public override SimpleValue ReturnValue(IInstructionStack stack)
        {
            return mValue;
        }
    }
}
