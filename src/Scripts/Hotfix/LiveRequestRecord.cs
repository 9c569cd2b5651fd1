/*
 * Plain pair of a float time and a requested flag, with no behavior.
 */
namespace Scripts.Hotfix
{
    public class LiveRequestRecord
    {
        public float time;
        public bool requested;
    }

}
