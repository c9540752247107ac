using System.Threading;
using MarbleArena;
using Xunit;
using static Tests.Harness;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void LogoPageThenTitlePageAfter300Frames()
        {
            Game.ActiveScreen = new LogoScreen();
            Frames(2);
            Assert.NotNull(Game.XULBase.GetWidget("IsTrial"));
            Frames(250);
            Assert.IsType<LogoScreen>(Game.ActiveScreen);
            Until(() => Game.ActiveScreen is TitleScreen, 200);
            Frames(2);
            Assert.Equal("Skill: Level 1", Variable("HighScore"));
        }
    }
}
