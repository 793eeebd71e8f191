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
    }
}
