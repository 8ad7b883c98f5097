/*
 * Plays single-player rounds two ways: through GameRun menu input and screen text, and, in Round,
 * straight through GameManager and the default Timer without the host's frame loop. The static
 * accessors read the current game, stage, jump manager and first player again on every use, so
 * they follow a new round after a retry. Swing waits for the rope and lets go after a chosen
 * delay, and Advance skips levels by calling PrepareNextJump as after successes. The tests cover
 * landing ratings, score combos, hearts and extra lives, HURRY UP, the trial stop at 5-5, pause,
 * results and retry, and the settings of each world.
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Quasar.GameUtils.Logic.Mode;
using Quasar.GameUtils.XBLIG.Game;
using Quasar.Global;
using AvatAAAH.Logic;
using AvatAAAH.Logic.Mode.SinglePlayer;
using AvatAAAH.Logic.Stage;
using Quasar.Audios;
using Quasar.GameUtils.Game;
using AvatAAAH.Items.Game;
using AvatAAAH.Scenes;
using Xunit;
using Stage = AvatAAAH.Logic.Stage.Stage;

namespace AvatAAAH.Tests {
    public class SinglePlayerTests {
        /// <summary>
        /// The cast holds only while a single-player game is current.
        /// </summary>
        static SinglePlayerGameData Game { get { return (SinglePlayerGameData)GameManager.CurrentGame; } }
        static Stage Stage { get { return Game.Stage; } }
        static JumpManager Jm { get { return Stage.JumpManager; } }
        static Player P { get { return Stage.Players[0]; } }

        /// <summary>
        /// Steps one host frame at a time; it returns the result instead of asserting, so callers
        /// can also expect false.
        /// </summary>
        static bool StepTo(GameRun run, Func<bool> done, int max = 1500) {
            for (int i = 0; i < max && !done(); i++) run.Host.Step(1);
            return done();
        }

        // From the program's start: main menu, SINGLE PLAYER, the stage's GET READY.
        static GameRun ToStage(bool paid = false) {
            var run = new GameRun();
            // Only the trial-stop theory resets this flag afterwards.
            if (paid) XBLIGPlatformInterface.SetPurchasedForTests(true);
            run.ToMainMenu();
            // A on the main menu's first item starts single player.
            run.Do("A", 1);
            Assert.True(run.Until("GET READY"));
            return run;
        }

        // Waits for the rope to be caught, then lets go `delay` frames later (0: at once, a sure fall; 124: a landing).
        static void Swing(GameRun run, int delay) {
            Assert.True(StepTo(run, () => P.State == Player.PlayerStates.OnRope));
            // delay plus two frames covers the wait and the press.
            run.Do(delay == 0 ? "A" : "Wait " + delay + "\nA", delay + 2);
        }

        /// <summary>
        /// Splitting on Environment.NewLine lets asserts match whole lines such as "0" or "1-1"
        /// instead of substrings.
        /// </summary>
        static string[] Lines(GameRun run) { return run.Host.Screen.Split(Environment.NewLine); }

        // The jump's level goes from the first jump to world-jump `jumps` further on, as PrepareNextJump does after each success.
        static void Advance(Stage stage, int jumps) {
            // Five jumps make a world; from 1-1, 23 calls give CurrentWorld 4 and JumpIndex 3,
            // shown as "5-4".
            for (int i = 0; i < jumps; i++) stage.JumpManager.PrepareNextJump(true);
            stage.Players.ForEach(p => p.Reappear());
        }

        [Fact]
        public void PlayLandFallHurryUpToGameOverResultsAndHighScore() {
            using var run = ToStage();
            var camera = ((StageScene)BaseGame.Instance.CurrentGameSection.MainScene).GameCamera;
            // The private drum-roll sound is read by reflection to check that it plays during the
            // stage.
            var drumRoll = (SimpleAudio)typeof(GameCamera).GetField("drumRollSound", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(camera);
            Assert.True(drumRoll.Started);
            Assert.Contains("Heart x3", run.Host.Screen);
            Assert.Contains("TRIAL", run.Host.Screen);
            Assert.Contains("1-1", Lines(run));
            Assert.Contains("0", Lines(run));

            // A delay of 124 frames lands; the level moves to 1-2 and the score becomes positive.
            Swing(run, 124);
            Assert.True(run.Until("1-2", 300));
            long score = Game.Score;
            Assert.True(score > 0);
            // One line rates the landing, with an optional combo suffix such as " x2".
            Assert.Contains(Lines(run), l => Regex.IsMatch(l, "^(PERFECT|GOOD|OK|PHEW)( x\\d+)?$"));
            Assert.Contains("+" + score, Lines(run));
            Assert.Contains(score.ToString(), Lines(run));

            // Not let go: HURRY UP in the last 5 s, the rope lets go by itself, the fall costs a heart, the jump repeats.
            Assert.True(StepTo(run, () => P.State == Player.PlayerStates.OnRope));
            // No HURRY UP in the first 720 frames on the rope, but within the next 60.
            Assert.False(run.Until("HURRY UP", 12 * 60));
            Assert.True(run.Until("HURRY UP", 60));
            // After HURRY UP the rope lets go by itself within 305 frames.
            Assert.True(StepTo(run, () => P.State != Player.PlayerStates.OnRope, 5 * 60 + 5));
            Assert.True(run.Until("Heart x2", 200));
            Assert.Contains("1-2", Lines(run));

            Swing(run, 0);
            Assert.True(run.Until("Heart x1", 300));
            Swing(run, 0);
            Assert.True(run.Until("GAME OVER", 300));
            Assert.True(run.Until("TOTAL SCORE", 400));
            Assert.Contains("WORLD RANKING", run.Host.Screen);
            Assert.Contains(score.ToString(), Lines(run));
            Assert.False(drumRoll.Started); // the stage's camera let its looping drum roll go

            run.Do("B", 2);
            Assert.True(run.Until("MAIN MENU"));
            // The fourth main-menu item opens the ranking, where the round's score and last level
            // 1-2 are listed; " +" in the pattern allows any spacing.
            run.Do("Down\nDown\nDown\nA", 8);
            Assert.True(run.Until("RANK"));
            Assert.Matches("Player1 +" + score + " +1-2", run.Host.Screen);
        }

        [Fact]
        public void TrialStopsAtFiveFiveOkRefusedCancelLeavesForMainMenu() {
            using var run = ToStage();
            // 23 jumps put the trial at 5-4; one good landing then reaches 5-5, where the trial
            // stops.
            Advance(Stage, 23);
            Assert.True(run.Until("5-4", 5));
            Assert.True(StepTo(run, () => Jm.JumpState == JumpManager.JumpStates.Jumping, 3000));
            Jm.PlayerEndedJump(P.Selection.Id, LandLevels.Good);
            Assert.True(run.Until("TRIAL ENDED", 120));
            Assert.True(Stage.IsPaused);
            Assert.Contains("5-5", Lines(run));
            Assert.Contains("A OK   B CANCEL", run.Host.Screen);

            run.Do("Wait 40\nA", 45); // the dialog takes buttons after 500 ms; buying is refused: the dialog is back
            run.Do("B", 3);               // (a new one: B within its first 500 ms does nothing)
            Assert.Contains("TRIAL ENDED", run.Host.Screen);
            Assert.True(Stage.IsPaused);
            // The wait again lets the dialog take buttons; B then cancels out to the main menu.
            run.Do("Wait 40\nB", 45);
            Assert.True(run.Until("MAIN MENU", 10));
        }

        [Theory]
        [InlineData(19, false, "5-1", false)] // from 4-5 to 5-1
        [InlineData(28, false, "6-5", true)]  // and likewise in the later worlds
        [InlineData(23, true, "5-5", false)]  // the full game plays on
        public void TrialStopOnlyOnReachingJumpFiveFromWorldFiveInATrial(int jumps, bool paid, string level, bool stops) {
            try {
                using var run = ToStage(paid);
                // 19 jumps reach 4-5 and 28 reach 6-4; one landing moves on to the next jump,
                // where only the trial run at 6-5 stops.
                Advance(Stage, jumps);
                Assert.True(StepTo(run, () => Jm.JumpState == JumpManager.JumpStates.Jumping, 3000));
                Jm.PlayerEndedJump(P.Selection.Id, LandLevels.Good);
                Assert.True(run.Until(level, 120));
                run.Host.Step(5);
                Assert.Equal(stops, Stage.IsPaused);
                Assert.Equal(stops, run.Host.Screen.Contains("TRIAL ENDED"));
                Assert.Contains(paid ? "#" : "TRIAL", run.Host.Screen); // world rank
                // When gravity is not zero, its absolute value is shown as a line of its own.
                if (Jm.GravityLevel != 0) Assert.Contains(Math.Abs(Jm.GravityLevel).ToString(), Lines(run));
            } finally { XBLIGPlatformInterface.SetPurchasedForTests(false); }
        }

        [Fact]
        public void PauseResumesByBOrResumeAndExitsAfterConfirmation() {
            using var run = ToStage();
            Assert.True(StepTo(run, () => Stage.StageState == StageState.Playing, 300));
            run.Do("Start", 3);
            Assert.Contains("PAUSE", run.Host.Screen);
            Assert.Contains("> RESUME GAME", run.Host.Screen);
            Assert.Contains("EXIT", run.Host.Screen);
            // While paused, 30 frames leave the stage timer unchanged.
            long time = Stage.Timer.TotalTime;
            run.Host.Step(30);
            Assert.Equal(time, Stage.Timer.TotalTime);

            run.Do("B", 3);
            Assert.False(Stage.IsPaused);
            Assert.DoesNotContain("PAUSE", run.Host.Screen);
            run.Do("Start", 3);
            // A on the first item, RESUME GAME, resumes as B does.
            run.Do("A", 3);
            Assert.False(Stage.IsPaused);

            run.Do("Start", 3);
            run.Do("Down\nA", 4);
            Assert.Contains("Do you want to quit this game?", run.Host.Screen);
            run.Do("B", 3);
            Assert.True(Stage.IsPaused);
            Assert.DoesNotContain("quit", run.Host.Screen);
            // After B cancels, the first A opens the quit prompt again and the second confirms it.
            run.Do("A", 3);
            run.Do("A", 3);
            Assert.True(run.Until("MAIN MENU", 10));
        }

        // A heart lost, then the extra life at 20,000 points brings the count back to three: it is announced.
        [Fact]
        public void ExtraLifeAfterALostHeartIsAnnounced() {
            using var run = ToStage();
            Swing(run, 0);
            Assert.True(run.Until("Heart x2", 300));
            // Perfect landings are forced until the score passes 20,000; the extra life then
            // brings two hearts back to three.
            while (Game.Score <= 20000) {
                Assert.True(StepTo(run, () => Jm.JumpState == JumpManager.JumpStates.Jumping, 3000));
                Jm.PlayerEndedJump(P.Selection.Id, LandLevels.Perfect);
                Assert.True(StepTo(run, () => Jm.JumpState != JumpManager.JumpStates.Jumping, 120));
            }
            Assert.Equal(3, Game.Lives);
            Assert.True(run.Until("EXTRA LIFE", 5));
        }

        [Fact]
        public void ResultsRetryPlaysANewRoundAndBGoesToMainMenu() {
            using var run = ToStage();
            Swing(run, 124);
            Assert.True(StepTo(run, () => Game.Score > 0, 300));
            // The first landing scored; three falls then use up the three hearts.
            for (int i = 0; i < 3; i++) Swing(run, 0);
            Assert.True(run.Until("TOTAL SCORE", 600));
            Assert.Contains("A RETRY   B CONTINUE", run.Host.Screen);

            run.Do("A", 1);
            Assert.True(run.Until("LOADING", 5));
            // A retry starts a new round with zero score, three hearts and level 1-1.
            Assert.True(run.Until("GET READY"));
            Assert.Equal(0, Game.Score);
            Assert.Contains("0", Lines(run));
            Assert.Contains("Heart x3", run.Host.Screen);
            Assert.Contains("1-1", Lines(run));

            for (int i = 0; i < 3; i++) Swing(run, 0);
            Assert.True(run.Until("TOTAL SCORE", 600));
            run.Do("B", 2);
            Assert.True(run.Until("MAIN MENU", 10));
        }

        // The round as the main menu and the loading screen make it, stepped without the host.
        sealed class Round {
            public readonly SinglePlayerGameData Game;
            public readonly Stage Stage;
            /// <summary>
            /// The same order the menu and loading screen use: setup for player one, start, prepare
            /// the round, load the stage, start the game.
            /// </summary>
            public Round() {
                GameManager.SetSetup(new SinglePlayerGameSetup(PlayerIndex.One));
                GameManager.StartGame();
                GameManager.PrepareNextRound();
                Game = (SinglePlayerGameData)GameManager.CurrentGame;
                Stage = (Stage)Game.LoadStage();
                Game.StartGame();
            }
            /// <summary>
            /// Each step advances the default timer by 17 ms and updates the game; 100000 steps
            /// allow about 1700 s of game time before the assert fails.
            /// </summary>
            public void Step(Func<bool> done) {
                for (int i = 0; i < 100000 && !done(); i++) {
                    Timer.DefaultTimer.Advance(17);
                    GameManager.PersistentData.Update();
                }
                Assert.True(done());
            }
            // One jump ending with the given landing, until the next (or repeated) jump is prepared.
            public void Jump(LandLevels land) {
                JumpManager jm = Stage.JumpManager;
                Step(() => jm.JumpState == JumpManager.JumpStates.Jumping);
                jm.PlayerEndedJump(Stage.Players[0].Selection.Id, land);
                // It also stops when the stage leaves Playing, so a game-ending fall or the last
                // landing of world 30 ends the wait.
                Step(() => jm.JumpState != JumpManager.JumpStates.Jumping || Stage.StageState != StageState.Playing);
            }
            /// <summary>
            /// Zero-based world and jump index shown from one: CurrentWorld 1 with JumpIndex 2
            /// gives "2-3".
            /// </summary>
            public string Level { get { return (Stage.JumpManager.CurrentWorld + 1) + "-" + (Stage.JumpManager.JumpIndex + 1); } }
        }

        [Theory]
        [InlineData(0f, "Perfect", 500)]
        [InlineData(-0.17f, "Perfect", 500)]
        [InlineData(0.3f, "Good", 250)]
        [InlineData(-0.45f, "Good", 250)]
        [InlineData(1.2f, "Ok", 100)]
        [InlineData(1.9f, "Poor", 25)]
        [InlineData(-1.99f, "Poor", 25)]
        public void LandingIsRatedByItsDistanceFromThePlatformCentre(float offset, string rating, int points) {
            var level = Enum.Parse<LandLevels>(rating);
            // A platform centred at x 10 with width 4; offsets of 0.17 rate Perfect, 0.3 and 0.45
            // Good, 1.2 Ok, and 1.9 and 1.99 Poor, on either side alike.
            var platform = new Platform(null, new Vector2(10, -7), 4);
            Assert.Equal(level, platform.LandLevel(10 + offset));
            Assert.Equal(points, GameGlobals.LandScore(level));
        }

        [Fact]
        public void ScoreIsPointsTimesComboThatGrowsAfterPerfectAndDropsBelowGood() {
            var round = new Round();
            // The points are the land score times the combo before the landing: 500×1, 500×2 and
            // 250×3; Ok and Poor score plainly (100, 25) and reset the combo to 1, and a fall
            // scores 0.
            var jumps = new[] {
                (LandLevels.Perfect, 500, 2), (LandLevels.Perfect, 1000, 3), (LandLevels.Good, 750, 3),
                (LandLevels.Ok, 100, 1), (LandLevels.Perfect, 500, 2), (LandLevels.Poor, 25, 1),
                (LandLevels.Perfect, 500, 2), (LandLevels.Failed, 0, 1) };
            long score = 0;
            foreach (var (land, points, combo) in jumps) {
                round.Jump(land);
                score += points;
                Assert.Equal(score, round.Game.Score);
                Assert.Equal(combo, round.Game.ScoreCombo);
            }
            // The seven landings from 1-1 leave the eighth jump at world index 1, jump index 2.
            Assert.Equal("2-3", round.Level); // seven landings, then a fall
        }

        [Fact]
        public void FallCostsAHeartAndRepeatsTheJumpUntilNoHeartIsLeft() {
            var round = new Round();
            // One landing reaches 1-2; each fall after it costs a heart and repeats that jump on
            // the same target platform.
            round.Jump(LandLevels.Good);
            Platform target = round.Stage.JumpManager.TargetPlatform;
            for (int lives = 2; lives > 0; lives--) {
                round.Jump(LandLevels.Failed);
                Assert.Equal(lives, round.Game.Lives);
                Assert.Equal(JumpManager.JumpStates.RepeatJump, round.Stage.JumpManager.JumpState);
                Assert.Equal("1-2", round.Level);
                Assert.Same(target, round.Stage.JumpManager.TargetPlatform);
            }
            // The third fall takes the last heart and finishes the stage.
            round.Jump(LandLevels.Failed);
            Assert.Equal(0, round.Game.Lives);
            Assert.Equal(StageState.Finishing, round.Stage.StageState); // GAME OVER
        }

        [Fact]
        public void ExtraLifeAtEach20000TimesNPlusOnePointsTenAtMost() {
            var round = new Round();
            // With a combo that grows by one per perfect landing, 30 of them give 500 × (1 + 2 + …
            // + 30) = 232500 points.
            for (int i = 0; i < 30; i++) {
                round.Jump(LandLevels.Perfect);
                long score = round.Game.Score;
                // One extra heart for each 20,000 the score has passed, with (score − 1) meaning
                // exactly 20,000 does not yet count, and at most 10 extra: 232500 gives 11, capped
                // at 10, so 13.
                Assert.Equal(3 + (int)Math.Min(10, (score - 1) / 20000), round.Game.Lives);
            }
            Assert.Equal(232500, round.Game.Score);
            Assert.Equal(13, round.Game.Lives);
        }

        [Theory]
        [InlineData(0, 0, 0, 0, 0, 3.5f, 5f)]
        [InlineData(1, 0, 0, 2, 5, 3.5f, 5f)]
        [InlineData(2, -5, -2, 0, 0, 2.5f, 3.5f)]
        [InlineData(13, 10, 15, 10, 20, 1.75f, 2.5f)]
        [InlineData(16, -20, -15, 0, 0, 1.25f, 1.75f)]
        [InlineData(29, -20, 20, -20, 20, 0.75f, 1.25f)]
        public void EachWorldHasItsGravityWindAndPlatformWidths(int world, int windMin, int windMax, int gravityMin, int gravityMax, float widthMin, float widthMax) {
            var stage = new Stage(false);
            stage.StartGame();
            // world × 5 jumps reach the first jump of that world; all five of its jumps are then
            // checked.
            Advance(stage, world * 5);
            for (int jump = 0; jump < 5; jump++) {
                JumpManager jm = stage.JumpManager;
                Assert.Equal(world, jm.CurrentWorld);
                Assert.InRange(jm.WindLevel, windMin, windMax);
                Assert.InRange(jm.GravityLevel, gravityMin, gravityMax);
                Assert.InRange(jm.TargetPlatform.Width, widthMin, widthMax);
                // The fifth jump is not advanced past, so every check stays inside the same world.
                if (jump < 4) jm.PrepareNextJump(true);
            }
        }

        [Fact]
        public void LandingTheLastJumpOfWorldThirtyEndsTheGame() {
            var round = new Round();
            // 148 jumps reach 30-4; one landing then gives 30-5 with the stage still playing.
            Advance(round.Stage, 29 * 5 + 3);
            round.Jump(LandLevels.Ok);
            Assert.Equal("30-5", round.Level);
            Assert.Equal(StageState.Playing, round.Stage.StageState);
            // Landing the last jump of world 30 finishes the stage.
            round.Jump(LandLevels.Ok);
            Assert.Equal(StageState.Finishing, round.Stage.StageState);
        }
    }
}
