// Stand-in for the game's server: the TLS certificate it makes for itself at start.
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace GameServer
{
    internal static class SelfSignedCertificate
    {
        /// <summary>
        /// A fresh self-signed certificate for 127.0.0.1/localhost, valid from yesterday for a year.
        /// It is exported to PFX and imported again, because on Linux SslStream needs a certificate
        /// whose private key it can load that way.
        /// </summary>
        public static X509Certificate2 Create()
        {
            using (RSA rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var san = new SubjectAlternativeNameBuilder();
                san.AddDnsName("localhost");
                san.AddIpAddress(System.Net.IPAddress.Loopback);
                request.CertificateExtensions.Add(san.Build());
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, false));
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));

                using (X509Certificate2 cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
                {
                    byte[] pfx = cert.Export(X509ContentType.Pfx, "");
                    return X509CertificateLoader.LoadPkcs12(pfx, "", X509KeyStorageFlags.Exportable);
                }
            }
        }
    }
}
