/*
 * Plays local multiplayer end to end through a GameRun: menu choices and button presses go in as
 * scripted pad commands, and the text screen is read back. It then checks the scoring rules of
 * MultiplayerGameData with no screen, by starting a match through GameManager and advancing
 * Timer.DefaultTimer by hand. The screen tests reach the stage with ToPlayerSelect or StartMatch
 * and play jumps with PlayJump. The rule tests build a match with NewMatch, report landings with
 * Jump and read points with Scores. Both halves take the match from the static
 * GameManager.CurrentGame, and test parallelization is off for the assembly.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Xunit;
using Quasar.Global;
using Quasar.GameUtils.Game;
using Quasar.GameUtils.Logic.Mode;
using AvatAAAH.Logic.Mode;
using AvatAAAH.Logic.Mode.Multiplayer;
using AvatAAAH.Logic.Stage;

namespace AvatAAAH.Tests {
    // Local multiplayer from the main menu (player select, the match, winner and podium, trial stop),
    // then the scoring rules of MultiplayerGameData on a stage.
    public class LocalMultiplayerTests {
        /// <summary>
        /// Command prefix of a pad by index. The first pad's presses carry no prefix and the others
        /// get their number counted from one, so 1 gives "P2 " and 2 gives "P3 ".
        /// </summary>
        static string Pad(int i) { return i == 0 ? "" : "P" + (i + 1) + " "; }

        // The "PRESS A TO JOIN" prompts of the pads not joined (they blink: wait until they show).
        static int JoinPrompts(GameRun run) {
            // Waits at most 30 frames for a prompt to show. If none shows, the count is taken
            // anyway and is 0, as when every pad has joined.
            run.Until("PRESS A TO JOIN", 30);
            return Regex.Matches(run.Host.Screen, "PRESS A TO JOIN").Count;
        }

        static GameRun ToPlayerSelect() {
            var run = new GameRun().ToMainMenu();
            // From the main menu's first entry, Down then A opens MULTIPLAYER, and the next A
            // takes its first entry, LOCAL.
            run.Do("Down\nA", 10);
            run.Do("A", 10);
            Assert.Contains("PLAYER SELECT", run.Host.Screen);
            return run;
        }

        // From the main menu: MULTIPLAYER, LOCAL, the pads join, the countdown, the stage.
        static MultiplayerGameData StartMatch(GameRun run, int pads) {
            run.Do("Down\nA", 10);
            run.Do("A", 10);
            // All pads join in one batch of lines, for 3 pads "A\nP2 A\nP3 A". GET READY comes
            // only after the countdown that follows, hence the long wait.
            run.Do(string.Join("\n", Enumerable.Range(0, pads).Select(i => Pad(i) + "A")), 5);
            Assert.True(run.Until("GET READY", 600));
            return (MultiplayerGameData)GameManager.CurrentGame;
        }

        // One jump played with the pads: the landers let go of the rope in the swing's landing window, the others
        // at once (they fall). Tries other release times when everyone fell (the jump is repeated).
        static void PlayJump(GameRun run, MultiplayerGameData g, params int[] landers) {
            var jm = g.Stage.JumpManager;
            // The jump counts as done once JumpIndex moves on or the stage stops Playing, so the
            // index is read before any press.
            int index = jm.JumpIndex;
            // Every stage player whose selection id is not among the landers falls: each gets one
            // press soon after the rope catches, well before the landing window.
            var fallers = g.Stage.Players.Select(p => (int)p.Selection.Id).Except(landers).Select(i => Pad(i) + "A").ToList();
            string letGo = string.Join("\n", landers.Select(i => Pad(i) + "A"));
            // Release times in frames after the rope catches, first 135 and then further from it
            // on either side. A try that leaves JumpIndex unchanged while still Playing means
            // everyone fell and the jump repeats, so the next time is tried.
            foreach (int k in new[] { 135, 115, 155, 125, 145 }) {
                // Only the first stage player's state is watched for the rope, for at most 1500
                // single frames.
                for (int f = 0; f < 1500 && g.Stage.Players[0].State != Player.PlayerStates.OnRope; f++) run.Host.Step(1);
                // the rope is on: the others let go 20 frames later, the landers k frames later
                run.Do("Wait 20\n" + string.Join("\n", fallers) + "\nWait " + (k - 20 - fallers.Count), k);
                run.Do(letGo, landers.Length);
                for (int f = 0; f < 900 && jm.JumpState == JumpManager.JumpStates.Jumping && g.Stage.StageState == StageState.Playing; f++)
                    run.Host.Step(1);
                // Returning covers both a landing and a stage that has stopped, as on a winner.
                if (jm.JumpIndex != index || g.Stage.StageState != StageState.Playing) return;
            }
            Assert.Fail("no landing");
        }

        /// <summary>
        /// With no pad joined there are four prompts, one per pad. The first pad's A joins and B
        /// leaves, and a B with nobody joined backs out to the MULTIPLAYER menu with LOCAL focused.
        /// The second half has the second pad leave and rejoin before the 3, 2, 1 countdown.
        /// </summary>
        [Theory]
        [InlineData(2)]
        [InlineData(3)]
        public void PlayerSelectJoinsLeavesCountsDownAndLoadsTheStage(int pads) {
            using var run = ToPlayerSelect();
            Assert.Equal(4, JoinPrompts(run));
            run.Do("A", 5);
            Assert.Equal(3, JoinPrompts(run));
            run.Do("B", 5);
            Assert.Equal(4, JoinPrompts(run));
            run.Do("B", 5);
            Assert.Contains("MULTIPLAYER\n> LOCAL", run.Host.Screen);

            run.Do("A", 10);
            for (int i = 0; i < pads; i++) run.Do(Pad(i) + "A", 5);
            Assert.Equal(4 - pads, JoinPrompts(run));
            run.Do("P2 B", 5);
            Assert.Equal(5 - pads, JoinPrompts(run));
            run.Do("P2 A", 5);
            foreach (string n in new[] { "3", "2", "1" }) Assert.True(run.Until("GAME STARTS IN " + n, 400));
            Assert.True(run.Until("GET READY", 100));
            var g = (MultiplayerGameData)GameManager.CurrentGame;
            Assert.Equal(pads, g.Stage.Players.Count);
            // Every player starts on 5 points at jump 1; for 2 pads the screen holds
            // "5\n5\nJump\n1".
            Assert.Contains(string.Concat(Enumerable.Repeat("5\n", pads)) + "Jump\n1", run.Host.Screen);
        }

        /// <summary>
        /// The first pad lands every jump while the others fall. Jumps before the tenth are worth
        /// one point, so five landings take it from 5 to exactly 10. The loop allows nine jumps in
        /// all and stops once the stage leaves Playing. On the podium A starts another round and B
        /// goes back to the main menu.
        /// </summary>
        [Theory]
        [InlineData(2, "A", "GET READY")]
        [InlineData(3, "B", "MAIN MENU")]
        public void MatchScoresUntilAWinnerThenPodiumThenOn(int pads, string button, string next) {
            using var run = new GameRun().ToMainMenu();
            var g = StartMatch(run, pads);
            PlayJump(run, g, 0);
            run.Host.Step(2);
            // After the first jump the lander has 6 and every faller 4; for 3 pads the screen
            // shows "6\n4\n4\nJump\n2".
            Assert.Contains("6\n" + string.Concat(Enumerable.Repeat("4\n", pads - 1)) + "Jump\n2", run.Host.Screen);
            for (int i = 0; i < 8 && g.Stage.StageState == StageState.Playing; i++) PlayJump(run, g, 0);
            Assert.Equal(10, g.ScoreManager.GetScore(0));
            Assert.True(run.Until("Player1 WINS", 60));
            Assert.True(run.Until("A CONTINUE", 400));
            Assert.Contains("1ST\nPlayer1\n2ND\nPlayer2" + (pads > 2 ? "\n3RD\nPlayer3" : ""), run.Host.Screen);
            run.Do(button, 5);
            Assert.True(run.Until(next, 100));
            // The new round starts again from 5 points each at jump 1.
            if (next == "GET READY") Assert.Contains("5\n5\nJump\n1", run.Host.Screen);
        }

        [Theory]
        [InlineData(2)]
        [InlineData(3)]
        public void TrialStopsTheMatchAfterJumpSix(int pads) {
            using var run = new GameRun().ToMainMenu();
            var g = StartMatch(run, pads);
            for (int i = 0; i < 6; i++) {
                // Checked before each jump, so the notice must appear only after the sixth.
                Assert.DoesNotContain("TRIAL ENDED", run.Host.Screen);
                PlayJump(run, g, i % 2);
            }
            run.Host.Step(2);
            Assert.Equal(6, g.Stage.JumpManager.JumpIndex);
            // After six jumps JumpIndex is 6 and the stage is paused on jump 7 behind the trial
            // notice.
            Assert.True(g.Stage.IsPaused);
            Assert.Contains("Jump\n7", run.Host.Screen);
            Assert.Contains("== TRIAL ENDED ==", run.Host.Screen);
            // With nothing bought, A leaves the game a trial and the notice and pause in place.
            run.Do("Wait 40\nA", 41 + 5);
            Assert.True(PlatformInterface.Instance.IsTrial);
            Assert.Contains("== TRIAL ENDED ==", run.Host.Screen);
            Assert.True(g.Stage.IsPaused);
            run.Do("Wait 40\nB", 41);
            Assert.True(run.Until("MAIN MENU", 30));
        }

        // The rules, on a stage run by MultiplayerGameData; landings are reported as the players report them.
        static MultiplayerGameData NewMatch(params long[] scores) {
            var setup = new MultiplayerGameSetup(MultiplayerModes.Local);
            GameManager.SetSetup(setup);
            setup.SetPlayers(Enumerable.Range(0, scores.Length).Select(i => (PlayerIndex)i));
            GameManager.StartGame();
            GameManager.PrepareNextRound();
            var g = (MultiplayerGameData)GameManager.CurrentGame;
            g.LoadStage();
            g.StartGame();
            for (int i = 0; i < scores.Length; i++) g.ScoreManager.Scores[(uint)i].SetScore(scores[i]);
            return g;
        }

        static void RunUntil(MultiplayerGameData g, Func<bool> done) {
            // Each update first moves the default timer on by 17 ms, about one frame at 60 per
            // second. After at most 5000 updates, 85 seconds of game time, done must hold.
            for (int i = 0; i < 5000 && !done(); i++) { Timer.DefaultTimer.Advance(17); g.Update(); }
            Assert.True(done());
        }

        static void Jump(MultiplayerGameData g, params LandLevels[] levels) {
            var jm = g.Stage.JumpManager;
            // Landings are reported only once the jump is under way.
            RunUntil(g, () => jm.JumpState == JumpManager.JumpStates.Jumping);
            // The i-th level goes to player i, and NewMatch numbers the players from 0 in the
            // order the levels are given.
            for (int i = 0; i < levels.Length; i++) jm.PlayerEndedJump(i, levels[i]);
            // Waits until the jump resolves into a new jump or a repeat, or until the stage stops
            // Playing on a winner.
            RunUntil(g, () => jm.JumpState != JumpManager.JumpStates.Jumping || g.Stage.StageState != StageState.Playing);
        }

        static LandLevels[] Levels(string landings) {
            // Names are split on single spaces and parsed with Enum.Parse, so "Good Ok" gives Good
            // then Ok, and an unknown name throws.
            return landings.Split(' ').Select(Enum.Parse<LandLevels>).ToArray();
        }

        static long[] Scores(MultiplayerGameData g) {
            return g.Stage.Players.Select(p => g.ScoreManager.GetScore((uint)p.Selection.Id)).ToArray();
        }

        /// <summary>
        /// From 5 each on the first jump, worth one point, the best landing gains the point and the
        /// worst loses it. Landings in between keep their score, and equal landings change nothing.
        /// So "Ok Perfect Good" gives 4, 6, 5, and in "Perfect Perfect Poor" both Perfects gain.
        /// </summary>
        [Theory]
        [InlineData("Perfect Ok", new long[] { 6, 4 })]
        [InlineData("Poor Failed", new long[] { 6, 4 })]
        [InlineData("Good Good", new long[] { 5, 5 })]
        [InlineData("Good Failed Failed", new long[] { 6, 4, 4 })]
        [InlineData("Ok Perfect Good", new long[] { 4, 6, 5 })]
        [InlineData("Perfect Perfect Poor", new long[] { 6, 6, 4 })]
        public void BestLandingGainsWorstLosesAlikeChangesNothing(string landings, long[] expected) {
            LandLevels[] levels = Levels(landings);
            var g = NewMatch(levels.Select(_ => 5L).ToArray());
            Jump(g, levels);
            Assert.Equal(expected, Scores(g));
            Assert.Equal(1, g.Stage.JumpManager.JumpIndex);
        }

        [Fact]
        public void PointsGrowWithTheJumpNumberAndNeverGoBelowZero() {
            var g = NewMatch(5, 1);
            for (int i = 0; i < 10; i++) Jump(g, LandLevels.Ok, LandLevels.Ok);
            Assert.Equal(10, g.Stage.JumpManager.JumpIndex);
            Jump(g, LandLevels.Perfect, LandLevels.Good);
            Assert.Equal(new long[] { 7, 0 }, Scores(g));
        }

        [Fact]
        public void EveryoneFallingRepeatsTheJump() {
            // When everyone fails, the jump is repeated instead of counted: the state is
            // RepeatJump, JumpIndex stays 0 and no score changes. A single Ok among Failed
            // landings then counts.
            var g = NewMatch(5, 5, 5);
            Jump(g, LandLevels.Failed, LandLevels.Failed, LandLevels.Failed);
            Assert.Equal(JumpManager.JumpStates.RepeatJump, g.Stage.JumpManager.JumpState);
            Assert.Equal(0, g.Stage.JumpManager.JumpIndex);
            Assert.Equal(new long[] { 5, 5, 5 }, Scores(g));
            Jump(g, LandLevels.Ok, LandLevels.Failed, LandLevels.Failed);
            Assert.Equal(1, g.Stage.JumpManager.JumpIndex);
        }

        /// <summary>
        /// Traced at one point per jump: 9, 5 after Good Ok gives 10, 4 and ends the match, and 9,
        /// 8, 3 gives 10, 7, 2 and ends it. Good Good changes nothing. 9, 10, 4 after Perfect Good
        /// Ok gives 10, 10, 3, a tie at 10, so play goes on.
        /// </summary>
        [Theory]
        [InlineData(new long[] { 9, 5 }, "Good Ok", true)]
        [InlineData(new long[] { 9, 8, 3 }, "Good Ok Ok", true)]
        [InlineData(new long[] { 9, 9 }, "Good Good", false)]
        [InlineData(new long[] { 9, 9 }, "Good Ok", true)]
        [InlineData(new long[] { 9, 10, 4 }, "Perfect Good Ok", false)]
        public void FirstToTenWinsUnlessTied(long[] scores, string landings, bool over) {
            var g = NewMatch(scores);
            bool finished = false;
            g.OnStageFinished += _ => finished = true;
            Jump(g, Levels(landings));
            // A winner moves the stage to Finishing right after the jump; it reaches Finished once
            // OnStageFinished has fired.
            Assert.Equal(over ? StageState.Finishing : StageState.Playing, g.Stage.StageState);
            if (!over) { Assert.Equal(1, g.Stage.JumpManager.JumpIndex); return; }
            RunUntil(g, () => finished);
            Assert.Equal(StageState.Finished, g.Stage.StageState);
        }
    }
}
