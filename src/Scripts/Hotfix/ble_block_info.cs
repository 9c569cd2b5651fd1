using System;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>A code download to a board over Bluetooth, with its completion.</summary>
    public class ble_block_info : block_info
    {
        /// <summary>Completed when the board reports back.</summary>
        public FSTask Task;

        /// <summary>Told the result (1 success, -1 busy, -2 code rejected).</summary>
        public Action<int> Callback;

        /// <summary>The question screen's model at the time of the download.</summary>
        public object QuestionModel;

        /// <summary>The board's status code (0 success, 5004/5028 busy, 5005 code rejected).</summary>
        public int Code;
    }
}
