// Stand-in for the Spine runtime's Spine.Animation (the library is not here): a named animation of
// a skeleton and its length; timelines are not kept (nothing is drawn).
namespace Spine
{
    /// <summary>A named animation and its duration in seconds.</summary>
    public class Animation
    {
        public Animation(string name, float duration)
        {
            Name = name;
            Duration = duration;
        }

        /// <summary>The animation's name in the skeleton data.</summary>
        public string Name { get; private set; }

        /// <summary>Length in seconds.</summary>
        public float Duration { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
