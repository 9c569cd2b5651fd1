namespace Dravilix.Morton3D.Player
{
    public partial class Question
    {
    }
}
