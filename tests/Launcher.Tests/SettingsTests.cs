using Xunit;

namespace Welnolio.UnitTests
{
    public class SettingsTests : GameSandbox
    {
        [Fact]
        public void FindGameFollowsSteamsRegistryKeyAndLibraryFolders()
        {
            RegisterSteam();
            Assert.Equal(Game, Data.FindGame());
            Assert.Equal(Game, Data.CheckGame(Data.FindGame()));
        }
    }
}
