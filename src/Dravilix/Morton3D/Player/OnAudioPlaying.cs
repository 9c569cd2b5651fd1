/*
 * Declares a delegate that takes the sending FairyGUI component and returns a bool.
 */
using FairyGUI;

namespace Dravilix.Morton3D.Player
{
    internal delegate bool OnAudioPlaying(GComponent sender);
}
