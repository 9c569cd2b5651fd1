namespace Scripts.Hotfix
{
    /// <summary>Event names and window paths the Python IDE screens use.</summary>
    public static class Statics
    {
        /// <summary>The code in the Python IDE changed.</summary>
        public const string EVT_PYTHON_SOFT_CODE_CHANGE = "EVT_PYTHON_SOFT_CODE_CHANGE";

        /// <summary>Paths of the windows in the UI bundles.</summary>
        public static class UIBundlePath
        {
            /// <summary>The board's low-battery pop-up.</summary>
            public const string Window_SoftPythonBattery = "Window_SoftPythonBattery";
        }
    }
}
