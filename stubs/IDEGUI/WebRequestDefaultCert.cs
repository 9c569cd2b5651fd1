// Stand-in for the block IDE's IDEGUI.WebRequestDefaultCert (the block IDE is not here): the
// certificate handler the IDE gives its web requests; it keeps the default validation.
using UnityEngine.Networking;

namespace IDEGUI
{
    /// <summary>The IDE's certificate handler: the engine's default certificate validation, unchanged.</summary>
    public class WebRequestDefaultCert : CertificateHandler
    {
    }
}
