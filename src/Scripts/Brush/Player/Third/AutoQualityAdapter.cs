using System.Collections.Generic;

namespace Scripts.Brush.Player.Third
{
    /// <summary>
    /// Keeps the render quality fitted to one mode of the creation player ("STORY" or "IDE")
    /// while the screen that made it is open. The adapters made and not yet destroyed are listed
    /// in <see cref="Active"/>, newest last; the newest one's mode is the one in force.
    /// </summary>
    public class AutoQualityAdapter
    {
        private static readonly List<AutoQualityAdapter> active = new List<AutoQualityAdapter>();

        /// <summary>The mode this adapter fits the quality to.</summary>
        public string Mode { get; }

        private AutoQualityAdapter(string mode)
        {
            Mode = mode;
        }

        /// <summary>Makes an adapter for <paramref name="mode"/> and puts it in force.</summary>
        public static AutoQualityAdapter Create(string mode)
        {
            var adapter = new AutoQualityAdapter(mode);
            active.Add(adapter);
            return adapter;
        }

        /// <summary>Takes <paramref name="adapter"/> out of force (null: nothing).</summary>
        public static void Destroy(AutoQualityAdapter adapter)
        {
            if (adapter != null)
            {
                active.Remove(adapter);
            }
        }
    }
}
