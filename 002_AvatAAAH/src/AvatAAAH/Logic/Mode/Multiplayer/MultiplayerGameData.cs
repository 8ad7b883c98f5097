/*
 * Runs one multiplayer match on a stage. It builds the player selections and a score table, hooks
 * the stage's jump events, and after each jump adds or removes points and decides whether the
 * match ends or the next jump starts. PrepareNextStage must run before the stage loads, because it
 * creates the ScoreManager and hands the selections to StageLoader.Instance, which the base loader
 * reads. A local game or the online host scores jumps here. Online clients do not score: they take
 * the host's scores and next-jump settings through Online_OnPrepareJump and Online_OnStageFinish.
 * OnScoresChanged lets listeners redraw after each score update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AvatAAAH.Logic.Stage;
using Quasar.GUI;
using Quasar.GameUtils.Network;
using Quasar.GameUtils.Logic;
using Quasar.GameUtils.Game;
using Quasar.GameUtils.Logic.Mode;

namespace AvatAAAH.Logic.Mode.Multiplayer {
    class MultiplayerGameData : Quasar.GameUtils.Logic.Mode.BaseGameData<Stage.Stage>{

        /// <summary>
        /// The same object goes to the base constructor. It is kept here with its concrete type so
        /// that IsOnline, Online and Setup can be reached.
        /// </summary>
        protected MultiplayerPersistentGameData persistentData;

        public MultiplayerGameData(MultiplayerPersistentGameData persistentData) : base(persistentData, StageLoader.Instance) {
            this.persistentData = persistentData;
        }

        private ScoreManager scoreManager;
        public ScoreManager ScoreManager { get { return scoreManager; } }
        public event Action OnScoresChanged;
        /// <summary>
        /// A reused buffer that GetSortedScores fills when checking for a tie at the top, so no new
        /// list is made on each winning jump.
        /// </summary>
        private List<ScoreManager.ScoreData> tempSortedScores = new List<ScoreManager.ScoreData>(4);

        /// <summary>
        /// Each player's position i in the final order becomes its lane. The selection id also
        /// becomes that player's key in the new score table.
        /// </summary>
        public override void PrepareNextStage() {
            StageParameters sp = new StageParameters(true);
            List<uint> scoresIds = new List<uint>();
            if (persistentData.IsOnline) {//Prepare online game
                List<INetworkGamer> orderedGamers = new List<INetworkGamer>();
                for (int i = 0; i < persistentData.Online.PlayerNumber; i++) {
                    INetworkGamer gamer = persistentData.Online.GetNetworkGamer(i);
                    orderedGamers.Add(gamer);
                }
                // After this sort, this machine's local gamers come first, ordered by PlayerIndex,
                // and remote gamers follow, ordered by Id.
                orderedGamers.Sort(CompareGamersLanes);
                for (int i = 0; i < orderedGamers.Count; i++) {
                    INetworkGamer gamer = orderedGamers[i];
                    if (gamer.IsLocal) {
                        sp.AddSelection(new LocalPlayerSelection(
                            ((ILocalNetworkGamer)gamer).SignedInGamer.PlayerIndex,
                            gamer.Id,
                            i));
                    } else {
                        sp.AddSelection(new NetworkPlayerSelection(gamer, i));
                    }
                    // Scores are keyed by the gamer Id cast to uint. The online handlers look up
                    // the host's short keys with the same cast.
                    scoresIds.Add((uint)gamer.Id);
                }
            } else {//Prepare local game
                // In a local game the id and the lane are both the position in
                // Setup.PlayerIndices, so the second controller listed gets id 1 and lane 1.
                for (int i = 0; i < persistentData.Setup.PlayerIndices.Count; i++) {
                    sp.AddSelection(new LocalPlayerSelection(
                        persistentData.Setup.PlayerIndices[i],
                        (short)i,
                        i));
                    scoresIds.Add((uint)i);
                }
            }
            // A fresh ScoreManager is made for every stage, so each stage starts every player at
            // MultiplayerInitialScore.
            scoreManager = new ScoreManager(scoresIds);
            foreach (uint id in scoresIds) {
                scoreManager.Scores[id].SetScore(GameGlobals.MultiplayerInitialScore);
            }
            StageLoader.Instance.StageParameters = sp;
        }

        /// <summary>
        /// When exactly one gamer is local, it sorts first. With n1 local and n2 remote,
        /// false.CompareTo(true) returns -1, so n1 comes before n2.
        /// </summary>
        private int CompareGamersLanes(INetworkGamer n1, INetworkGamer n2) {
            if (n1.IsLocal == n2.IsLocal) {
                if (n1.IsLocal) {
                    return ((ILocalNetworkGamer)n1).SignedInGamer.PlayerIndex.CompareTo(((ILocalNetworkGamer)n2).SignedInGamer.PlayerIndex);
                } else {
                    return n1.Id.CompareTo(n2.Id);
                }
            } else {
                return n2.IsLocal.CompareTo(n1.IsLocal);
            }
        }

        /// <summary>
        /// Ties the loaded stage to the scoring handlers. When online, it also tags the stage,
        /// reports it loaded, and listens for the host's jump and finish messages; Dispose removes
        /// those two network handlers.
        /// </summary>
        protected override IStage DoLoadStage() {
            var s=base.DoLoadStage() as Stage.Stage;
            s.OnGameFinished += new Action<Stage.Stage>(stage_OnGameFinished);
            s.JumpManager.OnSuccessfulJump += new Action(JumpManager_OnSuccessfulJump);
            s.JumpManager.OnFailedJump += new Action(JumpManager_OnFailedJump);
            if (persistentData.IsOnline) {
                persistentData.Online.FillTags(s);
                persistentData.Online.SendStageLoaded();
                persistentData.Online.OnPrepareJump += new Action<List<KeyValuePair<short, int>>, JumpManager.EnviromentSettings, JumpManager.JumpSettings>(Online_OnPrepareJump);
                persistentData.Online.OnStageFinish += new Action<List<KeyValuePair<short, int>>>(Online_OnStageFinish);
            }
            return s;
        }

        /// <summary>
        /// Applies the host's final scores, skipping ids absent from the table, then ends the stage
        /// locally.
        /// </summary>
        private void Online_OnStageFinish(List<KeyValuePair<short, int>> obj) {
            foreach (KeyValuePair<short, int> score in obj) {
                ScoreManager.ScoreData sd;
                if (scoreManager.Scores.TryGetValue((uint)score.Key, out sd)) {
                    sd.SetScore(score.Value);
                }
            }
            EndStage();
        }

        /// <summary>
        /// Applies the host's scores, notifies listeners, then sets up the next jump with the
        /// environment and jump settings the host chose.
        /// </summary>
        private void Online_OnPrepareJump(List<KeyValuePair<short, int>> obj, JumpManager.EnviromentSettings environmentSettings, JumpManager.JumpSettings jumpSettings) {
            foreach (KeyValuePair<short, int> score in obj) {
                ScoreManager.ScoreData sd;
                if (scoreManager.Scores.TryGetValue((uint)score.Key, out sd)) {
                    sd.SetScore(score.Value);
                }
            }
            if (OnScoresChanged != null) {
                OnScoresChanged();
            }
            Stage.JumpManager.PrepareNextJump(environmentSettings, jumpSettings);
        }

        /// <summary>
        /// A failed jump is replayed. Online, only the host sets up the repeat and broadcasts it,
        /// and clients wait for that message.
        /// </summary>
        void JumpManager_OnFailedJump() {
            if (persistentData.IsOnline) {
                if (persistentData.Online.IsHost) {
                    Stage.JumpManager.PrepareRepeatJump();
                    persistentData.Online.SendRepeatJump();
                }
            } else {
                Stage.JumpManager.PrepareRepeatJump();
            }
        }

        /// <summary>
        /// Scoring runs only where it is authoritative: in a local game or on the online host.
        /// </summary>
        void JumpManager_OnSuccessfulJump() {
            if (!persistentData.IsOnline || persistentData.Online.IsHost) {
                List<Player> orderedPlayers = new List<Player>(Stage.Players);
                orderedPlayers.Sort(ComparePlayerLandings);
                // The list is sorted best-first, so index 0 holds the highest landing and the last
                // index the lowest.
                var maxLevel = Stage.JumpManager.GetPlayerLandLevel(orderedPlayers[0].Selection.Id);
                var minLevel = Stage.JumpManager.GetPlayerLandLevel(orderedPlayers[orderedPlayers.Count - 1].Selection.Id);
                // Integer division raises the stake every ten jumps. JumpIndex 0–9 gives 1 point,
                // 10–19 gives 2, and 25 gives 3.
                var points = 1 + Stage.JumpManager.JumpIndex / 10;
                bool over = false;
                // If every player landed on the same level, nobody gains or loses points.
                if (maxLevel != minLevel) {
                    foreach (Player p in orderedPlayers) {
                        LandLevels pl = Stage.JumpManager.GetPlayerLandLevel(p.Selection.Id);
                        if (pl == maxLevel) {
                            scoreManager.Scores[(uint)p.Selection.Id].AddScore(points);
                            // Reaching MultiplayerTargetScore marks the match for ending, but the
                            // tie check below can still cancel it.
                            if (scoreManager.GetScore((uint)p.Selection.Id) >= GameGlobals.MultiplayerTargetScore) {
                                over = true;
                            }
                        } else if (pl == minLevel) {
                            // Players in the lowest group lose points, floored at zero. A score of
                            // 1 minus 2 points becomes 0. Players between the top and bottom
                            // levels are unchanged.
                            scoreManager.Scores[(uint)p.Selection.Id].SetScore(Math.Max(0, scoreManager.GetScore((uint)p.Selection.Id) - points));
                        }
                    }
                }
                if (OnScoresChanged != null) {
                    OnScoresChanged();
                }
                if (over) {
                    scoreManager.GetSortedScores(tempSortedScores);
                    if (tempSortedScores.Count > 1) {
                        // If the two best scores are equal, the match goes on until one player
                        // leads alone.
                        if (tempSortedScores[0].Score == tempSortedScores[1].Score) {//Tie Maintain the game running
                            over = false;
                        }
                    }
                }
                // The host snapshots every player's score to send with its next message. On other
                // machines this stays null.
                List<KeyValuePair<short, int>> scores = null;
                if (persistentData.IsOnline && persistentData.Online.IsHost) {
                    scores = new List<KeyValuePair<short, int>>();
                    foreach (Player p in Stage.Players) {
                        scores.Add(new KeyValuePair<short, int>(p.Selection.Id, (int)scoreManager.GetScore((uint)p.Selection.Id)));
                    }
                }
                if (over) {
                    EndStage();
                    if (persistentData.IsOnline && persistentData.Online.IsHost) {
                        persistentData.Online.StageFinished(scores);
                    }
                } else {
                    Stage.JumpManager.PrepareNextJump(true);
                    if (persistentData.IsOnline && persistentData.Online.IsHost) {
                        persistentData.Online.SendPrepareNextJump(scores);
                    }
                }
            }
        }

        /// <summary>
        /// Orders players from highest to lowest land level by reversing the arguments of
        /// CompareTo.
        /// </summary>
        private int ComparePlayerLandings(Player p1, Player p2) {//Max levels come first
            var l1 = Stage.JumpManager.GetPlayerLandLevel(p1.Selection.Id);
            var l2 = Stage.JumpManager.GetPlayerLandLevel(p2.Selection.Id);
            return l2.CompareTo(l1);
        }

        void stage_OnGameFinished(Stage.Stage obj) {
            FinishStage();
        }

        /// <summary>
        /// Starts play only on a stage that is still in the Created state. A local game starts at
        /// once, while an online game calls PrepareGame instead.
        /// </summary>
        public override void StartGame() {
            base.StartGame();
            if(Stage!=null && Stage.StageState==AvatAAAH.Logic.Stage.StageState.Created){
                if (!persistentData.IsOnline) {
                    Stage.StartGame();
                } else {
                    Stage.PrepareGame();
                }
            }
        }

        public override void Update() {
            base.Update();
        }

        private void EndStage() {
            if (Stage != null) {
                Stage.EndStage();
            }
        }

        public override void FinishStage() {
            base.FinishStage();
        }

        /// <summary>
        /// Removing new delegate instances works because delegates compare equal when their target
        /// and method match.
        /// </summary>
        public override void Dispose() {
            if (persistentData.IsOnline) {
                persistentData.Online.OnPrepareJump -= new Action<List<KeyValuePair<short, int>>, JumpManager.EnviromentSettings, JumpManager.JumpSettings>(Online_OnPrepareJump);
                persistentData.Online.OnStageFinish -= new Action<List<KeyValuePair<short, int>>>(Online_OnStageFinish);
            }
            base.Dispose();
        }
    }
}
