namespace Dravilix.Morton3D.Player
{
    public partial class Question
    {
        /// <summary>The question's own data model, when its loader keeps one (a code question's, for instance); null otherwise.</summary>
        public object model;
    }
}
