namespace Scripts.Hotfix
{
    /// <summary>
    /// The older app's login on desktop (Windows and macOS). Its store is the platform's own (outside this assembly), so
    /// nothing is found unless a platform layer provides it.
    /// </summary>
    public class LoginDataPc : PreLogin
    {
    }
}
