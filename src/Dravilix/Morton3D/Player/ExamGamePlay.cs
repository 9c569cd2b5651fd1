/*
 * An empty base exam game-play object, plus a quick-answer subclass that holds a time-bonus gold
 * count starting at 0.
 */
using LitJson;

namespace Dravilix.Morton3D.Player
{
    public class ExamGamePlay
    {
    }

    public class QuickAnswerExamGamePlay : ExamGamePlay
    {
        public int timeBonusGold = 0;
    }
}
