/*
 * Covers two things: finding the game through the registered Steam library, and saving and loading
 * settings.json in Data.UserRoot.
 */
using System;
using System.IO;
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
            // CheckGame accepts the found folder and returns it unchanged.
            Assert.Equal(Game, Data.CheckGame(Data.FindGame()));
        }

        [Fact]
        public void SaveSettingsRefusesABadNicknameAndKeepsTheSavedFile()
        {
            string path = Path.Combine(Data.UserRoot, "settings.json");
            Data.SaveSettings(new Settings { nickname = "Меченый", gamePath = Game, favorite = "public" });
            string saved = File.ReadAllText(path);
            // A nickname with a quote and a -mod= part is refused, and the file from the first
            // save must stay unchanged byte for byte.
            Assert.ThrowsAny<Exception>(() => Data.SaveSettings(new Settings { nickname = "Меченый\" -mod=evil" }));
            Assert.Equal(saved, File.ReadAllText(path));
            Settings loaded = Data.LoadSettings();
            Assert.Equal(new[] { "Меченый", Game, "public" }, new[] { loaded.nickname, loaded.gamePath, loaded.favorite });
        }

        [Fact]
        public void LoadSettingsFallsBackToDefaultsOnABrokenFile()
        {
            File.WriteAllText(Path.Combine(Data.UserRoot, "settings.json"), "not json");
            // Unparsable JSON yields a default Settings rather than an exception, checked through
            // the default nickname.
            Assert.Equal(new Settings().nickname, Data.LoadSettings().nickname);
        }
    }
}
