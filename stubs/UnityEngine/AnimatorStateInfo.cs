// Stand-in for Unity's UnityEngine.AnimatorStateInfo (the engine is not here): the state an Animator layer is in.
namespace UnityEngine
{
    /// <summary>The state an Animator layer is in.</summary>
    public struct AnimatorStateInfo
    {
        private readonly string name;
        private readonly float time;

        internal AnimatorStateInfo(string name, float time)
        {
            this.name = name;
            this.time = time;
        }

        public float normalizedTime
        {
            get { return time; }
        }

        public float length
        {
            get { return 1f; }
        }
    }
}
