/*
 * Drives Steam.Download against items in the sandbox's published Workshop folder. A published item
 * ends up passing Check. An unpublished id, or an item whose published file differs from the
 * expected list, is refused.
 */
using System;
using System.Threading;
using Xunit;

namespace Welnolio.UnitTests
{
    public class DownloadTests : GameSandbox
    {
        [Fact]
        public void DownloadSubscribesFetchesAndLeavesTheModReady()
        {
            // Pbo writes the file under the published folder and returns its real size and hash,
            // so the expected entry matches what gets downloaded.
            var mod = new Mod { id = "20001", name = "Published", files = { Pbo(Published("20001"), "p.pbo", "published") } };
            using (var steam = new Steam(Game))
            {
                Assert.Equal("Не установлен", steam.Check(mod).Status);
                steam.Download(mod, delegate { }, CancellationToken.None);
                Assert.True(steam.Check(mod).Ready);
            }
        }

        [Fact]
        public void DownloadRefusesAMissingItemAndAnotherVersion()
        {
            var unpublished = new Mod { id = "20002", name = "Gone", files = { new ExpectedFile { name = "g.pbo", size = 1 } } };
            var other = new Mod { id = "20003", name = "Other", files = { new ExpectedFile { name = "o.pbo", size = 1 } } };
            // The published o.pbo holds different content from the 1-byte entry the mod expects,
            // which the second assertion expects to surface as ModVersionMismatch.
            Pbo(Published("20003"), "o.pbo", "another version");
            using (var steam = new Steam(Game))
            {
                // 20002 has no folder under Workshop, so the download fails with the numbered load
                // error in the message.
                Assert.Contains("ошибку загрузки 9", Assert.ThrowsAny<Exception>(() => steam.Download(unpublished, delegate { }, CancellationToken.None)).Message);
                Assert.Throws<ModVersionMismatch>(() => steam.Download(other, delegate { }, CancellationToken.None));
            }
        }
    }
}
