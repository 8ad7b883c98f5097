/*
 * Drives the real game through a GameRun host, using scripted pad input and checks on the screen
 * text, while a second in-process Machine built on the game's own Online class plays the other
 * side of the session. The game is stepped one frame at a time and the machine is pumped after
 * each frame (Step, Until), so a packet sent by either side is read on the following pump.
 * HostedStage takes both sides from the lobby through START, loading and the machine's StageLoaded
 * report to a started stage. The tests cover lobby screens, join errors, gamers and hosts that
 * leave, and packets that travel both ways between the two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Quasar.GameUtils.Game;
using Quasar.GameUtils.Logic.Mode;
using Quasar.GameUtils.Network;
using Quasar.GameUtils.XBLIG.Game;
using AvatAAAH.Logic.Mode;
using AvatAAAH.Logic.Mode.Multiplayer;
using AvatAAAH.Logic.Stage;
using Xunit;
using KV = System.Collections.Generic.KeyValuePair<short, int>;

namespace AvatAAAH.Tests {
    // A second machine: the game's own Online on a session object of the network stand-in. Pump raises its session's
    // events and decodes its packets with Packet.Receive (a repeat jump is only kept: it would act on the game's stage).
    sealed class Machine : IDisposable {
        /// <summary>
        /// The machine's own multiplayer state, with a session separate from the game's; tests call
        /// its send, join and load methods directly.
        /// </summary>
        public readonly Online Online;
        /// <summary>
        /// Every non-null packet decoded by Pump, in arrival order; tests clear it or search it for
        /// the packet they wait on.
        /// </summary>
        public readonly List<Packet> Got = new List<Packet>();
        /// <summary>
        /// With no pads given, the machine has a single gamer on PlayerIndex.Two, which the game's
        /// lobby screens list as Player2.
        /// </summary>
        public Machine(SessionType type, params PlayerIndex[] pads) {
            var setup = new MultiplayerGameSetup(MultiplayerModes.Online);
            setup.SetPlayers(pads.Length > 0 ? pads : new[] { PlayerIndex.Two });
            Online = new Online(new MultiplayerPersistentGameData(setup), type);
        }
        /// <summary>
        /// The Assert makes a refused host attempt fail the test at once; one gamer joins per pad
        /// given.
        /// </summary>
        public static Machine Hosting(params PlayerIndex[] pads) {
            var m = new Machine(SessionType.Online, pads);
            Assert.True(m.Online.SetupMultiplayer(Online.HostMode.Public));
            return m;
        }
        /// <summary>
        /// The first local gamer; Pump reads packets only through it.
        /// </summary>
        public ILocalNetworkGamer Gamer { get { return Online.GetLocalGamer(0); } }
        public void Pump() {
            // An inactive machine, after Dispose or a failed join, is skipped, so a test may pump
            // a machine that has already left.
            if (!Online.Active) return;
            // Updating the session first raises its join, leave and host events before any packet
            // of this pump is read.
            Gamer.Session.Update();
            // Active is checked on every pass because processing a packet may end the session
            // mid-loop.
            while (Online.Active && Gamer.IsDataAvailable) {
                Packet p = Packet.Receive(Online, Gamer);
                // Receive gives null for a packet this machine drops; it is consumed but neither
                // recorded nor processed.
                if (p == null) continue;
                Got.Add(p);
                if (!(p is RepeatJumpPacket)) p.Process(Online);
            }
        }
        /// <summary>
        /// Leaving the session is what the game sees as this gamer leaving; several tests rely on
        /// that.
        /// </summary>
        public void Dispose() { Online.Dispose(); }
    }

    // The machine's player, as the game's packet classes take it.
    class Carrier : LocalPlayer {
        /// <summary>
        /// The id passed in is the machine gamer's Id, so packets built from this player name the
        /// machine's player in the game's stage.
        /// </summary>
        public Carrier(Stage stage, short id) : base(stage, new LocalPlayerSelection(PlayerIndex.Two, id, 0)) { }
        /// <summary>
        /// Sets the protected fields directly, so the packets carry a chosen position and speed
        /// without running the player's own movement.
        /// </summary>
        public void Put(Vector2 at, Vector2 velocity) { position = at; speed = velocity; }
    }

    public class OnlineTests {
        /// <summary>
        /// The cast holds only once the game uses multiplayer persistent data, as it does after
        /// ToModeSelect.
        /// </summary>
        static Online GameOnline { get { return ((MultiplayerPersistentGameData)GameManager.PersistentData).Online; } }
        /// <summary>
        /// Null until the game has loaded a stage; HostedStage and GamerWhoLeavesIsRemoved wait on
        /// that.
        /// </summary>
        static Stage GameStage { get { return GameOnline.Stage; } }

        // Paid: MULTIPLAYER, XBOX LIVE (or SYSTEM LINK), player one joins, START: the mode select.
        static GameRun ToModeSelect(bool lan = false) {
            var run = new GameRun();
            // Without this flag the game is a trial, and a trial refuses both network modes, as
            // TrialRefusesXboxLiveAndSystemLink shows.
            XBLIGPlatformInterface.SetPurchasedForTests(true);
            run.ToMainMenu().Do("Down\nA", 5);
            // The extra Down reaches SYSTEM LINK, which PlayerSelectLeadsToModeSelect checks as
            // SessionType.LAN.
            run.Do(lan ? "Down\nDown\nA" : "Down\nA", 5);
            Assert.True(run.Until("PLAYER SELECT"));
            // A joins player one and Start leaves the player select; the mode select is recognised
            // by its first item.
            run.Do("A\nStart", 5);
            Assert.True(run.Until("QUICK JOIN"));
            return run;
        }
        /// <summary>
        /// The game and the machine alternate frame by frame, so each side sees the other's packets
        /// within one frame of their sending.
        /// </summary>
        static void Step(GameRun run, Machine m, int frames) {
            for (int i = 0; i < frames; i++) { run.Host.Step(1); m.Pump(); }
        }
        /// <summary>
        /// Stops as soon as done holds or after max frames; the final Assert turns a timeout into a
        /// test failure.
        /// </summary>
        static void Until(GameRun run, Machine m, Func<bool> done, int max = 1500) {
            for (int i = 0; i < max && !done(); i++) Step(run, m, 1);
            Assert.True(done());
        }

        // The game hosts a public game, the machine quick-joins and is ready, START: the stage is loaded and started.
        static Machine HostedStage(GameRun run) {
            // From QUICK JOIN, one Down selects hosting a public game, the same move
            // HostedGameOpensLobbyAndSecondMachineJoins uses for its public case.
            run.Do("Down\nA", 5);
            var m = new Machine(SessionType.Online);
            Assert.True(m.Online.QuickJoin());
            // The machine must be ready, or the host's START is not taken.
            m.Gamer.IsReady = true;
            run.Do("Start", 5);
            Assert.True(run.Until("STAGE BEGINS IN 3"));
            // Waits until the machine has entered loading and the game's stage exists, so both
            // sides are in the loading step.
            Until(run, m, () => m.Online.StageState == Online.MultiplayerStageState.Loading && GameStage != null);
            // The 20 extra frames give the host time to start early; the following checks show it
            // keeps the stage waiting and has sent the machine nothing.
            Step(run, m, 20);
            Assert.Equal(StageState.Created, GameStage.StageState); // waits for every machine
            Assert.Empty(m.Got);
            // The machine's report is the last one the host waits for; the host then sends
            // StageStart, which the helper waits for before returning.
            m.Online.SendStageLoaded();
            Until(run, m, () => m.Got.Any(p => p is StageStartPacket));
            return m;
        }

        [Theory]
        [InlineData("Down")]
        [InlineData("Down\nDown")]
        public void TrialRefusesXboxLiveAndSystemLink(string move) {
            // No purchase is set, so the run is a trial; move is "Down" for XBOX LIVE or
            // "Down\nDown" for SYSTEM LINK.
            using var run = new GameRun().ToMainMenu();
            run.Do("Down\nA", 5);
            run.Do(move + "\nA", 5);
            Assert.Contains("== TRIAL MODE ==", run.Host.Screen);
            Assert.Contains("not available in the trial", run.Host.Screen);
            // A dismisses the trial dialog and the cursor stays on the refused item.
            run.Do("A", 5);
            Assert.DoesNotContain("TRIAL MODE", run.Host.Screen);
            Assert.Contains(move == "Down" ? "> XBOX LIVE" : "> SYSTEM LINK", run.Host.Screen);
            Assert.True(PlatformInterface.Instance.IsTrial);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PlayerSelectLeadsToModeSelect(bool lan) {
            // Picking a session type only records it; no session is active yet.
            using var run = ToModeSelect(lan);
            Assert.Equal(lan ? SessionType.LAN : SessionType.Online, GameOnline.SessionType);
            Assert.False(GameOnline.Active);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void HostedGameOpensLobbyAndSecondMachineJoins(bool isPrivate) {
            using var run = ToModeSelect();
            // The private case is the item below the public one; the machine then joins by the
            // address read from the game's own session instead of by quick join.
            run.Do(isPrivate ? "Down\nDown\nA" : "Down\nA", 5);
            Assert.True(run.Until("WAITING FOR PLAYERS TO JOIN"));
            Assert.Contains("Player1\nREADY", run.Host.Screen);
            Assert.Contains("START START", run.Host.Screen);
            using var m = new Machine(SessionType.Online);
            if (isPrivate) Assert.True(m.Online.JoinAddress(GameOnline.GetLocalGamer(0).Session.Address, out _));
            else Assert.True(m.Online.QuickJoin());
            Assert.False(m.Online.IsHost);
            run.Do("Wait 1", 5);
            // The joined gamer is listed as not ready and the host's lobby waits for it.
            Assert.Contains("Player2\nNOT READY\nWAITING FOR PLAYERS TO BE READY", run.Host.Screen);
            // Once the machine's gamer is ready, one waited frame is enough for the host's lobby
            // to list both as ready.
            m.Gamer.IsReady = true;
            run.Do("Wait 1", 2);
            Assert.Contains("Player1\nREADY\nPlayer2\nREADY", run.Host.Screen);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void QuickJoinJoinsOpenGameOrCreatesOne(bool open) {
            // A null machine is allowed by using, so only the open case has a game to find.
            using var m = open ? Machine.Hosting() : null;
            using var run = ToModeSelect();
            run.Do("A", 2);
            Assert.Contains("SEARCHING...", run.Host.Screen);
            run.Do("Wait 1", 1);
            // With an open game the game's quick join joins it and the game is not host; with none
            // it creates its own game and becomes host.
            Assert.Contains(open ? "FOUND 1, JOINING 1..." : "CREATING GAME...", run.Host.Screen);
            run.Do("Wait 1", 2);
            Assert.Contains(open ? "Player2\nNOT READY\nPlayer1\nREADY" : "Player1\nREADY\nWAITING FOR PLAYERS TO JOIN", run.Host.Screen);
            Assert.Equal(!open, GameOnline.IsHost);
        }

        [Fact]
        public void FindGameListsJoinsSearchesAgainAndReportsErrors() {
            // One machine with three gamers (listed 3/4) and one with a single gamer on
            // PlayerIndex.Four (listed as Player4, 1/4).
            using var full = Machine.Hosting(PlayerIndex.Two, PlayerIndex.Three, PlayerIndex.Four);
            using var gone = Machine.Hosting(PlayerIndex.Four);
            using var run = ToModeSelect();
            run.Do("Down\nDown\nDown\nA", 5);
            Assert.True(run.Until("GAMES FOUND"));
            Assert.Contains("GAMES FOUND\n> Player2   3/4 PLAYERS\nPlayer4   1/4 PLAYERS", run.Host.Screen);
            // The second game ends after being listed, so choosing its stale entry gives the
            // not-found error.
            gone.Dispose();
            run.Do("Down\nA", 5);
            Assert.Contains("That game could not be found.", run.Host.Screen);
            // A dismisses the error and X searches again; the list now holds only the three-gamer
            // game.
            run.Do("A\nX", 5);
            Assert.Contains("> Player2   3/4 PLAYERS\nX SEARCH AGAIN", run.Host.Screen);
            // A fourth gamer fills that game to 4/4, so joining it reports it full; once this
            // machine leaves at the end of the block, a fresh search and join succeed.
            using (var fourth = new Machine(SessionType.Online, PlayerIndex.Four)) {
                Assert.True(fourth.Online.QuickJoin());
                run.Do("A", 5);
                Assert.Contains("That game is full.", run.Host.Screen);
            }
            run.Do("A\nX", 5);
            run.Do("A", 5);
            // The game joins last, so its Player1 is listed after the three host gamers, which are
            // not ready.
            Assert.Contains("Player2\nNOT READY\nPlayer3\nNOT READY\nPlayer4\nNOT READY\nPlayer1\nREADY", run.Host.Screen);
        }

        [Fact]
        public void HostStartsStageEveryMachineLoadsAndSharesTheSeed() {
            using var run = ToModeSelect();
            using var m = HostedStage(run);
            // The host's seed has reached the machine.
            Assert.Equal(GameOnline.RandSeed, m.Online.RandSeed);
            Assert.True(run.Until("GET READY!"));
            // A separate stage seeded with the shared seed lays out the same platform positions as
            // the game's stage, so the seed alone fixes the layout on every machine.
            var mine = new Stage(true);
            mine.SetRandomSeed(m.Online.RandSeed);
            mine.StartGame();
            Assert.Equal(GameStage.Platforms.Select(p => p.Position), mine.Platforms.Select(p => p.Position));
        }

        // Both fall: the host repeats the jump; then the machine lands five times, the game's player falls: the scores go
        // out with each next jump until the machine has 10, then the finished stage; the game shows the results.
        [Fact]
        public void HostedStageJumpsTravelAsPacketsToTheResults() {
            using var run = ToModeSelect();
            using var m = HostedStage(run);
            // A stand-alone Carrier under the machine gamer's id; its packets drive that player's
            // copy in the game's stage, read back as network.
            var me = new Carrier(new Stage(true), m.Gamer.Id);
            Player network = GameStage.GetPlayerById(m.Gamer.Id);
            short one = GameStage.Players[0].Selection.Id;
            // Filled by whichever of the two events fired last, giving the scores the host sent
            // with the next jump or the finished stage.
            List<KV> scores = null;
            m.Online.OnPrepareJump += (s, e, j) => scores = s;
            m.Online.OnStageFinish += s => scores = s;
            // Six jumps: jump 0 fails and is repeated, jumps 1 to 4 land perfectly and lead to
            // PrepareNextJump, and jump 5 ends the stage.
            for (int jump = 0; jump < 6; jump++) {
                // Waits until the game's player is still holding the rope, so the machine jumps
                // first.
                Until(run, m, () => GameStage.JumpManager.JumpState == JumpManager.JumpStates.Jumping && GameStage.Players[0].State == Player.PlayerStates.OnRope);
                m.Got.Clear();
                me.Put(GameStage.JumpManager.TargetPlatform.Position, new Vector2(4, 2));
                PlayerJumpPacket.GetPacket(me).Send(m.Online, m.Gamer);
                PlayerAirUpdatePacket.GetPacket(me).Send(m.Online, m.Gamer);
                // A lets go for the game's player; within that one frame the game has applied both
                // packets, so its copy of the machine's player is in the air at the carrier's
                // position.
                run.Do("A", 1);
                Assert.Equal(Player.PlayerStates.Air, network.State);
                Assert.Equal(me.Position, network.Position);
                LandLevels level = jump == 0 ? LandLevels.Failed : LandLevels.Perfect;
                PlayerEndedJumpPacket.GetPacket(me, level).Send(m.Online, m.Gamer);
                Until(run, m, () => m.Got.Any(p => p is PrepareNextJumpPacket || p is RepeatJumpPacket || p is StageFinishedPacket));
                Assert.Equal(level, GameStage.JumpManager.GetPlayerLandLevel(me.Selection.Id));
                // By first appearance, the machine's received packets begin with these three
                // types; the last one received is the host's decision about the next jump.
                Assert.Equal(new[] { NetworkPacketType.PlayerJump, NetworkPacketType.PlayerAirUpdate, NetworkPacketType.PlayerEndedJump },
                    m.Got.Select(p => p.PacketType).Distinct().Take(3));
                Assert.Equal(jump == 0 ? NetworkPacketType.RepeatJump : jump < 5 ? NetworkPacketType.PrepareNextJump : NetworkPacketType.StageFinished, m.Got.Last().PacketType);
                // OrderBy on Key != one puts player one's entry first whatever order the host
                // used; after jump 1 the scores are (one, 4) and (machine, 6), after jump 5 (one,
                // 0) and (machine, 10).
                if (jump > 0) Assert.Equal(new[] { new KV(one, 5 - jump), new KV(m.Gamer.Id, 5 + jump) }, scores.OrderBy(kv => kv.Key != one));
            }
            Assert.True(run.Until("Player2 WINS"));
            Assert.True(run.Until("1ST\nPlayer2"));
        }

        [Fact]
        public void JoinedGameFollowsTheHostsPackets() {
            // Here the machine hosts and the game joins it with A on QUICK JOIN.
            using var m = Machine.Hosting();
            using var run = ToModeSelect();
            run.Do("A", 5);
            m.Gamer.IsReady = true;
            // The machine starts the load as host; the game's StageLoaded report is what the wait
            // below looks for.
            m.Online.BeginLoad();
            Until(run, m, () => m.Got.Any(p => p is StageLoadedPacket));
            m.Online.SendStageLoaded();
            m.Online.Update(); // the host starts the stage when everyone is loaded
            Step(run, m, 2);
            // The game took the seed from the host's StageStart.
            Assert.Equal(m.Online.RandSeed, GameOnline.RandSeed);
            Assert.True(run.Until("GET READY!"));
            // The host sends scores 7 for the machine and 3 for the game's player, gravity 2 and a
            // jump advancing 16 in X.
            var scores = new List<KV> { new KV(m.Gamer.Id, 7), new KV(GameStage.Players[0].Selection.Id, 3) };
            var jump = new JumpManager.JumpSettings { XAdvance = 16, YAdvance = 7, Width = 4, RopeYAdvance = 5.8f };
            new PrepareNextJumpPacket(scores, new JumpManager.EnviromentSettings { Gravity = 2 }, jump).Send(m.Online, m.Gamer);
            Step(run, m, 2);
            // The game has moved to its second jump, and the new target lies exactly XAdvance to
            // the right of the start platform, within three decimals.
            Assert.Equal(1, GameStage.JumpManager.JumpIndex);
            Assert.Equal(jump.XAdvance, GameStage.JumpManager.TargetPlatform.Position.X - GameStage.JumpManager.StartPlatform.Position.X, 3);
            Assert.Contains("3\n7\nJump\n2", run.Host.Screen);
            // Unlike Machine.Pump, the game acts on a repeat jump and switches its JumpManager to
            // RepeatJump.
            m.Online.SendRepeatJump();
            Step(run, m, 1);
            Assert.Equal(JumpManager.JumpStates.RepeatJump, GameStage.JumpManager.JumpState);
            // The machine's 10 against 3 gives the win to Player2 on the game's results screen.
            m.Online.StageFinished(new List<KV> { new KV(m.Gamer.Id, 10), new KV(GameStage.Players[0].Selection.Id, 3) });
            Assert.True(run.Until("Player2 WINS"));
            Assert.True(run.Until("1ST\nPlayer2"));
            run.Do("A", 5); // back in the lobby: the host has ended the game
            Assert.Contains("Player2\nNOT READY\nPlayer1\nREADY\nWAITING FOR PLAYERS TO BE READY", run.Host.Screen);
        }

        // Left while loading: removed when the stage starts (also after it had reported loaded); left while playing:
        // removed at once.
        [Theory]
        [InlineData(false, false)]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void GamerWhoLeavesIsRemoved(bool whilePlaying, bool loadedFirst) {
            using var run = ToModeSelect();
            // Not in a using, because every path disposes it explicitly before the checks.
            Machine m;
            if (whilePlaying) m = HostedStage(run);
            else {
                run.Do("Down\nA", 5);
                m = new Machine(SessionType.Online);
                m.Online.QuickJoin();
                m.Gamer.IsReady = true;
                run.Do("Start", 5);
                // In this case the machine reports loaded first and leaves afterwards; the host
                // must still drop its player before starting.
                if (loadedFirst) {
                    Until(run, m, () => m.Online.StageState == Online.MultiplayerStageState.Loading);
                    m.Online.SendStageLoaded();
                    Step(run, m, 2);
                } else {
                    // In this case the machine leaves once the game's stage holds both players.
                    Until(run, m, () => GameStage != null);
                    Assert.Equal(2, GameStage.Players.Count);
                }
            }
            // After the leave, the game's stage keeps only its own player and stands at Starting
            // in every case.
            m.Dispose();
            run.Do("Wait 1", 5);
            if (loadedFirst) Assert.True(run.Until("GET READY!"));
            Assert.Single(GameStage.Players);
            Assert.Equal(StageState.Starting, GameStage.StageState);
        }

        [Fact]
        public void HostWhoLeavesIsFollowedByAnother() {
            // Not in a using, because the host leaves part way through the test.
            var m = Machine.Hosting();
            using var run = ToModeSelect();
            run.Do("A", 5);
            using var other = new Machine(SessionType.Online, PlayerIndex.Three);
            other.Online.QuickJoin();
            other.Gamer.IsReady = true;
            // The game and another machine joined the host's session, so the game is not host yet.
            Assert.False(GameOnline.IsHost);
            m.Dispose();
            // After the host leaves, the game takes over as host and its own gamer becomes
            // HostGamer.
            Step(run, other, 2);
            Assert.True(GameOnline.IsHost);
            Assert.Same(GameOnline.GetLocalGamer(0), GameOnline.HostGamer);
            Assert.Contains("Player1\nREADY\nPlayer3\nREADY", run.Host.Screen);
            // As new host the game can start the stage itself.
            run.Do("Start", 5);
            Assert.Contains("STAGE BEGINS IN 3", run.Host.Screen);
        }

        [Fact]
        public void LobbyExitPromptLeavesOnlyOnOk() {
            using var run = ToModeSelect();
            run.Do("Down\nA", 5);
            using var m = new Machine(SessionType.Online);
            m.Online.QuickJoin();
            // B opens the leave warning and a second B cancels it, so the session stays active.
            run.Do("B", 5);
            Assert.Contains("== WARNING ==\nDo you want to leave this game?\nA OK   B CANCEL", run.Host.Screen);
            run.Do("B", 5);
            Assert.DoesNotContain("WARNING", run.Host.Screen);
            Assert.True(GameOnline.Active);
            // B then A confirms leaving: the game returns to the mode select with no active
            // session.
            run.Do("B", 5);
            run.Do("A", 5);
            Assert.Contains("> QUICK JOIN", run.Host.Screen);
            Assert.False(GameOnline.Active);
            // The machine sees the game's gamer leave and is left with one player.
            m.Pump();
            Assert.Equal(1, m.Online.PlayerNumber);
        }

        // From the program's start (a trial): the Invite command, player one on the player select, START.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void InviteJoinsNewestSessionOrReportsNotFound(bool hosted) {
            // The two hosted machines are on PlayerIndex.Three and PlayerIndex.Two; the invite
            // must join the later one, which then counts two players.
            using var older = hosted ? Machine.Hosting(PlayerIndex.Three) : null;
            using var newer = hosted ? Machine.Hosting(PlayerIndex.Two) : null;
            using var run = new GameRun().ToMainMenu();
            run.Do("Invite", 5);
            Assert.Contains("PLAYER SELECT", run.Host.Screen);
            run.Do("Start", 5);
            if (hosted) {
                Assert.Contains("Player2\nNOT READY\nPlayer1\nREADY", run.Host.Screen);
                Assert.Equal(2, newer.Online.PlayerNumber);
                return;
            }
            // Without any hosted game, the invite reports the not-found error, and A returns to
            // the mode select.
            Assert.Contains("JOINING...\n== ERROR ==\nThat game could not be found.", run.Host.Screen);
            run.Do("A", 5);
            Assert.Contains("> QUICK JOIN", run.Host.Screen);
        }

        // The host's StageStart, next jump, repeat and finished stage reach a client with their values.
        [Fact]
        public void PacketsRoundTripThroughTheGamesOwnClasses() {
            // Host and client are both machines; no GameRun is involved.
            using var h = Machine.Hosting();
            using var c = new Machine(SessionType.Online, PlayerIndex.Three);
            Assert.True(c.Online.QuickJoin());
            List<KV> prepared = null, finished = null;
            var env = new JumpManager.EnviromentSettings { Gravity = -3, Wind = 2, Width = JumpManager.PlatformWidths.Small };
            var jump = new JumpManager.JumpSettings { XAdvance = 17.5f, YAdvance = 7.25f, Width = 3, RopeYAdvance = 5.75f };
            // The handler compares the decoded environment and jump settings with the values sent,
            // so a decoding error fails the test inside the event.
            c.Online.OnPrepareJump += (s, e, j) => { prepared = s; Assert.Equal(env, e); Assert.Equal(jump, j); };
            c.Online.OnStageFinish += s => finished = s;
            // The client pumps once after the host begins loading, so it is in the loading step
            // before StartStage.
            h.Online.BeginLoad();
            h.Pump();
            c.Pump();
            h.Online.StartStage(1234);
            var scores = new List<KV> { new KV(h.Gamer.Id, 6), new KV(c.Gamer.Id, 4) };
            // All four packets are sent before the client pumps again; they arrive in the order
            // they were sent.
            new PrepareNextJumpPacket(scores, env, jump).Send(h.Online, h.Gamer);
            h.Online.SendRepeatJump();
            h.Online.StageFinished(scores);
            c.Pump();
            Assert.Equal(new[] { NetworkPacketType.StageStart, NetworkPacketType.PrepareNextJump, NetworkPacketType.RepeatJump, NetworkPacketType.StageFinished },
                c.Got.Select(p => p.PacketType));
            Assert.Equal(1234, c.Online.RandSeed);
            Assert.Equal(scores, prepared);
            Assert.Equal(scores, finished);
            // The finished stage returns the client's session to the lobby.
            Assert.Equal(SessionState.Lobby, c.Online.SessionState);
        }

        // Only the first local gamer of a machine takes a packet, and never one sent by a gamer of its own machine.
        [Fact]
        public void PacketsFromOwnGamersOrForSecondLocalGamerAreDropped() {
            using var h = Machine.Hosting();
            // The client has two local gamers on PlayerIndex.Three and PlayerIndex.Four.
            using var c = new Machine(SessionType.Online, PlayerIndex.Three, PlayerIndex.Four);
            Assert.True(c.Online.QuickJoin());
            new StageLoadedPacket().Send(c.Online, c.Online.GetLocalGamer(0));
            h.Online.SendStageCancel();
            h.Pump();
            // The host's single received packet is the client's StageLoaded; its own StageCancel
            // was dropped.
            Assert.Equal(NetworkPacketType.StageLoaded, Assert.Single(h.Got).PacketType);
            ILocalNetworkGamer second = c.Online.GetLocalGamer(1);
            // Each call of the predicate reads one packet if one waits; the second gamer has two,
            // its own machine's StageLoaded and the host's StageCancel, and Receive gives null for
            // both.
            Assert.Equal(2, Enumerable.Range(0, 2).Count(i => second.IsDataAvailable && Packet.Receive(c.Online, second) == null));
            Assert.False(second.IsDataAvailable);
            c.Pump();
            // The client's first gamer keeps only the host's packet.
            Assert.Equal(NetworkPacketType.StageCancel, Assert.Single(c.Got).PacketType);
        }

        [Theory]
        [InlineData("full", SessionJoinError.SessionFull)]
        [InlineData("gone", SessionJoinError.SessionNotFound)]
        [InlineData("address", SessionJoinError.SessionNotFound)]
        [InlineData("invited", SessionJoinError.SessionNotFound)]
        public void JoinErrors(string how, SessionJoinError expected) {
            // Three host gamers plus the two joining gamers exceed the four places, which gives
            // SessionFull in the full case.
            var h = Machine.Hosting(PlayerIndex.Two, PlayerIndex.Three, PlayerIndex.Four);
            // The session entry is read while the host is still up, so the gone case tries a stale
            // entry.
            IAvailableSession open = h.Online.FindGames().Sessions.Single();
            // Every case except full ends the host before the join attempt, and each gives
            // SessionNotFound.
            if (how != "full") h.Dispose();
            using var m = new Machine(SessionType.Online, PlayerIndex.One, PlayerIndex.Four);
            SessionJoinError error;
            bool joined = how == "address" ? m.Online.JoinAddress("nowhere", out error)
                : how == "invited" ? m.Online.JoinInvited(out error) : m.Online.TryJoin(open, out error);
            Assert.False(joined);
            Assert.Equal(expected, error);
            // A failed join leaves the machine without an active session.
            Assert.False(m.Online.Active);
            h.Dispose();
        }

        // The game joined; the host leaves while loading: the game becomes host, counts itself loaded and starts the
        // stage without the host's player.
        [Fact]
        public void HostWhoLeavesWhileLoadingIsFollowedByTheGame() {
            // Not in a using, because the host leaves part way through the test.
            var m = Machine.Hosting();
            using var run = ToModeSelect();
            run.Do("A", 5);
            m.Gamer.IsReady = true;
            m.Online.BeginLoad();
            // The game has reported loaded to the host before the host leaves.
            Until(run, m, () => m.Got.Any(p => p is StageLoadedPacket));
            m.Dispose();
            // At most 60 frames after the host leaves, the game as new host starts the stage with
            // only its own player.
            Assert.True(run.Until("GET READY!", 60));
            Assert.True(GameOnline.IsHost);
            Assert.Single(GameStage.Players);
        }
    }
}
