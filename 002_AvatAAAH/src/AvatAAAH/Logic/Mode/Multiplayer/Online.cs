/*
 * Runs one multiplayer network session for the game, from creating, finding and joining it through
 * to tearing it down. Each successful create or join path goes through hookEvents, which builds
 * the packet reader and writer, subscribes to session events and turns on Update. Update then
 * drains incoming packets every frame and, on the host, starts the stage once all gamers report
 * ready. Session events and packet handlers move stageState through Lobby, Loading, Playing and
 * Finished. Host-only sends check IsHost, and several receive handlers drop traffic while this
 * machine is a late joiner of a game already in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AvatAAAH.Logic.Stage;
using Microsoft.Xna.Framework;
using Quasar.Global;
using Quasar.GameUtils.Game;
using Quasar.GameUtils.Logic.Mode;
using Quasar.GameUtils.Network;
using Quasar.GameUtils.Sections;

namespace AvatAAAH.Logic.Mode.Multiplayer
{
    class Online : IDisposable
    {
        /// <summary>
        /// Builds a jump packet from the player's state and sends it from the local network gamer
        /// found for player.Owner.
        /// </summary>
        public void SendPlayerJumpInfo(LocalPlayer player)
        {
            var packet = PlayerJumpPacket.GetPacket(player);
            packet.Send(this, GetLocalGamer(player.Owner));
        }

        /// <summary>
        /// Same pattern as SendPlayerJumpInfo, but carries the player's in-air state.
        /// </summary>
        public void SendPlayerAirUpdate(LocalPlayer player)
        {
            var packet = PlayerAirUpdatePacket.GetPacket(player);
            packet.Send(this, GetLocalGamer(player.Owner));
        }

        /// <summary>
        /// Sends the landing result from the owner's local gamer; the caller supplies landLevel,
        /// which this method does not compute.
        /// </summary>
        public void SendPlayerEndedJump(LocalPlayer player,LandLevels landLevel)
        {
            var packet = PlayerEndedJumpPacket.GetPacket(player,landLevel);
            packet.Send(this, GetLocalGamer(player.Owner));
        }

        /// <summary>
        /// Only the host may order a repeat jump, and the packet goes out from HostGamer.
        /// </summary>
        public void SendRepeatJump()
        {
            if (!IsHost) return;
            var packet = new RepeatJumpPacket();
            packet.Send(this, HostGamer);
        }

        /// <summary>
        /// A late joiner ignores jump flow for the game already running; joinedInProgress is
        /// cleared only when that game ends.
        /// </summary>
        public void ReceivedRepeatJump()
        {
            if (joinedInProgress) return;
            Stage.JumpManager.PrepareRepeatJump();
        }

        /// <summary>
        /// Host-only. It takes the environment and jump settings from the current Stage's
        /// JumpManager, so a Stage must exist when this is called.
        /// </summary>
        public void SendPrepareNextJump(List<KeyValuePair<Int16,Int32>> scores)
        {
            if (!IsHost) return;
            var packet = new PrepareNextJumpPacket(scores,Stage.JumpManager.Environment, Stage.JumpManager.Jump);
            packet.Send(this, HostGamer);
        }

        /// <summary>
        /// Late joiners drop the message; all other peers forward scores and settings to
        /// OnPrepareJump subscribers.
        /// </summary>
        public void ReceivedPrepareNextJump(List<KeyValuePair<Int16, Int32>> scores,JumpManager.EnviromentSettings environmentSettings,JumpManager.JumpSettings jumpSettings)
        {
            if (joinedInProgress) return;

            if (OnPrepareJump != null)
                OnPrepareJump(scores, environmentSettings, jumpSettings);
        }

        /// <summary>
        /// The host broadcasts final scores, then ends the network game and marks the stage
        /// Finished locally.
        /// </summary>
        public void StageFinished(List<KeyValuePair<Int16, Int32>> scores)
        {
            if (!IsHost) return;
            var packet = new StageFinishedPacket(scores);
            packet.Send(this, HostGamer);
            session.EndGame();
            stageState = MultiplayerStageState.Finished;
        }

        /// <summary>
        /// The state is set to Finished before the late-joiner check, so a late joiner also sees
        /// the stage as over even though it never raises OnStageFinish.
        /// </summary>
        public void ReceivedStageFinish(List<KeyValuePair<Int16, Int32>> scores)
        {
            stageState = MultiplayerStageState.Finished;
            if (joinedInProgress) return;
            if (OnStageFinish != null)
                OnStageFinish(scores);
        }

        private int    randSeed;
        private Session session;
        private SessionType sessionType;
        private bool   firstStage = true;

        public  event Action                                  OnBeginLoad;
        public  event Action                                  OnBeginStage;
        public  event Action                                  OnCancelStage;
        public  event Action<List<KeyValuePair<Int16, Int32>>, JumpManager.EnviromentSettings, JumpManager.JumpSettings> OnPrepareJump;
        public  event Action<List<KeyValuePair<Int16, Int32>>> OnStageFinish;
        public  event Action<SessionEndReason>                OnSessionEnd;

        public int RandSeed { get { return randSeed; } }
        /// <summary>
        /// Active and the properties that check session for null are the only members safe to call
        /// when no session exists. GetLocalGamer, LocalGamerCount, GetNetworkGamer and GetGamer
        /// dereference session directly.
        /// </summary>
        public bool Active { get { return session != null; } }
        public SessionType SessionType { get { return sessionType; } }
        /// <summary>
        /// Reports Ended when there is no session rather than failing.
        /// </summary>
        public SessionState SessionState { get { return Active ? session.SessionState : SessionState.Ended; } }

        /// <summary>
        /// Local gamer that currently holds the host role. It is assigned in SetupMultiplayer and
        /// hostChanged only, and cleared by Dispose.
        /// </summary>
        private ILocalNetworkGamer  host;
        /// <summary>
        /// True when this machine joined while the session was already InProgress. It stays true
        /// until gameEnded fires.
        /// </summary>
        private bool                joinedInProgress;
        private MultiplayerStageState stageState;

        /// <summary>
        /// Static, so every Online instance shares one reader and writer. Each call to hookEvents
        /// replaces them with ones from the newest session.
        /// </summary>
        protected static IPacketWriter packetWriter;
        protected static IPacketReader packetReader;

        /// <summary>
        /// Gamers that have finished loading the stage. On the host it is compared with
        /// PlayerNumber to decide when to start.
        /// </summary>
        private List<INetworkGamer> readyPlayers = new List<INetworkGamer>();

        /// <summary>
        /// Update does nothing until hookEvents sets this, and Dispose clears it again.
        /// </summary>
        private bool enableUpdates;

        private MultiplayerPersistentGameData persistentData;

        /// <summary>
        /// Counts all gamers in the session, local and remote, and is 0 without a session.
        /// </summary>
        public int PlayerNumber { get { return Active ? session.AllGamersCount : 0; } }

        public bool EveryoneReady { get { return session != null && session.IsEveryoneReady; } }
        public bool IsHost        { get { return session != null && session.IsHost; } }

        public bool                 InLobby       { get { return session != null && session.SessionState == SessionState.Lobby; } }
        public MultiplayerStageState StageState   { get { return stageState; } }
        public ILocalNetworkGamer    HostGamer    { get { return host; } }

        public ILocalNetworkGamer GetLocalGamer(int index)          { return session.GetLocalGamer(index); }
        public int            LocalGamerCount                { get { return session.LocalGamersCount; } }
        public INetworkGamer  GetNetworkGamer(int index)     { return session.GetGamer(index); }

        public bool           JoinedInProgress   { get { return joinedInProgress; } }
        public bool           IsFirstStage       { get { return firstStage; } }

        public IPacketWriter     PacketWriter   { get { return packetWriter; }}
        public IPacketReader     PacketReader   { get { return packetReader; } }

        /// <summary>
        /// Resolves the stage from the current game on every read, and returns null when that game
        /// is not a MultiplayerGameData.
        /// </summary>
        public Stage.Stage   Stage
        {
            get
            {
                var currGame = GameManager.CurrentGame as MultiplayerGameData;
                if (currGame != null)
                    return currGame.Stage;
                return null;
            }
        }

        /// <summary>
        /// Ids of gamers who left during Loading. StartStage removes their players once the stage
        /// exists.
        /// </summary>
        private List<Int32> playersToRemove = new List<int>();

        /// <summary>
        /// Ignores duplicates, so a gamer reported ready twice is counted once.
        /// </summary>
        public void addReadyPlayer(INetworkGamer g)
        {
            if (!readyPlayers.Contains(g))
                readyPlayers.Add(g);
        }

        public Online(MultiplayerPersistentGameData pgd, SessionType sessionType)
        {
            this.persistentData = pgd;
            this.sessionType    = sessionType;
        }

        /// <summary>
        /// Needs an active session. Only the host starts the network game, and every peer then
        /// enters Loading through gameStarted.
        /// </summary>
        public void BeginLoad()
        {
            if (!session.IsHost)
                return;
            session.StartGame();
        }

        /// <summary>
        /// Registers the static handler that re-raises accepted invites as OnInviteAccepted.
        /// </summary>
        public static void SetupInvites()
        {
            NetworkInterface.Instance.RegisterInviteAccepted(InviteAccepted);
        }
        public static event Action<ISignedInGamer> OnInviteAccepted;
        private static void InviteAccepted(object sender, InviteAcceptedArgs args)
        {
            if (OnInviteAccepted != null)
                OnInviteAccepted(args.Gamer);
        }
        /// <summary>
        /// Collects the signed-in gamer for each configured PlayerIndex and joins the invited
        /// session with them. The inner try maps join failures to an error code. The outer try
        /// cleans up if the session-type check or JoinedSession throws.
        /// </summary>
        public bool JoinInvited(out SessionJoinError error)
        {
            error = SessionJoinError.Unknown;

            var signedInGamers = new List<ISignedInGamer>();
            foreach (PlayerIndex playerIndex in persistentData.Setup.PlayerIndices)
            {
                signedInGamers.Add(PlatformInterface.Instance.GetGamer(playerIndex));
            }

            try
            {
                try
                {
                    session = NetworkInterface.Instance.JoinInvited(signedInGamers);
                }
                catch (NetworkSessionJoinException nse)
                {
                    error = nse.JoinError;
                    return false;
                }
                catch (Exception)
                {
                    error = SessionJoinError.GamerJoinFailed;
                    return false;
                }

                // Rejects sessions whose type property differs from MultiplayerGameVLatest. The
                // session is disposed and error stays Unknown.
                if (session.SessionProperties[(int)SessionProperty.SessionType] != (int)SessionTypes.MultiplayerGameVLatest)
                {
                    session.Dispose();
                    session = null;
                    return false;
                }

                JoinedSession();

                return true;
            }
            catch (Exception)
            {
                if (session != null)
                    session.Dispose();
                session = null;
                return false;
            }
        }

        /// <summary>
        /// Same flow as JoinInvited, but joins the session at the given address.
        /// </summary>
        public bool JoinAddress(string address, out SessionJoinError error)
        {
            error = SessionJoinError.Unknown;

            var signedInGamers = new List<ISignedInGamer>();
            foreach (var playerIndex in persistentData.Setup.PlayerIndices)
            {
                signedInGamers.Add(PlatformInterface.Instance.GetGamer(playerIndex));
            }

            try
            {
                try
                {
                    session = NetworkInterface.Instance.JoinByAddress(signedInGamers, address);
                }
                catch (NetworkSessionJoinException nse)
                {
                    error = nse.JoinError;
                    return false;
                }
                catch(Exception)
                {
                    error = SessionJoinError.GamerJoinFailed;
                    return false;
                }

                if (session.SessionProperties[(int)SessionProperty.SessionType] != (int)SessionTypes.MultiplayerGameVLatest)
                {
                    session.Dispose();
                    session = null;
                    return false;
                }

                JoinedSession();

                return true;
            }
            catch (Exception)
            {
                if (session != null)
                    session.Dispose();
                session = null;
                return false;
            }
        }

        /// <summary>
        /// Searches for sessions of this sessionType that have the SessionType property set to
        /// MultiplayerGameVLatest. It returns null if the search throws.
        /// </summary>
        public IAvailableSessionCollection FindGames()
        {
            var signedInGamers = new List<ISignedInGamer>();
            foreach (var playerIndex in persistentData.Setup.PlayerIndices)
            {
                signedInGamers.Add(PlatformInterface.Instance.GetGamer(playerIndex));
            }

            var props = NetworkInterface.Instance.CreateSessionProperties();
            props[(int)SessionProperty.SessionType] = (int)SessionTypes.MultiplayerGameVLatest;

            try
            {
                return NetworkInterface.Instance.Find(sessionType, signedInGamers, props);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public enum QuickJoinStates
        {
            SearchingGames,
            TryingToJoin,
            CreatingGame
        }

        public QuickJoinStates QuickJoinState { get { return quickJoinState; } }
        public int QuickJoinAttempts { get { return quickJoinAttempts; } }
        public int QuickJoinFoundGames { get { return quickJoinFoundGames; } }

        QuickJoinStates quickJoinState;
        int quickJoinAttempts;
        int quickJoinFoundGames;

        /// <summary>
        /// Tries the found games in order and falls back to hosting a public game if none can be
        /// joined. The QuickJoin counters expose progress while this runs.
        /// </summary>
        public bool QuickJoin()
        {
            if (session != null)
                return false;

            quickJoinState = QuickJoinStates.SearchingGames;
            quickJoinAttempts = 0;

            var foundGames = FindGames();
            if (foundGames != null)
            {
                // Keeps only sessions with at least one open public slot.
                List<IAvailableSession> foundSessions = new List<IAvailableSession>(foundGames.Sessions.Where(ans => ans.OpenPublicGamerSlots >= 1));

                // Sessions that report a round-trip time come first, because comparing ans2 to
                // ans1 sorts true before false. Within each group they are ordered by ascending
                // time. Example: A (no time), B (80), C (40) is sorted as C, B, A.
                foundSessions.Sort((ans1, ans2) =>
                {
                    int comp = 0;
                    comp = (ans2.IsAverageRoundtripTimeAvailable.CompareTo(ans1.IsAverageRoundtripTimeAvailable));
                    if (comp != 0) return comp;
                    return (ans1.AverageRoundtripTime.CompareTo(ans2.AverageRoundtripTime));
                });

                quickJoinFoundGames = foundSessions.Count;
                quickJoinState = QuickJoinStates.TryingToJoin;

                // Stops at the first successful join. Each failed attempt disposes any partial
                // session and adds one to quickJoinAttempts.
                foreach (var ans in foundSessions)
                {
                    try
                    {
                        session = NetworkInterface.Instance.Join(ans);
                    }
                    catch (Exception)
                    {
                        if (session != null)
                        {
                            session.Dispose();
                        }
                        session = null;
                    }
                    if (session != null)
                        break;
                    quickJoinAttempts++;
                }
            }

            if (session != null)
            {
                JoinedSession();
                return true;
            }

            // Reached when the search failed or every join failed.
            quickJoinState = QuickJoinStates.CreatingGame;
            return SetupMultiplayer(HostMode.Public);
        }

        /// <summary>
        /// Returns false at once if a session already exists. Join exceptions are turned into
        /// errorCause.
        /// </summary>
        public bool TryJoin(IAvailableSession ans,out SessionJoinError errorCause)
        {
            errorCause = SessionJoinError.Unknown;
            if (session != null)
                return false;

            try
            {
                session = NetworkInterface.Instance.Join(ans);
            }
            catch(NetworkSessionJoinException nse)
            {
                errorCause = nse.JoinError;
                return false;
            }
            catch (Exception)
            {
                errorCause = SessionJoinError.GamerJoinFailed;
                return false;
            }

            if (session != null)
            {
                JoinedSession();
            }

            return session != null;
        }

        /// <summary>
        /// Shared by the join paths. A session found InProgress marks this machine as a late
        /// joiner, and the stage state always starts at Lobby.
        /// </summary>
        void JoinedSession()
        {
            joinedInProgress = session.SessionState == SessionState.InProgress;

            hookEvents();

            stageState = MultiplayerStageState.Lobby;
        }

        public enum MultiplayerStageState
        {
            Lobby,
            Loading,
            Playing,
            Finished
        }

        /// <summary>
        /// Creates a session as host with up to 4 gamers and the latest session type, then hooks
        /// events. It returns false if creation throws.
        /// </summary>
        public bool SetupMultiplayer(HostMode hostMode)
        {
            var props = NetworkInterface.Instance.CreateSessionProperties();
            props[(int)SessionProperty.SessionType] = (int)SessionTypes.MultiplayerGameVLatest;

            var signedInGamers = new List<ISignedInGamer>();

            foreach (var playerIndex in persistentData.Setup.PlayerIndices)
            {
                signedInGamers.Add(PlatformInterface.Instance.GetGamer(playerIndex));
            }

            // Private hosting leaves room for more local gamers, for example 4 - 1 = 3 with one
            // signed-in gamer. Public hosting passes 0.
            int maxLocalGamers = 0;
            switch (hostMode)
            {
                case HostMode.Private:
                    maxLocalGamers = 4 - signedInGamers.Count;
                    break;
                case HostMode.Public:
                default:
                    maxLocalGamers = 0;
                    break;
            }

            try
            {
                session = NetworkInterface.Instance.Create(sessionType, signedInGamers, 4, maxLocalGamers, props);
            }
            catch (Exception)
            {
                return false;
            }
            session.AllowHostMigration = true;
            session.AllowJoinInProgress = true;
            joinedInProgress = false;

            // Records the first local gamer that holds the host role as HostGamer.
            for (int i = 0; i < session.LocalGamersCount; i++)
            {
                var localGamer = session.GetLocalGamer(i);
                if (localGamer.IsHost)
                {
                    host = localGamer;
                    break;
                }
            }

            hookEvents();

            stageState = MultiplayerStageState.Lobby;

            return true;
        }

        /// <summary>
        /// Only acts in Loading, so a second call after the switch to Playing is ignored. It
        /// applies deferred removals, raises OnBeginStage, then has the host share the seed.
        /// </summary>
        public void StartStage(int randSeed)
        {
            if (stageState != MultiplayerStageState.Loading) return;

            this.randSeed = randSeed;

            // Players whose gamers left during Loading are removed now, because Stage may not have
            // had them during loading.
            foreach (int playerId in playersToRemove)
            {
                var player = Stage.GetPlayerById(playerId);
                if (player != null)
                    Stage.RemovePlayer(player);
            }

            playersToRemove.Clear();

            if (OnBeginStage != null)
                OnBeginStage();

            if (IsHost)
            {
                var packet = new StageStartPacket(randSeed);
                packet.Send(this,HostGamer);
            }

            stageState = MultiplayerStageState.Playing;
        }

        public INetworkGamer GetGamer(byte networkId)
        {
            return session.FindGamerById(networkId);
        }

        /// <summary>
        /// Call once per frame. It pumps the session, processes every queued packet for each local
        /// gamer, and on the host checks whether loading is complete.
        /// </summary>
        public void Update()
        {
            if (!enableUpdates) return;
            session.Update();
            // If something during session.Update reached Reset, such as a sessionEnded handler,
            // session is null here and the rest is skipped.
            if (session == null)
                return;

            for (int i = 0; i < session.LocalGamersCount; i++)
            {
                var gamer = session.GetLocalGamer(i);

                // Drains all available data for this gamer. Packet.Receive may yield null, which
                // is skipped.
                while (gamer.IsDataAvailable)
                {
                    var p = Packet.Receive(this, gamer);
                    if (p != null)
                        p.Process(this);
                }
            }

            if (session.SessionState == SessionState.InProgress)
            {
                switch (stageState)
                {
                    
                    case MultiplayerStageState.Loading:
                        if (!IsHost)
                            break;

                        // The host starts once every gamer in the session has been recorded ready.
                        // For example, with 4 gamers the count must reach 4, and a fresh random
                        // seed is drawn for all peers.
                        if (readyPlayers.Count == PlayerNumber)
                        {
                            randSeed = GameMath.Random.Next();

                            StartStage(randSeed);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the shared packet reader and writer from the new session, subscribes the
        /// handlers, and enables Update. Every create and join path goes through here.
        /// </summary>
        private void hookEvents()
        {
            packetReader = session.CreatePacketReader();
            packetWriter = session.CreatePacketWriter();
            
            session.GamerJoined += gamerJoined;
            session.GameStarted += gameStarted;
            session.GameEnded += gameEnded;
            
            session.GamerLeft += gamerLeft;

            session.SessionEnded += sessionEnded;

            session.HostChanged += hostChanged;
            
            enableUpdates = true;
        }

        /// <summary>
        /// Tells subscribers why the session ended, except when a local player chose to leave, and
        /// then resets. Exceptions switch the game to an ExceptionSection.
        /// </summary>
        private void sessionEnded(object sender, SessionEndedEventArgs args)
        {
            try
            {
                switch (stageState)
                {
                    default:
                        if(args.EndReason != SessionEndReason.LocalPlayerLeft)
                        if (OnSessionEnd != null)
                            OnSessionEnd(args.EndReason);
                        break;
                }
                Reset();
                return;
            }
            catch (Exception ex)
            {
                BaseGame.Instance.NextGameSection = new ExceptionSection(ex);
            }
        }

        /// <summary>
        /// Once the game ends, a late joiner takes part normally from the next game on.
        /// </summary>
        private void gameEnded(object sender, GameEndedEventArgs e)
        {
            joinedInProgress = false;
        }
        
        /// <summary>
        /// When this machine becomes host, it records the new local host gamer. If it was a late
        /// joiner of a game in progress, it cancels that stage.
        /// </summary>
        private void hostChanged(object sender, HostChangedEventArgs e)
        {
            try
            {
                if (IsHost)
                {
                    // Find a new local host candidate
                    for (int i = 0; i < session.LocalGamersCount; i++)
                    {
                        var localGamer = session.GetLocalGamer(i);
                        if (localGamer.IsHost)
                        {
                            host = localGamer;
                            break;
                        }
                    }

                    if (JoinedInProgress && session.SessionState == SessionState.InProgress)
                    {
                        SendStageCancel();
                    }
                }

                // Ready reports gathered by the previous host are lost, so during Loading the list
                // is rebuilt. Each peer re-reports to the new host if its stage is loaded.
                if (stageState == MultiplayerStageState.Loading)
                {
                    readyPlayers.Clear();

                    if (Stage != null)
                        SendStageLoaded();
                }

                switch (stageState)
                {
                    case MultiplayerStageState.Playing:
                        break;
                    case MultiplayerStageState.Lobby:
                    case MultiplayerStageState.Loading:
                        break;
                }
            }
            catch (Exception ex)
            {
                BaseGame.Instance.NextGameSection = new ExceptionSection(ex);
            }
        }

        private void gamerJoined(object sender, GamerJoinedEventArgs e)
        {
        }

        /// <summary>
        /// Any game start means later stages are no longer the first. Late joiners stay out of the
        /// load, and everyone else resets readiness, enters Loading and raises OnBeginLoad.
        /// </summary>
        private void gameStarted(object sender, GameStartedEventArgs e)
        {
            try
            {
                firstStage = false;
                if(joinedInProgress) return;
                readyPlayers.Clear();
                stageState = MultiplayerStageState.Loading;
                if (OnBeginLoad != null)
                    OnBeginLoad();
            }
            catch (Exception ex)
            {
                BaseGame.Instance.NextGameSection = new ExceptionSection(ex);
            }
        }

        /// <summary>
        /// While Playing, the leaver's player is removed at once through its tag data. While
        /// Loading, removal is deferred to StartStage and the gamer is dropped from the ready list.
        /// In every case the tag is cleared.
        /// </summary>
        private void gamerLeft(object sender, GamerLeftEventArgs e)
        {
            try
            {
                switch (stageState)
                {
                    case MultiplayerStageState.Playing:
                        if (Stage != null)
                        {
                            var disconnectedPlayer = GetDataFor(e.Gamer).Player;
                            if(disconnectedPlayer != null)
                                Stage.RemovePlayer(disconnectedPlayer);
                        }
                        break;
                    case MultiplayerStageState.Loading:
                        playersToRemove.Add(e.Gamer.Id);
                        readyPlayers.Remove(e.Gamer);
                        break;
                    case MultiplayerStageState.Finished:
                        break;
                }
                e.Gamer.Tag = null;
            }
            catch (Exception ex)
            {
                BaseGame.Instance.NextGameSection = new ExceptionSection(ex);
            }
        }

        /// <summary>
        /// The host marks its own local gamers ready directly. Other peers send one
        /// StageLoadedPacket per local gamer to the session host.
        /// </summary>
        public void SendStageLoaded()
        {
            if (IsHost)
            {
                for (int i = 0; i < session.LocalGamersCount; i++)
                {
                    addReadyPlayer(session.GetLocalGamer(i));
                }
            }
            else
            {
                for (int i = 0; i < session.LocalGamersCount; i++)
                {
                    var packet = new StageLoadedPacket();
                    packet.Send(this, session.GetLocalGamer(i), session.Host);
                }
            }
        }
        
        /// <summary>
        /// Skips the request while the platform guide is visible, and ignores any failure.
        /// </summary>
        public void SendPartyInvites(PlayerIndex pi)
        {
            try
            {
                if (!PlatformInterface.Instance.IsGuideVisible)
                {
                    ILocalNetworkGamer gamer = this.GetLocalGamer(pi);
                    if (gamer != null)
                    {
                        gamer.SendPartyInvites();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fills in the Tag field of each network gamer with Selection data
        /// </summary>
        /// <param name="stage"></param>
        public void FillTags(Stage.Stage stage)
        {
            // Links each stage player to its gamer's tag data, so gamerLeft can later find the
            // Player to remove.
            foreach (var player in stage.Players)
            {
                if (player.Selection is NetworkPlayerSelection)
                {
                    var sel = (NetworkPlayerSelection)player.Selection;
                    GetDataFor(sel.Gamer).Player = player;
                }
                else if (player.Selection is LocalPlayerSelection)
                {
                    var sel = (LocalPlayerSelection)player.Selection;
                    GetDataFor(GetGamerFor(sel)).Player = player;
                }
            }
        }

        /// <summary>
        /// Resets the Tag field of members of this session
        /// </summary>
        private void ReleaseTags()
        {
            // Clears the Player link in each gamer's tag data so no stage player stays referenced
            // after a cancel.
            int playerNumber = PlayerNumber;
            for (int i = 0; i < playerNumber; i++)
            {
                INetworkGamer gamer = GetNetworkGamer(i);
                GetDataFor(gamer).Player = null;
            }
        }

        /// <summary>
        /// Creates the tag data the first time it is requested for a gamer. The cast assumes no
        /// other code stores a different object in Tag.
        /// </summary>
        public static NetworkGamerData GetDataFor(INetworkGamer gamer)
        {
            if (gamer.Tag == null)
                gamer.Tag = new NetworkGamerData();
            return (NetworkGamerData)gamer.Tag;
        }

        public class NetworkGamerData
        {
            public Player Player { get; set; }

            public PlayerSelection Selection { get; set; }
        }

        /// <summary>
        /// Maps a selection to its network gamer: a local selection through its PlayerIndex, a
        /// network one through its stored gamer. Any other selection gives null.
        /// </summary>
        public INetworkGamer GetGamerFor(PlayerSelection selection)
        {
            LocalPlayerSelection lps = selection as LocalPlayerSelection;
            if (lps != null)
            {
                return GetLocalGamer(lps.PlayerIndex);
            }

            NetworkPlayerSelection nps = selection as NetworkPlayerSelection;
            if (nps != null)
            {
                return nps.Gamer;
            }

            return null;
        }

        public void OpponentForfeited()
        {
            if (Stage == null) return;
        }

        /// <summary>
        /// Host-only. It broadcasts the cancel, then ends the network game.
        /// </summary>
        public void SendStageCancel()
        {
            if (!IsHost)
                return;

            var packet = new StageCancelPacket();
            packet.Send(this,host);
            session.EndGame();
        }

        /// <summary>
        /// Marks the stage over, drops player links from the gamer tags, and notifies OnCancelStage
        /// subscribers.
        /// </summary>
        public void ReceivedStageCancel()
        {
            stageState = MultiplayerStageState.Finished;
            ReleaseTags();
            if (OnCancelStage != null)
                OnCancelStage();
        }

        /// <summary>
        /// Searches the current stage's players by selection id. It returns null when no stage
        /// exists or no id matches.
        /// </summary>
        public Player GetPlayerFor(short id)
        {
            if (Stage == null) return null;

            foreach (Player player in Stage.Players)
            {
                if (player.Selection.Id == id)
                    return player;
            }

            return null;
        }

        /// <summary>
        /// Finds the local gamer tied to the given player index
        /// </summary>
        /// <param name="playerIndex"></param>
        /// <returns></returns>
        public ILocalNetworkGamer GetLocalGamer(PlayerIndex playerIndex)
        {
            // Linear search over local gamers. It returns null when no gamer is signed in with
            // that PlayerIndex.
            for (int i = 0; i < session.LocalGamersCount; i++)
            {
                var gamer = session.GetLocalGamer(i);
                if (gamer.SignedInGamer.PlayerIndex == playerIndex)
                    return gamer;
            }

            return null;
        }

        public enum HostMode { Public, Private }

        public enum SessionProperty
        {
            SessionType
        }
        public enum SessionTypes
        {
            P2PShare = 1, // 1 and 2 are used in different xblig versions... Prob not needed since it is network isolated
            MultiplayerGameVLatest = 2
        }

        /// <summary>
        /// Drops the session and stage events but keeps OnSessionEnd subscribers for later
        /// sessions.
        /// </summary>
        public void Reset()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only a full Dispose also clears OnSessionEnd.
        /// </summary>
        private void Dispose(bool totalDispose)
        {
            enableUpdates = false;
            OnBeginLoad = null;
            OnBeginStage = null;
            OnCancelStage = null;
            OnPrepareJump = null;
            OnStageFinish = null;
            stageState = MultiplayerStageState.Finished;
            readyPlayers.Clear();
            if (session != null)
            {
                // session is cleared before disposing. If disposal raises SessionEnded, the nested
                // Reset then finds null and does not dispose the session a second time.
                var curSession = session;
                session = null;
                curSession.Dispose();
            }
            playersToRemove.Clear();
            host = null;
            if(totalDispose)
                OnSessionEnd = null;
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
