namespace Scripts.Hotfix
{
    /// <summary>Asks the course database for a homework's unit by its id (answer: the homework).</summary>
    public class CourseProgress
    {
        /// <summary>The command id of this request on the game server (see <see cref="Skynet"/>).</summary>
        public const int DbCmd = 10502;
    }
}
