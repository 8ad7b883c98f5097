// Stand-in for the Quasar engine (not served): game data flow (setup -> persistent data -> rounds -> stage) and scores.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Quasar.GameUtils.Logic.Mode {
    // The game's stage: updated once a frame by its GameData.
    public interface IStage {
        void Update();
    }

    public interface IStageLoader {
        IStage LoadStage();
    }

    // Who plays and how; makes the persistent data of a game.
    public abstract class GameSetup {
        private readonly List<PlayerIndex> playerIndices = new List<PlayerIndex>();
        protected GameSetup() { }
        protected GameSetup(object mode) { Mode = mode; }
        public List<PlayerIndex> PlayerIndices { get { return playerIndices; } }
        // The game's mode value (read back through GameManager.GameMode).
        public object Mode { get; protected set; }
        public virtual void SetPlayers(IEnumerable<PlayerIndex> players) {
            playerIndices.Clear();
            playerIndices.AddRange(players);
        }
        public abstract PersistentGameData SetupPersistentData();
    }

    public abstract class MPGameSetup<TMode> : GameSetup {
        protected MPGameSetup(TMode mode) : base(mode) { }
    }

    public interface IPersistentGameData { }

    // Data kept across rounds; owns the current round (GameData).
    public abstract class PersistentGameData : IPersistentGameData, IDisposable {
        public GameData CurrentGame { get; private set; }
        public GameData PrepareNextRound() {
            if (CurrentGame != null) CurrentGame.Dispose();
            CurrentGame = DoPrepareNextRound();
            return CurrentGame;
        }
        protected abstract GameData DoPrepareNextRound();
        public virtual void Update() {
            if (CurrentGame != null) CurrentGame.Update();
        }
        public virtual void Dispose() {
            if (CurrentGame != null) CurrentGame.Dispose();
            CurrentGame = null;
        }
    }

    public abstract class SimplePersistentGameData<TSetup> : PersistentGameData where TSetup : GameSetup {
        protected SimplePersistentGameData(TSetup setup) { Setup = setup; }
        public TSetup Setup { get; private set; }
    }

    // One round: loads its stage, updates it each frame, reports its end.
    public abstract class GameData : IDisposable {
        public event Action<GameData> OnStageFinished;
        public IStage CurrentStage { get; private set; }
        public bool IsStarted { get; private set; }
        public bool IsFinished { get; private set; }

        // Loads the round's stage: PrepareNextStage() then DoLoadStage().
        public IStage LoadStage() {
            PrepareNextStage();
            CurrentStage = DoLoadStage();
            return CurrentStage;
        }
        public virtual void PrepareNextStage() { }
        protected abstract IStage DoLoadStage();
        public virtual void StartGame() { IsStarted = true; }
        public virtual void Update() {
            if (CurrentStage != null) CurrentStage.Update();
        }
        public virtual void FinishStage() {
            IsFinished = true;
            if (OnStageFinished != null) OnStageFinished(this);
        }
        public virtual void Dispose() { OnStageFinished = null; }
    }

    public abstract class BaseGameData<TStage> : GameData where TStage : class, IStage {
        private readonly IStageLoader loader;
        protected BaseGameData(PersistentGameData persistentData, IStageLoader loader) {
            PersistentData = persistentData;
            this.loader = loader;
        }
        public PersistentGameData PersistentData { get; private set; }
        public TStage Stage { get { return CurrentStage as TStage; } }
        protected override IStage DoLoadStage() { return loader.LoadStage(); }
    }

    // The current setup, persistent data and round.
    public static class GameManager {
        public static GameSetup CurrentSetup { get; private set; }
        public static PersistentGameData PersistentData { get; private set; }
        public static GameData CurrentGame { get { return PersistentData != null ? PersistentData.CurrentGame : null; } }
        // dynamic: the game compares it with its own enum (GameManager.GameMode == GameMode.SinglePlayer).
        public static dynamic GameMode { get { return CurrentSetup != null ? CurrentSetup.Mode : null; } }

        public static void SetSetup(GameSetup setup) {
            DisposePersistentData();
            CurrentSetup = setup;
        }
        public static void StartGame() {
            DisposePersistentData();
            PersistentData = CurrentSetup.SetupPersistentData();
        }
        public static void PrepareNextRound() { PersistentData.PrepareNextRound(); }
        public static void Clear() {
            DisposePersistentData();
            CurrentSetup = null;
        }
        private static void DisposePersistentData() {
            PersistentGameData data = PersistentData;
            PersistentData = null;
            if (data != null) data.Dispose();
        }
    }
}

namespace Quasar.GameUtils.Logic {
    // Scores of several players by id.
    public class ScoreManager {
        public class ScoreData {
            public ScoreData(uint playerId) { PlayerId = playerId; }
            public uint PlayerId { get; private set; }
            public long Score { get; private set; }
            public void SetScore(long score) { Score = score; }
            public void AddScore(int score) { Score += score; }
        }

        private readonly Dictionary<uint, ScoreData> scores = new Dictionary<uint, ScoreData>();
        public ScoreManager(List<uint> playerIds) {
            foreach (uint id in playerIds) scores[id] = new ScoreData(id);
        }
        public Dictionary<uint, ScoreData> Scores { get { return scores; } }
        public long GetScore(uint playerId) { return scores[playerId].Score; }
        // Fills the list best first (ties keep the id order).
        public void GetSortedScores(List<ScoreData> sorted) {
            sorted.Clear();
            sorted.AddRange(scores.Values);
            sorted.Sort((a, b) => a.Score != b.Score ? b.Score.CompareTo(a.Score) : a.PlayerId.CompareTo(b.PlayerId));
        }
        // 0-based place in the sorted order (ties keep the id order), one player a place (one podium each).
        public int GetPosition(uint playerId) {
            var sorted = new List<ScoreData>();
            GetSortedScores(sorted);
            return sorted.FindIndex(sd => sd.PlayerId == playerId);
        }
    }

    public class SingleScoreManager {
        public long Score { get; private set; }
        public void AddScore(int score) { Score += score; }
    }
}
