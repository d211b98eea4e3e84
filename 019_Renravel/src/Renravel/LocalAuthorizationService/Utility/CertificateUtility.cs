/*
 * Supplies the TLS certificate for a local site and returns its hash, which
 * WebServerManagementUtil uses to bind HTTPS. An existing Config\Localhost.pfx under the project
 * path is reused. Otherwise a self-signed RSA 2048, SHA-256 certificate is created for the
 * loopback addresses, localhost and the machine name, and saved to that path. Either way the
 * certificate is added to the LocalMachine Root and My stores, so it is trusted locally and usable
 * by IIS.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.IO;

namespace Renravel.LocalAuthorizationService.Utility
{
    public static class CertificateUtility
    {
        public static byte[] GenerateCertificate(string projectPath, string subject, string password)
        {
            // Create a development certificate
            var certPath = Path.Combine(projectPath, "Config", "Localhost.pfx");
            if (File.Exists(certPath))
            {
                // The existing file is opened with the given password, so a password that does not
                // match makes loading throw.
                var certificate = LoadCertificate(certPath, password);
                AddCertificateToStore(certificate, StoreName.Root, StoreLocation.LocalMachine);
                AddCertificateToStore(certificate, StoreName.My, StoreLocation.LocalMachine);
                return certificate.GetCertHash();
            }
            else
            {
                var builder = new SubjectAlternativeNameBuilder();
                builder.AddIpAddress(IPAddress.Loopback);
                builder.AddIpAddress(IPAddress.IPv6Loopback);
                builder.AddDnsName("localhost");
                builder.AddDnsName(Environment.MachineName);

                // The common name is the machine name; the subject argument only appears in the
                // friendly name.
                var distinguishedName = new X500DistinguishedName($"CN={Environment.MachineName}");

                using (RSA rsa = RSA.Create(2048))
                {
                    var request = new CertificateRequest(
                        distinguishedName,
                        rsa,
                        HashAlgorithmName.SHA256,
                        RSASignaturePadding.Pkcs1);

                    // The key usage extension is marked non-critical by the false argument.
                    request.CertificateExtensions.Add(
                        new X509KeyUsageExtension(
                            X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment |
                            X509KeyUsageFlags.DigitalSignature,
                            false));

                    var enhancedKeyUsages = new OidCollection
                    {
                        // Server Authentication
                        new Oid("1.3.6.1.5.5.7.3.1")
                    };

                    request.CertificateExtensions.Add(
                        new X509EnhancedKeyUsageExtension(
                            enhancedKeyUsages, false));

                    request.CertificateExtensions.Add(builder.Build());

                    var certificate = request.CreateSelfSigned(
                        new DateTimeOffset(DateTime.UtcNow.AddDays(-1)),
                        new DateTimeOffset(DateTime.UtcNow.AddYears(5))
                    );

                    certificate.FriendlyName = subject + " Development Certificate";

                    // Create PFX (PKCS #12) with private key
                    var certContent = certificate.Export(X509ContentType.Pfx, password);

                    // Write to file
                    File.WriteAllBytes(certPath, certContent);

                    // Re-importing the PFX bytes with MachineKeySet and PersistKeySet stores the
                    // private key in the machine key container and keeps it after this process
                    // ends. Unlike the reuse path, the key is not marked Exportable.
                    var cert = new X509Certificate2(certContent, password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
                    AddCertificateToStore(cert, StoreName.Root, StoreLocation.LocalMachine);
                    AddCertificateToStore(cert, StoreName.My, StoreLocation.LocalMachine);
                    return cert.GetCertHash();
                }
            }
        }

        private static X509Certificate2 LoadCertificate(string path, string password)
        {
            return new X509Certificate2(path, password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);

        }

        private static void AddCertificateToStore(X509Certificate2 certificate, StoreName storeName, StoreLocation storeLocation)
        {
            var store = new X509Store(storeName, storeLocation);
            // Writing to LocalMachine stores requires the elevated rights the service gets from
            // running as LocalSystem.
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            store.Close();
        }
    }
}
