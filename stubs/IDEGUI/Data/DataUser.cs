// Stand-in for the block IDE's IDEGUI.Data.DataUser (the block IDE is not here): the learner as the
// IDE knows them, and the shared coin balance.
using System;

namespace IDEGUI.Data
{
    /// <summary>The learner as the IDE knows them; the coin balance is shared by all.</summary>
    public class DataUser
    {
        private static int sGlobalTotalCoin;

        /// <summary>Raised with the new balance whenever it changes.</summary>
        public static event Action<int> onCoinChange;

        /// <summary>The learner's coins; setting a new value raises <see cref="onCoinChange"/>.</summary>
        public static int GlobalTotalCoin
        {
            get => sGlobalTotalCoin;
            set
            {
                if (sGlobalTotalCoin == value)
                {
                    return;
                }
                sGlobalTotalCoin = value;
                onCoinChange?.Invoke(value);
            }
        }

        public long userId = -1;
        public string nickName = string.Empty;
        public string avatar = string.Empty;
        public int age;
        public bool isGirl;

        /// <summary>The learner's saved IDE project text.</summary>
        public string project_content = string.Empty;

        /// <summary>Forgets the learner (back to the start values).</summary>
        public void Restore()
        {
            userId = -1;
            nickName = string.Empty;
            avatar = string.Empty;
            age = 0;
            isGirl = false;
            project_content = string.Empty;
        }
    }
}
