/*
 * Stand-in for the certificate validation of signed XML files: a document is Ok when it carries an
 * enveloped XML signature that checks against the key in its KeyInfo; no signature, or one that
 * fails, is not.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Evritra.CertificateValidation
{
    public enum TrustStatus
    {
        Ok,
        NotTrusted
    }

    public class XMLFileValidator
    {
        public TrustStatus GetTrustStatus(XmlDocument document)
        {
            var signatures = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (signatures.Count == 0)
            {
                return TrustStatus.NotTrusted;
            }
            try
            {
                var signedXml = new SignedXml(document);
                signedXml.LoadXml((XmlElement)signatures[0]);
                return signedXml.CheckSignature() ? TrustStatus.Ok : TrustStatus.NotTrusted;
            }
            catch (CryptographicException)
            {
                return TrustStatus.NotTrusted;
            }
        }
    }
}
