namespace Dravilix.Morton3D.Player
{
    public partial interface IQuestionAnswer
    {
        /// <summary>The code the answer was built from (none unless the answer keeps it).</summary>
        string template => null;

        /// <summary>The code as it travels in the answer, encoded (none unless the answer keeps it).</summary>
        string actual_code => null;
    }
}
