using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>The shared code IDE editor component: the code put before and after the student's code.</summary>
    public class BrocCodeIdeEditor : MonoBehaviour
    {
        public string frontCode = string.Empty;
        public string endCode = string.Empty;
    }
}
