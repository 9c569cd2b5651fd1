// Stand-in for the block IDE's Hetu.IDE.GameComponent (the block IDE is not here): the 2D layers a
// running game draws its HUD, dialogues, questions and variable monitors on.
using FairyGUI;

namespace Hetu.IDE
{
    /// <summary>The 2D layers of a running game.</summary>
    public class GameComponent
    {
        /// <summary>Whether clicks on game UI bubble on to the sprite stage.</summary>
        public static bool BubbleToSpriteStage;

        public GComponent hudUIRoot = new GComponent();
        public GComponent dialogUIRoot = new GComponent();
        public GComponent questionUIRoot = new GComponent();
        public GComponent variableUIRoot = new GComponent();

        /// <summary>The area the game's layout is designed for.</summary>
        public GObject designBounds;
    }
}
