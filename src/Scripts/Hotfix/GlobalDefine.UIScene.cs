namespace Scripts.Hotfix
{
    public static partial class GlobalDefine
    {
        /// <summary>The scene whose assets the UI loads (the assets kept with the UI).</summary>
        public const string SceneNameUI = "UI";
    }
}
