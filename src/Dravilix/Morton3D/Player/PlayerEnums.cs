/*
 * Declares plain enums for line wrapping, question content modes, horizontal and vertical
 * alignment, input box styles, scene-ending progress, answer modes and question distribution;
 * every member has an explicit integer value, counting up from 0.
 */
namespace Dravilix.Morton3D.Player
{
    public enum ChangeLineType
    {
        NoWrap = 0,
        FreeWrap = 1,
        LockLines = 2
    }

    public enum EQuestionContentMode
    {
        Question = 0,
        ExamQuestion = 1,
        ExamAnswer = 2,
        QuickQA = 3
    }

    public enum HAlign
    {
        Left = 0,
        Center = 1,
        Right = 2
    }

    public enum VAlign
    {
        Top = 0,
        Center = 1,
        Bottom = 2
    }

    public enum InputBoxStyleType
    {
        RoundFrame = 0,
        SquareFrame = 1,
        RectangleFrame = 2,
        Underline = 3
    }

    /// <summary>
    /// IPlayer exposes this type through its settable PrepareEndSceneStatus property.
    /// </summary>
    public enum PrepareEndSceneStatus
    {
        None = 0,
        Running = 1,
        Finished = 2
    }

    public enum eAnswerMode
    {
        COMPLETION = 0,
        CHOICE = 1,
        COMPLETION_ONE = 2
    }

    public enum eQuestionDistributeType
    {
        None = 0,
        Auto = 1,
        Manual = 2
    }
}
