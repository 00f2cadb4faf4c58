/*
 * Test helpers shared by all fixtures. Signing builds signed envelopes with the private test keys.
 * Sandbox gives every test fresh Data.Root and Data.UserRoot folders under a unique temp
 * directory.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Welnolio;

namespace Welnolio.UnitTests
{
    /// <summary>Builds signed envelopes the way SignedUpdates.Verify reads them, with the test keys.</summary>
    public static class Signing
    {
        public static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

        public static string Sign(string key, string kind, long sequence, object data, long expiresIn = 86400)
        {
            // issued_at is 60 s in the past and expires_at is Now + expiresIn; with expiresIn =
            // -10, the envelope expired 10 s ago.
            string payload = Data.Json().Serialize(new { kind, sequence, issued_at = Now - 60, expires_at = Now + expiresIn, data });
            return Envelope(key, Encoding.UTF8.GetBytes(payload));
        }

        public static string Envelope(string key, byte[] payload, byte[] signed = null)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "keys", key + ".xml")));
                // signed defaults to payload; passing other bytes signs those instead, giving an
                // envelope whose signature does not match its payload.
                byte[] signature = rsa.SignData(signed ?? payload, CryptoConfig.MapNameToOID("SHA256"));
                // The catalog key is labelled CatalogKeyId and every other key KeyId, while the
                // private key is read from keys/<key>.xml beside the test assembly.
                return Data.Json().Serialize(new SignedEnvelope { schema = 1, key_id = key == "catalog" ? ManifestTrust.CatalogKeyId : ManifestTrust.KeyId, algorithm = "RSA-SHA256", payload = Convert.ToBase64String(payload), signature = Convert.ToBase64String(signature) });
            }
        }
    }

    /// <summary>Fresh temporary Data.Root and Data.UserRoot for each test, removed afterwards.</summary>
    public abstract class Sandbox : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance, so each test gets its own folder tree.
        /// </summary>
        protected readonly string Temp = Path.Combine(Path.GetTempPath(), "welnolio-" + Guid.NewGuid().ToString("N"));
        protected Sandbox()
        {
            // Data.Root and Data.UserRoot are set on the class itself, so the most recently
            // constructed sandbox decides where Data reads and writes.
            Data.Root = Directory.CreateDirectory(Path.Combine(Temp, "install")).FullName;
            Data.UserRoot = Directory.CreateDirectory(Path.Combine(Temp, "user")).FullName;
        }
        /// <summary>
        /// Recursively deletes the whole Temp tree, including install and user.
        /// </summary>
        public virtual void Dispose() { Directory.Delete(Temp, true); }
    }
}
