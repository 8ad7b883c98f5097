// Stand-in for the Quasar engine's high-score services (not served): local high-score table kept in storage
// (the Xbox LIVE peer-to-peer score sharing is not rebuilt: Enabled is kept, nothing is sent).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;

namespace Quasar.GameUtils.Scores {
    public enum ScorePeriod { AllTime }

    public abstract class Highscore {
        // False: higher scores are better.
        public static bool ReverseOrder { get; set; }
        protected Highscore() { }
        protected Highscore(string gamertag, DateTime when, bool isLocal) {
            Gamer = gamertag;
            When = when;
            IsLocal = isLocal;
        }
        public string Gamer { get; protected set; }
        public DateTime When { get; protected set; }
        public bool IsLocal { get; protected set; }
        public bool CompareGamer(string gamertag) { return string.Equals(Gamer, gamertag, StringComparison.OrdinalIgnoreCase); }
        // Last tie-break: the older entry ranks first.
        public int CompareTo(Highscore other) { return other == null ? -1 : When.CompareTo(other.When); }
        public bool Equals(Highscore other) { return other != null && Gamer == other.Gamer && When == other.When; }
    }

    // The score table of a game (entries best first).
    public abstract class HighscoreManager<T> where T : Highscore {
        public abstract List<T> Highscores { get; }
        public abstract List<T> AggregateHighscores(ScorePeriod period);
    }

    // Orders, prunes and searches the entries of a score manager.
    public class ScoreOrganizer<T> where T : Highscore {
        public enum SearchMode { Local, Player }

        public HighscoreManager<T> ScoreManager { get; internal set; }

        public virtual int MaxEntryCount(ScorePeriod period) { return 100; }
        public virtual void NotifyScores(PlayerIndex who) { }

        // Keeps the best MaxEntryCount entries (the list is sorted best first).
        public virtual void CheckPrune(List<T> scores, ScorePeriod period, bool isAggregate) {
            int max = MaxEntryCount(period);
            if (scores.Count > max) scores.RemoveRange(max, scores.Count - max);
        }

        protected virtual int GetHighscores(List<T> space, SearchMode searchMode, PlayerIndex playerIndex, ScorePeriod period) {
            space.Clear();
            string name = Quasar.GameUtils.Player.Player.GetPlayerName(playerIndex);
            foreach (T h in ScoreManager.Highscores) {
                if (searchMode == SearchMode.Local && !h.IsLocal) continue;
                if (searchMode == SearchMode.Player && !h.CompareGamer(name)) continue;
                if (InPeriod(h, period)) space.Add(h);
            }
            return space.Count;
        }

        // The best entry of the player `who` and its 0-based position in the table.
        public T BestEntry(PlayerIndex who, ScorePeriod period, bool aggregate, out uint position) {
            string name = Quasar.GameUtils.Player.Player.GetPlayerName(who);
            List<T> list = aggregate ? ScoreManager.AggregateHighscores(period) : ScoreManager.Highscores;
            position = 0;
            foreach (T h in list) {
                if (!InPeriod(h, period)) continue;
                if (h.CompareGamer(name)) return h;
                position++;
            }
            return null;
        }

        internal static bool InPeriod(Highscore h, ScorePeriod period) {
            return period == ScorePeriod.AllTime || h.When >= DateTime.Now.AddDays(-7);
        }
    }
}

namespace Quasar.GameUtils.XBLIG.Scores {
    using Quasar.GameUtils.Scores;
    using Quasar.GameUtils.Storage;

    public abstract class XBLIGHighscore : Highscore {
        protected XBLIGHighscore() { }
        protected XBLIGHighscore(string gamertag, DateTime when, bool isLocal) : base(gamertag, when, isLocal) { }

        // Text form "gamer;ticks;<game fields>" (how entries were shared between consoles).
        protected virtual void DoEncode(StringBuilder sb) {
            sb.Append(Gamer);
            sb.Append(';');
            sb.Append(When.Ticks);
        }
        protected virtual bool DoDecode(string[] data) {
            long ticks;
            if (data.Length < 2 || !long.TryParse(data[1], out ticks)) return false;
            Gamer = data[0];
            When = new DateTime(ticks);
            IsLocal = false;
            return true;
        }

        public abstract long CheckSum { get; }

        public virtual void Write(BinaryWriter wr) {
            wr.Write(Gamer ?? "");
            wr.Write(When.Ticks);
            wr.Write(IsLocal);
        }
        public virtual bool Read(BinaryReader rd) {
            Gamer = rd.ReadString();
            When = new DateTime(rd.ReadInt64());
            IsLocal = rd.ReadBoolean();
            return true;
        }
    }

    // Keeps the score table and saves it to "Highscores.dat" in storage (a count, then each entry's Write()
    // followed by its CheckSum).
    public class XBLIGScoreManager<T> : HighscoreManager<T> where T : XBLIGHighscore, new() {
        public const string FileName = "Highscores.dat";
        private readonly List<T> scores = new List<T>();
        private readonly List<T> aggregate = new List<T>();
        private readonly ScoreOrganizer<T> organizer;
        private bool dirty;

        protected XBLIGScoreManager(KeyValuePair<int, int> key, ScoreOrganizer<T> organizer) {
            Key = key;
            this.organizer = organizer;
            organizer.ScoreManager = this;
            Load();
        }

        public KeyValuePair<int, int> Key { get; private set; }
        public ScoreOrganizer<T> ScoreOrganizer { get { return organizer; } }
        // Peer-to-peer sharing switch (kept; nothing is shared here).
        public bool Enabled { get; set; }
        public override List<T> Highscores { get { return scores; } }

        public void SetNewScore(T score) {
            scores.Add(score);
            scores.Sort();
            organizer.CheckPrune(scores, ScorePeriod.AllTime, false);
            dirty = true;
            for (PlayerIndex p = PlayerIndex.One; p <= PlayerIndex.Four; p++)
                if (score.IsLocal && score.CompareGamer(Quasar.GameUtils.Player.Player.GetPlayerName(p))) organizer.NotifyScores(p);
        }

        // Entries best first, pruned by the organizer as an aggregate (e.g. one per gamer). The list is reused.
        public override List<T> AggregateHighscores(ScorePeriod period) {
            aggregate.Clear();
            foreach (T h in scores) if (ScoreOrganizer<T>.InPeriod(h, period)) aggregate.Add(h);
            organizer.CheckPrune(aggregate, period, true);
            return aggregate;
        }

        // Saves new scores when storage allows it (not while a stage runs).
        public virtual void Update() {
            if (dirty && StorageManager.Instance.SaveEnabled) Save();
        }

        public void Save() {
            using (Stream s = StorageManager.Instance.OpenWrite(FileName))
            using (var wr = new BinaryWriter(s)) {
                wr.Write(scores.Count);
                foreach (T h in scores) {
                    h.Write(wr);
                    wr.Write(h.CheckSum);
                }
            }
            dirty = false;
        }

        public void Load() {
            scores.Clear();
            using (Stream s = StorageManager.Instance.OpenRead(FileName)) {
                if (s == null) return;
                try {
                    using (var rd = new BinaryReader(s)) {
                        int count = rd.ReadInt32();
                        for (int i = 0; i < count; i++) {
                            T h = new T();
                            bool ok = h.Read(rd);
                            rd.ReadInt64(); // the CheckSum: not compared (string hash codes differ between processes)
                            if (ok) scores.Add(h);
                        }
                    }
                } catch (EndOfStreamException) { }
            }
            scores.Sort();
        }
    }

    // Debug view of the score table (not available in this build: ReadyToUse is false).
    public class XBLIGDebugScoreSection<T> : Quasar.GameUtils.Sections.GameSection where T : XBLIGHighscore, new() {
        public static bool ReadyToUse { get { return false; } }
        public XBLIGDebugScoreSection(XBLIGScoreManager<T> scoreManager) : base(-1) { }
    }
}
