/*
 * Starts the game from its beginning for each test with GameRun, moves through the menus with pad
 * commands and checks the text screen. Shown returns the screen and fails on any text key shown
 * raw, and AssertLines needs the given lines to appear one after another. Settings and high scores
 * are written by one run and read by a second run on the same storage folder. Audio volumes,
 * vibration, the purchase flag and GameScoreManager.Instance are static and outlive a run, so the
 * tests that change volumes or vibration set them back.
 */
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Quasar.GameUtils.Audio;
using Quasar.GameUtils.Game;
using Quasar.GameUtils.XBLIG.Game;
using Quasar.Input;
using AvatAAAH.Scores;
using AvatAAAH.Sections;
using Xunit;

namespace AvatAAAH.Tests {
    // Start, menus, extras, settings, high scores, unlock and exit, from the program's start.
    public class MenuTests {
        // A run as the program starts one: the score manager (one per process) reads this run's storage.
        static GameRun NewRun(string storage = null) {
            // GameRun's constructor points the storage variable at this run's folder, so the
            // manager loads only after it. Given an earlier run's folder, the scores saved there
            // come back.
            var run = new GameRun(storage);
            GameScoreManager.Instance.Load();
            return run;
        }

        /// <summary>
        /// The menu background counts as shown while BGSection's instance is among the host's extra
        /// sections.
        /// </summary>
        static bool HasBackground(GameRun run) { return run.Host.BaseGame.ExtraSections.Contains(BGSection.Instance); }

        // Every text comes from Texts.txt: no KEY_LIKE_THIS shows raw.
        static string Shown(GameRun run) {
            // Fails on words of capitals or digits joined by underscores, such as MAIN_MENU, while
            // MAIN MENU or A OK pass.
            Assert.DoesNotMatch(new Regex(@"\b[A-Z0-9]+_[A-Z0-9_{}]+\b"), run.Host.Screen);
            return run.Host.Screen;
        }

        static void AssertLines(string screen, params string[] lines) {
            // Windows line ends are turned into \n first, so the lines must follow each other on
            // screen in this order.
            Assert.Contains(string.Join("\n", lines), screen.Replace("\r\n", "\n"));
        }

        /// <summary>
        /// The first frame shows only the title, and no background shows on the title or PRESS
        /// START. Either Start or the second pad's A goes on to the main menu, where the background
        /// appears; A on SINGLE PLAYER then starts play and drops it.
        /// </summary>
        [Theory]
        [InlineData("Start")]
        [InlineData("P2 A")]
        public void StartShowsTitlePressStartThenMainMenuWithBackgroundOnlyBehindMenus(string press) {
            using var run = NewRun();
            run.Host.Step(1);
            Assert.Equal("AvatAAAH", Shown(run));
            Assert.False(HasBackground(run));
            Assert.True(run.Until("PRESS START"));
            Assert.False(HasBackground(run));
            run.Do(press, 2);
            AssertLines(Shown(run), "MAIN MENU", "> SINGLE PLAYER", "MULTIPLAYER", "UNLOCK FULL GAME", "HIGH SCORES", "EXTRAS", "EXIT", "A OK");
            Assert.True(HasBackground(run));
            run.Do("A", 3);
            Assert.True(run.Until("GET READY!", 300));
            Assert.Equal(ExtendedGameState.Playing, run.Host.BaseGame.CurrentGameSection.Id);
            Assert.False(HasBackground(run));
        }

        [Fact]
        public void UpDownMoveTheFocusTheSameWayOnEveryMenuAndAPresses() {
            using var run = NewRun().ToMainMenu();
            Assert.Contains("> EXIT", run.Do("Up", 1));
            Assert.Contains("> SINGLE PLAYER", run.Do("Down", 1));
            Assert.Contains("> MULTIPLAYER", run.Do("Down", 1));
            run.Do("Up\nUp\nUp", 4);
            Assert.Contains("> EXTRAS", Shown(run));
            run.Do("A", 2);
            Assert.Contains("> HOW TO PLAY", Shown(run));
            Assert.Contains("> OTHER GAMES", run.Do("Up", 1));
            Assert.Contains("> HOW TO PLAY", run.Do("Down", 1));
            run.Do("Down\nA", 3);
            Assert.Contains("> SOUND VOLUME: 100%", Shown(run));
            Assert.Contains("> VIBRATION: ON", run.Do("Up", 1));
            Assert.Contains("> SOUND VOLUME: 100%", run.Do("Down", 1));
        }

        /// <summary>
        /// The moves start from HOW TO PLAY: none opens it, two Downs reach CREDITS and one Up
        /// wraps to OTHER GAMES.
        /// </summary>
        [Theory]
        [InlineData("", "HOW TO PLAY", "Your avatar swings on a rope: press A to let go and jump.")]
        [InlineData("Down\nDown\n", "CREDITS", "AvatAAAH, a rope-swinging jump game for Xbox LIVE Indie Games")]
        [InlineData("Up\n", "OTHER GAMES", "Ninja Showdown")]
        public void ExtrasPagesOpenAndBReturnsToExtrasThenToMainMenu(string moves, string title, string line) {
            using var run = NewRun().ToMainMenu();
            // From SINGLE PLAYER, Up wraps to EXIT and a second Up reaches EXTRAS.
            run.Do("Up\nUp\nA", 4);
            AssertLines(Shown(run), "EXTRAS", "> HOW TO PLAY", "SETTINGS", "CREDITS", "OTHER GAMES", "A OK   B BACK");
            Assert.True(HasBackground(run));
            run.Do(moves + "A", 4);
            AssertLines(Shown(run), title, line);
            Assert.Contains("B BACK", run.Host.Screen);
            Assert.True(HasBackground(run));
            // Each B goes back one level, first to EXTRAS, then to the main menu.
            run.Do("B", 2);
            Assert.StartsWith("EXTRAS", Shown(run));
            run.Do("B", 2);
            Assert.StartsWith("MAIN MENU", Shown(run));
        }

        /// <summary>
        /// Three Lefts take the sound from 100% to 70%, one Left takes the music to 90%, and Right
        /// turns vibration off. B saves Config.ini in this run's storage. The second run starts
        /// with the defaults back in memory, so it can show the changed values only by reading that
        /// file.
        /// </summary>
        [Fact]
        public void SettingsChangeWithLeftRightBSavesAndTheNextStartShowsThem() {
            string storage;
            try {
                using (var run = NewRun().ToMainMenu()) {
                    storage = run.Storage;
                    run.Do("Up\nUp\nA", 4);
                    run.Do("Down\nA", 3);
                    AssertLines(Shown(run), "SETTINGS", "> SOUND VOLUME: 100%", "MUSIC VOLUME: 100%", "VIBRATION: ON", "A OK   B BACK");
                    Assert.True(HasBackground(run));
                    run.Do("Left\nLeft\nLeft\nDown\nLeft\nDown\nRight", 8);
                    AssertLines(Shown(run), "SOUND VOLUME: 70%", "MUSIC VOLUME: 90%", "> VIBRATION: OFF");
                    // Compared to three decimal places, as 0.7 need not be exact in a float.
                    Assert.Equal(0.7f, Audio.SoundVolume, 3);
                    run.Do("B", 2);
                    Assert.StartsWith("MAIN MENU", Shown(run));
                    Assert.Contains("Sound_Volume=0.7", File.ReadAllText(Path.Combine(storage, "Config.ini")));
                    Assert.False(Gamepad.VibrationEnabled);
                }
                Audio.SoundVolume = Audio.MusicVolume = 1f;
                Gamepad.VibrationEnabled = true;
                using (var next = NewRun(storage).ToMainMenu()) {
                    next.Do("Up\nUp\nA", 4);
                    next.Do("Down\nA", 3);
                    AssertLines(Shown(next), "> SOUND VOLUME: 70%", "MUSIC VOLUME: 90%", "VIBRATION: OFF");
                }
            } finally {
                // The config sections are static: put the defaults back for the tests after this one.
                Audio.SoundVolume = Audio.MusicVolume = 1f;
                Gamepad.VibrationEnabled = true;
                AngryPuzzleConfig.SaveConfig();
            }
        }

        /// <summary>
        /// Right at 100% stays at 100, and each Left takes 10 off. Of ten Lefts from 90%, the ninth
        /// reaches 0% and the tenth leaves it there. Up from SOUND VOLUME wraps to VIBRATION, where
        /// Left and Right each switch it.
        /// </summary>
        [Fact]
        public void VolumesStopAt0And100PercentInStepsOf10AndVibrationWrapsAround() {
            using var run = NewRun().ToMainMenu();
            run.Do("Up\nUp\nA", 4);
            run.Do("Down\nA", 3);
            Assert.Contains("> SOUND VOLUME: 100%", run.Do("Right", 1));
            Assert.Contains("> SOUND VOLUME: 90%", run.Do("Left", 1));
            Assert.Contains("> SOUND VOLUME: 0%", run.Do(string.Join("\n", System.Linq.Enumerable.Repeat("Left", 10)), 10));
            Assert.Contains("> VIBRATION: OFF", run.Do("Up\nLeft", 2));
            Assert.Contains("> VIBRATION: ON", run.Do("Left", 1));
            Assert.Contains("> VIBRATION: OFF", run.Do("Right", 1));
            run.Do("A", 2); // A on a selector applies and goes back too (SettingsSection: OnInteraction = OnCancel)
            Assert.StartsWith("MAIN MENU", Shown(run));
            // Puts the defaults back and saves them for the tests that follow.
            Audio.SoundVolume = 1f;
            Gamepad.VibrationEnabled = true;
            AngryPuzzleConfig.SaveConfig();
        }

        /// <summary>
        /// The first run saves three scores and the second run loads them. The first pad's 1200 and
        /// 4500 make one row, its best, and rows go best first with thousands separators. The
        /// second and third arguments fill the LEVEL column, 2 and 7 as "2-7".
        /// </summary>
        [Fact]
        public void HighScoresShowsTheSavedTableBestFirstOneRowPerGamerAndBReturns() {
            string storage;
            using (var run = NewRun()) {
                storage = run.Storage;
                GameScoreManager.Instance.SetNewScore(PlayerIndex.One, 1, 4, 1200);
                GameScoreManager.Instance.SetNewScore(PlayerIndex.Two, 3, 2, 56000);
                GameScoreManager.Instance.SetNewScore(PlayerIndex.One, 2, 7, 4500);
                GameScoreManager.Instance.Save();
            }
            using var next = NewRun(storage).ToMainMenu();
            next.Do("Up\nUp\nUp\nA", 5);
            AssertLines(Shown(next), "HIGH SCORES",
                "RANK  GAMERTAG                 SCORE   LEVEL",
                "1.    Player2                 56,000     3-2",
                "2.    Player1                  4,500     2-7",
                "B BACK");
            Assert.True(HasBackground(next));
            next.Do("B", 2);
            Assert.StartsWith("MAIN MENU", Shown(next));
        }

        [Fact]
        public void HighScoresWithNoScoresShowsAnEmptyTable() {
            using var run = NewRun().ToMainMenu();
            run.Do("Up\nUp\nUp\nA", 5);
            Assert.Equal("HIGH SCORES\nRANK  GAMERTAG                 SCORE   LEVEL\nB BACK", Shown(run).Replace("\r\n", "\n"));
        }

        [Fact]
        public void UnlockBuysNothingSoTheGameStaysATrialAndTheButtonStaysUntilBought() {
            using var run = NewRun().ToMainMenu();
            run.Do("Down\nDown\nA", 10);
            Assert.True(PlatformInterface.Instance.IsTrial);
            AssertLines(Shown(run), "> UNLOCK FULL GAME", "HIGH SCORES");
            XBLIGPlatformInterface.SetPurchasedForTests(true);
            run.Do("Wait 1", 2);
            AssertLines(Shown(run), "MULTIPLAYER", "> HIGH SCORES");
            Assert.DoesNotContain("UNLOCK", run.Host.Screen);
        }

        [Fact]
        public void ExitInATrialShowsTheTrialPromptThenTheConfirmationBStaysOkCloses() {
            using var run = NewRun().ToMainMenu();
            run.Do("Up\nA", 3);
            AssertLines(Shown(run), "== EXIT ==", "Thanks for playing the trial of AvatAAAH! Unlock the full game to swing through every world, play online and post your scores.", "A OK");
            run.Do("A", 2);
            AssertLines(Shown(run), "== EXIT ==", "Are you sure you want to exit AvatAAAH?", "A OK   B CANCEL");
            run.Do("B", 2);
            Assert.DoesNotContain("==", Shown(run));
            Assert.Contains("> EXIT", run.Host.Screen);
            run.Do("B\nA", 3); // B on the main menu is the layout's cancel: the exit prompt too
            Assert.Contains("Are you sure you want to exit AvatAAAH?", Shown(run));
            run.Do("A", 2);
            Assert.True(run.Host.IsFinished);
            Assert.True(File.Exists(Path.Combine(run.Storage, "Highscores.dat")));
        }

        [Fact]
        public void ABoughtGameHasNoUnlockButtonAndExitAsksOnlyTheConfirmation() {
            using var run = NewRun();
            XBLIGPlatformInterface.SetPurchasedForTests(true);
            run.ToMainMenu();
            Assert.DoesNotContain("UNLOCK", Shown(run));
            run.Do("Up\nA", 3);
            AssertLines(Shown(run), "== EXIT ==", "Are you sure you want to exit AvatAAAH?", "A OK   B CANCEL");
        }
    }
}
