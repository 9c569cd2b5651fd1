namespace Scripts.Hotfix
{
    /// <summary>
    /// Pages of the C++ hardware terminal's title bar (its codeTitleBarMode controller), as
    /// CppNewCodeHardwareCommonTerminal.SetCodeTitleBarMode takes them. Page 0 is the hardware
    /// lesson bar that OnRegister_OJ sets; the creation (work) bar is taken to be the next page.
    /// </summary>
    public static class CodeConfigPanelType
    {
        public const int CreateWork = 1;
    }
}
