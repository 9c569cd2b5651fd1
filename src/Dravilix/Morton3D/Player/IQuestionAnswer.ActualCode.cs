namespace Dravilix.Morton3D.Player
{
    public partial interface IQuestionAnswer
    {

        /// <summary>The code as it travels in the answer, encoded (none unless the answer keeps it).</summary>
        string actual_code => null;
    }
}
