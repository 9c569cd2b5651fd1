namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// The IDE (and judge) a question's code is written in.
    /// </summary>
    public enum QuestionIDEType
    {
        None,
        Scratch,
        Python,
        CPP,
    }
}
