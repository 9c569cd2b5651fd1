namespace Scripts.Hotfix
{
    /// <summary>Which scene is shown; whether a scene is being pushed over the current one.</summary>
    public class SceneController
    {
        public static readonly SceneController Instance = new SceneController();

        public bool isPushScene;
    }
}
