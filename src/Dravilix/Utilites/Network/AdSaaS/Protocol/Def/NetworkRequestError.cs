namespace Dravilix.Utilites.Network.AdSaaS.Protocol.Def
{
    /// <summary>The error codes that a finished request reports (0: none).</summary>
    public enum NetworkRequestError
    {
        /// <summary>The request went through and the server reported no error.</summary>
        NRE_NoError = 0,
    }
}
