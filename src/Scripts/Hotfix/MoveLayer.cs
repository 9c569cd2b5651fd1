/*
 * One statement serves two block defines and picks its behaviour from the type of block.define.
 * Either way, parameter 0 gives a direction word, and any other word does nothing.
 */
using Hetu.Block;

namespace Scripts.Hotfix
{
    public class MoveLayer : Statement
    {
        public override int Execute(IInstructionStack stack)
        {
            if (stack.Target is VeryFS.Creation.Runtime.UIObject ui)
            {
                // Jumps straight to the top or the bottom of the layer order.
                if (block.define is GotoFrontBackDefine)
                {
                    string fb = block.GetParameterValue(stack, 0).AsString;
                    switch (fb)
                    {
                        case "front":
                            ui.MoveToFront();
                            break;
                        case "back":
                            ui.MoveToBack();
                            break;
                    }
                }
                else if (block.define is GoForwardBackwardLayersDefine)
                {
                    string fb = block.GetParameterValue(stack, 0).AsString;
                    // Parameter 1 is read as an int count of layers to move.
                    int layers = block.GetParameterValue(stack, 1).AsInt;
                    switch (fb)
                    {
                        case "forward":
                            ui.MoveForward(layers);
                            break;
                        case "backward":
                            ui.MoveBackward(layers);
                            break;
                    }
                }
                
            }
            // Returns NextIndex even when the target is not a UIObject, so the script continues
            // either way.
            return NextIndex;
        }
    }
}
