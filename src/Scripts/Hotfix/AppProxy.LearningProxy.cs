using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Members of AppProxy that the course player's learning proxy and the works list call: the
    /// "new" mark of submitted homework, and the time mark set when a course node is clicked.
    /// </summary>
    public partial class AppProxy
    {
        /// <summary>Homework ids that were submitted in this session and not yet seen.</summary>
        private readonly HashSet<int> _newHomeworkIds = new HashSet<int>();

        /// <summary>
        /// Marks a homework as new (after a submission that the server answered with a new id) or
        /// as seen (when the works list shows it).
        /// </summary>
        public void MarkHomeworkNew(int homeworkId, bool isNew)
        {
            if (isNew)
            {
                _newHomeworkIds.Add(homeworkId);
            }
            else
            {
                _newHomeworkIds.Remove(homeworkId);
            }
        }

        /// <summary>True while the homework is marked new.</summary>
        public bool IsHomeworkNew(int homeworkId)
        {
            return _newHomeworkIds.Contains(homeworkId);
        }

        /// <summary>
        /// The millisecond timestamp that SetStartEnterNodeTime stored, or 0 when none is set (or
        /// GetDurationTime has used it up). Unlike GetDurationTime it does not reset the mark.
        /// </summary>
        public long GetStartEnterNodeTime()
        {
            return _curNodeClickTimestamp;
        }
    }
}
