namespace Scripts.Hotfix
{
    /// <summary>
    /// Page numbers sent with u3d tracking events. The server's numbers are not known here;
    /// Page_Common takes the enum's natural first value.
    /// </summary>
    public enum EPage
    {
        Page_Common = 0,
    }
}
