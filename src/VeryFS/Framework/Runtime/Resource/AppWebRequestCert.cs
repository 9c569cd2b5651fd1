using System.Security.Cryptography.X509Certificates;
using UnityEngine.Networking;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// Checks a server's certificate for the app's web requests: accepted only if it builds a
    /// valid chain to a root the system trusts.
    /// </summary>
    public class AppWebRequestCert : CertificateHandler
    {
        protected override bool ValidateCertificate(byte[] certificateData)
        {
            try
            {
                using (X509Certificate2 certificate = X509CertificateLoader.LoadCertificate(certificateData))
                using (X509Chain chain = new X509Chain())
                {
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    return chain.Build(certificate);
                }
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return false;
            }
        }
    }
}
