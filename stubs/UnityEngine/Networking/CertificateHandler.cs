// Stand-in for Unity's UnityEngine.Networking.CertificateHandler (the engine is not here): decides
// whether a server certificate is accepted; UnityWebRequest asks it during the TLS handshake.
using System;

namespace UnityEngine.Networking
{
    /// <summary>Validates server certificates for a web request.</summary>
    public class CertificateHandler : IDisposable
    {
        /// <summary>Return true to accept the certificate (raw DER bytes). The default refuses.</summary>
        protected virtual bool ValidateCertificate(byte[] certificateData)
        {
            return false;
        }

        internal bool Validate(byte[] certificateData)
        {
            return ValidateCertificate(certificateData);
        }

        public void Dispose()
        {
        }
    }
}
