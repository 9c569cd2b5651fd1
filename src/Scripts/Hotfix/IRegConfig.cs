namespace Scripts.Hotfix
{
    /// <summary>
    /// One grammar rule of the Python OJ grammar config: made by name ("method") from the
    /// config's "check_params" JSON, which its constructor takes.
    /// </summary>
    public interface IRegConfig
    {
    }
}
