/*
 * Plain value types for question, red-envelope and unit-variable records, plus a delegate that
 * takes an AudioClip and returns a bool. Being structs, the records are copied on assignment.
 */
namespace Scripts.Hotfix
{
    public struct LRQuestionData
    {
        public int id;
        public int state;
        public string type;
        public string[] options;
        public byte role;
        public string[] answers;
    }

    public struct LRRedEnvelopeData
    {
        public int num;
        public string avatar;
        public string name;
    }

    public partial struct OtherUnitVarDef
    {
        public int unitId;
        public string varName;
        public bool live;
    }

    public delegate bool IsPlayingDelegate(UnityEngine.AudioClip clip);
}
