using Xunit;

namespace AvatAAAH.Tests {
    public class StartTests {
        [Fact]
        public void TitleThenPressStartThenMainMenu() {
            using var run = new GameRun();
            Assert.True(run.Until("PRESS START"));
            run.Do("Start");
            Assert.True(run.Until("MAIN MENU"));
            Assert.Contains("> SINGLE PLAYER", run.Host.Screen);
            Assert.Contains("UNLOCK FULL GAME", run.Host.Screen);
        }
    }
}
