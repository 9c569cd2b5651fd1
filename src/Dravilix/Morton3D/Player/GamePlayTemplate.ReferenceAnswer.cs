namespace Dravilix.Morton3D.Player
{
    public abstract partial class GamePlayTemplate
    {
        /// <summary>Reference codes of a code question, or null.</summary>
        public string[] Codes;

        /// <summary>The template's standard answer, or null.</summary>
        public object answer;
    }
}
