/*
 * Checks that a catalog fetched from the portal over HTTP is parsed and copied byte for byte into
 * the user cache. It also checks that a later fetch is refused when it carries a lower sequence
 * than the one already accepted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Welnolio.Stubs;
using Xunit;

namespace Welnolio.UnitTests
{
    public class CatalogRefreshTests : Sandbox
    {
        [Fact]
        public void CatalogComesFromThePortalIsCachedAndNeverGoesBack()
        {
            // Creates portal/api/launcher, then climbs two Parent steps back to the portal folder,
            // so the server root is the portal folder and the served file answers at the
            // api/launcher/signed path.
            string site = Directory.CreateDirectory(Path.Combine(Temp, "portal", "api", "launcher")).Parent.Parent.FullName, served = Path.Combine(site, "api", "launcher", "signed");
            using (var portal = new PortalServer(site))
            {
                string url = portal.Url + "api/launcher/signed";
                // feed.json in Data.Root carries the URL that LoadCatalog fetches from.
                Data.Write(Path.Combine(Data.Root, "feed.json"), new Dictionary<string, string> { { "url", url } });
                var catalog = new Catalog { news = { new News { title = "Выброс" } } };
                File.WriteAllText(served, Signing.Sign("catalog", "catalog", ManifestTrust.MinimumSequence + 2, catalog));
                Assert.Equal("Выброс", Data.LoadCatalog(false).news[0].title);
                Assert.Equal(File.ReadAllText(served), File.ReadAllText(Path.Combine(Data.UserRoot, "catalog.signed.json")));

                // The first load accepted MinimumSequence + 2, so re-signing the same catalog at +
                // 1 is refused because of the remembered sequence, even though the signature is
                // valid.
                File.WriteAllText(served, Signing.Sign("catalog", "catalog", ManifestTrust.MinimumSequence + 1, catalog));
                Assert.Contains("устарел", Assert.ThrowsAny<Exception>(() => SignedUpdates.FetchCatalog(url)).Message);
            }
        }
    }
}
