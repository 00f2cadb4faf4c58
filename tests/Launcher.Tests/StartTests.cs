/*
 * Checks how Data.LoadCatalog picks and verifies catalog.signed.json. The owner profile from
 * owner.json is added only when asked. A copy in Data.UserRoot beats the one in Data.Root when its
 * sequence is higher. A bad signature, an expired envelope, a local server inside the signed
 * catalog, and a sequence below the remembered one are all refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Welnolio.UnitTests
{
    public class StartTests : Sandbox
    {
        /// <summary>
        /// Set 100 above the minimum, so the +1 values used for the trust record and the cache copy
        /// stay valid sequences.
        /// </summary>
        static readonly long Sequence = ManifestTrust.MinimumSequence + 100;

        static Catalog Public(string id = "public")
        {
            return new Catalog { servers = new List<Server> { new Server { id = id, name = "Public", enabled = true, host = "127.0.0.1", mods = new List<Mod> { new Mod { id = "1559212036", name = "CF" } } } } };
        }
        static void Put(string folder, string signed) { File.WriteAllText(Path.Combine(folder, "catalog.signed.json"), signed); }

        [Fact]
        public void LoadCatalogPutsTheOwnerProfileBeforeThePublicServers()
        {
            Put(Data.Root, Signing.Sign("catalog", "catalog", Sequence, Public()));
            Data.Write(Path.Combine(Data.Root, "owner.json"), new Server { id = "owner", name = "Owner", local = true, enabled = true, host = "127.0.0.1" });
            // The argument decides the owner profile: true puts owner ahead of the signed servers,
            // and false leaves only the signed ones.
            Assert.Equal(new[] { "owner", "public" }, Data.LoadCatalog(true).servers.Select(s => s.id));
            Assert.Equal(new[] { "public" }, Data.LoadCatalog(false).servers.Select(s => s.id));
        }

        [Fact]
        public void LoadCatalogRefusesWhatStartMustNotTrust()
        {
            // The payload is built by hand, not through Sign, so the same bytes can be signed
            // while an altered copy is shipped.
            byte[] payload = Encoding.UTF8.GetBytes(Data.Json().Serialize(new { kind = "catalog", sequence = Sequence, issued_at = Signing.Now, expires_at = Signing.Now + 3600, data = Public() }));
            byte[] changed = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(payload).Replace("Public", "Evil"));
            // The signature covers payload, while the envelope carries changed, in which Public
            // became Evil, so verification fails.
            Put(Data.Root, Signing.Envelope("catalog", changed, payload));
            Assert.Contains("не прошла проверку", Assert.ThrowsAny<Exception>(() => Data.LoadCatalog(false)).Message);

            // expiresIn = -10 puts expires_at ten seconds in the past.
            Put(Data.Root, Signing.Sign("catalog", "catalog", Sequence, Public(), -10));
            Assert.Contains("устарел", Assert.ThrowsAny<Exception>(() => Data.LoadCatalog(false)).Message);

            // A correctly signed catalog is still refused when one of its servers is marked local.
            var local = Public(); local.servers[0].local = true;
            Put(Data.Root, Signing.Sign("catalog", "catalog", Sequence, local));
            Assert.Contains("локальный профиль", Assert.ThrowsAny<Exception>(() => Data.LoadCatalog(false)).Message);

            // trusted-sequences.json in the user folder remembers Sequence + 1 for catalog, so a
            // valid catalog at Sequence counts as going back.
            Data.Write(Path.Combine(Data.UserRoot, "trusted-sequences.json"), new Dictionary<string, long> { { "catalog", Sequence + 1 } });
            Put(Data.Root, Signing.Sign("catalog", "catalog", Sequence, Public()));
            Assert.Contains("устарел", Assert.ThrowsAny<Exception>(() => Data.LoadCatalog(false)).Message);
        }

        [Fact]
        public void UserCacheWinsOverTheCopyBesideTheExeWhenNewer()
        {
            Put(Data.Root, Signing.Sign("catalog", "catalog", Sequence, Public("beside")));
            // Both copies are valid, and the user cache wins because its sequence is one higher.
            Put(Data.UserRoot, Signing.Sign("catalog", "catalog", Sequence + 1, Public("cache")));
            Assert.Equal("cache", Data.LoadCatalog(false).servers.Single().id);
        }

        [Fact]
        public void SelfTestPasses()
        {
            // ModSyncTests.Run must return a count above zero.
            Assert.True(ModSyncTests.Run() > 0);
        }
    }
}
