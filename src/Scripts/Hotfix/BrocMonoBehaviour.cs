using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The app's one behaviour object that carries the shared IDE components (a
    /// <see cref="BrocCodeIdeEditor"/>); made on first use and kept across scenes.
    /// </summary>
    public class BrocMonoBehaviour : MonoBehaviour
    {
        private static BrocMonoBehaviour _instance;

        public static BrocMonoBehaviour Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("BrocMonoBehaviour");
                    Object.DontDestroyOnLoad(go);
                    _instance = go.AddComponent<BrocMonoBehaviour>();
                    go.AddComponent<BrocCodeIdeEditor>();
                }
                return _instance;
            }
        }
    }
}
