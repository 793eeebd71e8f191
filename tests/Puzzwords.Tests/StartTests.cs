/*
 * Checks the first start: the intro plays, Press START signs player one in and writes the stats
 * file, and each built content file under the content root loads through the game's
 * ContentManager.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Puzzwords.Tests
{
    public class StartTests
    {
        [Fact]
        public void IntroPressStartSignInAndStorageLeadToTheMainMenu()
        {
            TestGame.Start();
            Assert.True(TestGame.SawIntro);
            TestGame.ToMainMenu();
            Assert.Same(Gamer.SignedInGamers[PlayerIndex.One], Players.Instance[0].gamer);
            Assert.True(File.Exists(TestGame.SavedFile("stats.xml")));
        }

        [Fact]
        public void EveryBuiltAssetLoads()
        {
            Game1 game = TestGame.Start();
            string root = Path.Combine(System.AppContext.BaseDirectory, game.Content.RootDirectory);
            string[] files = Directory.GetFiles(root, "*.xnb", SearchOption.AllDirectories);
            Assert.NotEmpty(files);
            foreach (string file in files)
            {
                // Content.Load takes the name relative to the content root without its .xnb
                // extension.
                string name = Path.ChangeExtension(Path.GetRelativePath(root, file), null);
                Assert.NotNull(game.Content.Load<object>(name));
            }
        }
    }
}
