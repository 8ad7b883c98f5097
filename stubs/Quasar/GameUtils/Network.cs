// Stand-in for the Quasar engine's network layer over Xbox LIVE / System Link (not served): an in-process
// network. Sessions live in a registry inside the process; each Session object is one "machine" (its own local
// gamers, its own view of every gamer, its own event queue). A test hosts with one Session object and joins with
// another. SendData queues bytes for every other gamer (or one recipient); events are queued to every Session
// object of the session and raised by its Update().
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Quasar.GameUtils.Game;
using Quasar.GameUtils.XBLIG.Network;

namespace Quasar.GameUtils.Network {
    [Flags]
    public enum SendDataOptions { Reliable = 1, InOrder = 2, ReliableInOrder = Reliable | InOrder }
    public enum SessionType { LAN, Online }
    public enum SessionState { Lobby, InProgress, Ended }
    public enum SessionJoinError { Unknown, GamerJoinFailed, SessionFull, SessionNotFound, SessionNotJoinable }
    public enum SessionEndReason { HostEndedSession, LocalPlayerLeft }

    public class GamerJoinedEventArgs : EventArgs {
        public GamerJoinedEventArgs(INetworkGamer gamer) { Gamer = gamer; }
        public INetworkGamer Gamer { get; private set; }
    }
    public class GamerLeftEventArgs : EventArgs {
        public GamerLeftEventArgs(INetworkGamer gamer) { Gamer = gamer; }
        public INetworkGamer Gamer { get; private set; }
    }
    public class GameStartedEventArgs : EventArgs { }
    public class GameEndedEventArgs : EventArgs { }
    public class HostChangedEventArgs : EventArgs {
        public HostChangedEventArgs(INetworkGamer oldHost, INetworkGamer newHost) { OldHost = oldHost; NewHost = newHost; }
        public INetworkGamer OldHost { get; private set; }
        public INetworkGamer NewHost { get; private set; }
    }
    public class SessionEndedEventArgs : EventArgs {
        public SessionEndedEventArgs(SessionEndReason reason) { EndReason = reason; }
        public SessionEndReason EndReason { get; private set; }
    }
    public class InviteAcceptedArgs : EventArgs {
        public InviteAcceptedArgs(ISignedInGamer gamer) { Gamer = gamer; }
        public ISignedInGamer Gamer { get; private set; }
    }

    public class NetworkSessionJoinException : Exception {
        public NetworkSessionJoinException(SessionJoinError error) : base("Join failed: " + error) { JoinError = error; }
        public SessionJoinError JoinError { get; private set; }
    }

    public interface IPacketWriter {
        void Write(int value);
        void Write(short value);
        void Write(float value);
        void Write(byte value);
    }
    public interface IPacketReader {
        int ReadInt32();
        short ReadInt16();
        float ReadSingle();
        byte ReadByte();
    }

    public class PacketWriter : IPacketWriter {
        private readonly MemoryStream stream = new MemoryStream();
        private readonly BinaryWriter writer;
        public PacketWriter() { writer = new BinaryWriter(stream); }
        public void Write(int value) { writer.Write(value); }
        public void Write(short value) { writer.Write(value); }
        public void Write(float value) { writer.Write(value); }
        public void Write(byte value) { writer.Write(value); }
        // Hands out the written bytes and empties the writer (as SendData does).
        public byte[] TakeData() {
            writer.Flush();
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }

    public class PacketReader : IPacketReader {
        private BinaryReader reader = new BinaryReader(new MemoryStream(new byte[0]));
        public void SetData(byte[] data) { reader = new BinaryReader(new MemoryStream(data)); }
        public int ReadInt32() { return reader.ReadInt32(); }
        public short ReadInt16() { return reader.ReadInt16(); }
        public float ReadSingle() { return reader.ReadSingle(); }
        public byte ReadByte() { return reader.ReadByte(); }
    }

    public interface INetworkGamer : IGamer {
        byte Id { get; }
        bool IsLocal { get; }
        bool IsHost { get; }
        bool IsReady { get; }
        IGamer Gamer { get; }
        Session Session { get; }
        object Tag { get; set; }
    }

    public interface ILocalNetworkGamer : INetworkGamer {
        new bool IsReady { get; set; }
        bool IsDataAvailable { get; }
        ISignedInGamer SignedInGamer { get; }
        void SendData(IPacketWriter data, SendDataOptions options);
        void SendData(IPacketWriter data, SendDataOptions options, INetworkGamer recipient);
        int ReceiveData(IPacketReader data, out INetworkGamer sender);
        void SendPartyInvites();
    }

    public class SessionProperties {
        private readonly Dictionary<int, int> values = new Dictionary<int, int>();
        public int? this[int index] {
            get { int v; return values.TryGetValue(index, out v) ? v : (int?)null; }
            set { if (value.HasValue) values[index] = value.Value; else values.Remove(index); }
        }
        // True when every value set here has the same value in `other`.
        public bool Matches(SessionProperties other) {
            return other == null || other.values.All(kv => this[kv.Key] == kv.Value);
        }
    }

    public interface IAvailableSession {
        string HostGamertag { get; }
        int CurrentGamerCount { get; }
        int OpenPublicGamerSlots { get; }
        int OpenPrivateGamerSlots { get; }
        bool IsAverageRoundtripTimeAvailable { get; }
        TimeSpan AverageRoundtripTime { get; }
    }

    public interface IAvailableSessionCollection {
        IEnumerable<IAvailableSession> Sessions { get; }
    }

    // The session service. Instance is the XBLIG (in-process) one unless Init set another.
    public abstract class NetworkInterface {
        private static NetworkInterface instance;
        private static event EventHandler<InviteAcceptedArgs> inviteAccepted;
        public static NetworkInterface Instance {
            get { return instance ?? (instance = new XBLIGNetworkInterface()); }
            protected set { instance = value; }
        }

        private static bool inviteHooked;

        public void RegisterInviteAccepted(EventHandler<InviteAcceptedArgs> handler) {
            if (!inviteHooked) Quasar.Input.GamepadCommands.OnInvite += RaiseInviteAccepted;
            inviteHooked = true;
            inviteAccepted += handler;
        }
        // An accepted invite for a signed-in player (raised by the gamepad stand-in's "Invite" command).
        public static void RaiseInviteAccepted(PlayerIndex playerIndex) {
            if (inviteAccepted != null) inviteAccepted(Instance, new InviteAcceptedArgs(PlatformInterface.Instance.GetGamer(playerIndex)));
        }

        public SessionProperties CreateSessionProperties() { return new SessionProperties(); }
        public abstract Session Create(SessionType type, List<ISignedInGamer> gamers, int maxGamers, int privateGamerSlots, SessionProperties properties);
        public abstract IAvailableSessionCollection Find(SessionType type, List<ISignedInGamer> gamers, SessionProperties properties);
        public abstract Session Join(IAvailableSession session);
        public abstract Session JoinByAddress(List<ISignedInGamer> gamers, string address);
        public abstract Session JoinInvited(List<ISignedInGamer> gamers);
    }

    // A hosted session shared by all its Session objects (one per machine).
    internal class SessionHub {
        internal class GamerRecord {
            public byte Id;
            public string Gamertag;
            public Session Owner;
            public ISignedInGamer SignedInGamer;
            public bool IsReady;
        }

        private static int sessionCount;
        public readonly string Address = "session" + (++sessionCount);
        public SessionType Type;
        public int MaxGamers, PrivateSlots;
        public SessionProperties Properties;
        public SessionState State = SessionState.Lobby;
        public bool AllowHostMigration, AllowJoinInProgress;
        public readonly List<GamerRecord> Gamers = new List<GamerRecord>();
        public readonly List<Session> Endpoints = new List<Session>();
        public GamerRecord Host;
        private int nextId = 1;

        public int OpenPublicSlots { get { return Math.Max(0, MaxGamers - PrivateSlots - Gamers.Count); } }
        public int OpenSlots { get { return Math.Max(0, MaxGamers - Gamers.Count); } }

        public Session AddEndpoint(List<ISignedInGamer> gamers) {
            var session = new Session(this);
            Endpoints.Add(session);
            foreach (GamerRecord r in Gamers) session.Enqueue(s => s.RaiseGamerJoined(r));
            foreach (ISignedInGamer g in gamers) {
                var r = new GamerRecord { Id = (byte)nextId++, Gamertag = g.Gamertag, Owner = session, SignedInGamer = g };
                Gamers.Add(r);
                if (Host == null) Host = r;
                foreach (Session e in Endpoints) e.Enqueue(s => s.RaiseGamerJoined(r));
            }
            return session;
        }
    }

    // One machine's side of a network session.
    public class Session : IDisposable {
        private readonly SessionHub hub;
        private readonly Dictionary<byte, XBLIGNetworkGamer> views = new Dictionary<byte, XBLIGNetworkGamer>();
        private readonly List<Action<Session>> events = new List<Action<Session>>();
        private bool ended;

        internal Session(SessionHub hub) { this.hub = hub; }

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<GameStartedEventArgs> GameStarted;
        public event EventHandler<GameEndedEventArgs> GameEnded;
        public event EventHandler<HostChangedEventArgs> HostChanged;
        public event EventHandler<SessionEndedEventArgs> SessionEnded;

        public string Address { get { return hub.Address; } }
        public SessionProperties SessionProperties { get { return hub.Properties; } }
        public SessionState SessionState { get { return ended ? SessionState.Ended : hub.State; } }
        public bool IsDisposed { get; private set; }
        public bool AllowHostMigration { get { return hub.AllowHostMigration; } set { hub.AllowHostMigration = value; } }
        public bool AllowJoinInProgress { get { return hub.AllowJoinInProgress; } set { hub.AllowJoinInProgress = value; } }

        private IEnumerable<SessionHub.GamerRecord> Members { get { return ended ? Enumerable.Empty<SessionHub.GamerRecord>() : hub.Gamers; } }
        private List<SessionHub.GamerRecord> Locals { get { return Members.Where(r => r.Owner == this).ToList(); } }

        public int AllGamersCount { get { return Members.Count(); } }
        public int LocalGamersCount { get { return Locals.Count; } }
        public INetworkGamer GetGamer(int index) { return View(Members.ElementAt(index)); }
        public ILocalNetworkGamer GetLocalGamer(int index) { return View(Locals[index]); }
        public INetworkGamer FindGamerById(byte id) {
            SessionHub.GamerRecord r = Members.FirstOrDefault(g => g.Id == id);
            return r == null ? null : View(r);
        }
        public INetworkGamer Host { get { return ended || hub.Host == null ? null : View(hub.Host); } }
        public bool IsHost { get { return !ended && hub.Host != null && hub.Host.Owner == this; } }
        public bool IsEveryoneReady { get { return Members.All(r => r.IsReady); } }

        public IPacketReader CreatePacketReader() { return new PacketReader(); }
        public IPacketWriter CreatePacketWriter() { return new PacketWriter(); }

        // Lobby -> InProgress; GameStarted reaches every Session object.
        public void StartGame() {
            if (ended || hub.State != SessionState.Lobby) return;
            hub.State = SessionState.InProgress;
            Broadcast(s => { if (s.GameStarted != null) s.GameStarted(s, new GameStartedEventArgs()); });
        }
        // InProgress -> Lobby, ready flags cleared; GameEnded reaches every Session object.
        public void EndGame() {
            if (ended || hub.State != SessionState.InProgress) return;
            hub.State = SessionState.Lobby;
            foreach (SessionHub.GamerRecord r in hub.Gamers) r.IsReady = false;
            Broadcast(s => { if (s.GameEnded != null) s.GameEnded(s, new GameEndedEventArgs()); });
        }

        // Raises the queued events.
        public void Update() {
            while (events.Count > 0 && !IsDisposed) {
                Action<Session> e = events[0];
                events.RemoveAt(0);
                e(this);
            }
        }

        // Leaves: this machine's gamers leave the others; the host moves on (host migration) or the session ends.
        public void Dispose() {
            if (IsDisposed) return;
            IsDisposed = true;
            events.Clear();
            if (ended) return;
            ended = true;
            hub.Endpoints.Remove(this);
            List<SessionHub.GamerRecord> leaving = hub.Gamers.Where(r => r.Owner == this).ToList();
            bool hostLeft = leaving.Contains(hub.Host);
            foreach (SessionHub.GamerRecord r in leaving) {
                hub.Gamers.Remove(r);
                foreach (Session e in hub.Endpoints) e.Enqueue(s => { if (s.GamerLeft != null) s.GamerLeft(s, new GamerLeftEventArgs(s.View(r))); });
            }
            if (hub.Gamers.Count == 0) {
                Registry.Remove(hub);
            } else if (hostLeft) {
                if (hub.AllowHostMigration) {
                    SessionHub.GamerRecord old = hub.Host;
                    hub.Host = hub.Gamers[0];
                    foreach (Session e in hub.Endpoints)
                        e.Enqueue(s => { if (s.HostChanged != null) s.HostChanged(s, new HostChangedEventArgs(s.View(old), s.View(hub.Host))); });
                } else {
                    Registry.Remove(hub);
                    foreach (Session e in hub.Endpoints.ToList()) {
                        e.ended = true;
                        e.Enqueue(s => { if (s.SessionEnded != null) s.SessionEnded(s, new SessionEndedEventArgs(SessionEndReason.HostEndedSession)); });
                    }
                }
            }
        }

        internal static readonly List<SessionHub> Registry = new List<SessionHub>();

        internal void Enqueue(Action<Session> e) { events.Add(e); }
        private void Broadcast(Action<Session> e) { foreach (Session s in hub.Endpoints) s.Enqueue(e); }
        internal void RaiseGamerJoined(SessionHub.GamerRecord r) {
            if (GamerJoined != null) GamerJoined(this, new GamerJoinedEventArgs(View(r)));
        }

        internal XBLIGNetworkGamer View(SessionHub.GamerRecord r) {
            XBLIGNetworkGamer v;
            if (!views.TryGetValue(r.Id, out v)) views[r.Id] = v = new XBLIGNetworkGamer(this, r);
            return v;
        }
        internal SessionHub.GamerRecord Record(byte id) { return hub.Gamers.FirstOrDefault(g => g.Id == id); }
        internal IEnumerable<SessionHub.GamerRecord> OtherRecords(SessionHub.GamerRecord self) {
            return Members.Where(r => r != self).ToList();
        }
        internal bool IsHostRecord(SessionHub.GamerRecord r) { return !ended && hub.Host == r; }
        internal bool IsLive { get { return !ended; } }
    }
}

namespace Quasar.GameUtils.XBLIG.Network {
    using Quasar.GameUtils.Network;
    using Quasar.GameUtils.XBLIG.Game;

    // A gamer as seen from one Session object (IsLocal: it belongs to that Session object).
    public class XBLIGNetworkGamer : ILocalNetworkGamer {
        private class Packet { public byte[] Data; public XBLIGNetworkGamer Sender; }
        private readonly Session session;
        internal readonly SessionHub.GamerRecord Record;
        private readonly Queue<Packet> inbox = new Queue<Packet>();

        internal XBLIGNetworkGamer(Session session, SessionHub.GamerRecord record) {
            this.session = session;
            Record = record;
        }

        public byte Id { get { return Record.Id; } }
        public string Gamertag { get { return Record.Gamertag; } }
        public IGamer Gamer { get { return this; } }
        public Session Session { get { return session; } }
        public object Tag { get; set; }
        public bool IsLocal { get { return Record.Owner == session; } }
        public bool IsHost { get { return session.IsHostRecord(Record); } }
        public bool IsReady {
            get { return Record.IsReady; }
            set { if (IsLocal) Record.IsReady = value; }
        }
        public ISignedInGamer SignedInGamer { get { return IsLocal ? Record.SignedInGamer : null; } }
        public bool IsDataAvailable { get { return inbox.Count > 0; } }

        /// <summary>
        /// options is ignored: every packet arrives, in send order. With XNA's
        /// SendDataOptions.None, packets may be lost or reordered.
        /// </summary>
        public void SendData(IPacketWriter data, SendDataOptions options) {
            byte[] bytes = ((PacketWriter)data).TakeData();
            if (!IsLocal || !session.IsLive) return;
            foreach (SessionHub.GamerRecord r in session.OtherRecords(Record)) Deliver(bytes, r);
        }
        public void SendData(IPacketWriter data, SendDataOptions options, INetworkGamer recipient) {
            byte[] bytes = ((PacketWriter)data).TakeData();
            if (!IsLocal || !session.IsLive) return;
            SessionHub.GamerRecord r = session.Record(recipient.Id);
            if (r != null) Deliver(bytes, r);
        }
        /// <summary>
        /// Packets land in the recipient's inbox at once, while XNA only moves sent data during
        /// NetworkSession.Update. Here a packet can therefore be read before either side updates.
        /// </summary>
        private void Deliver(byte[] bytes, SessionHub.GamerRecord to) {
            XBLIGNetworkGamer target = to.Owner.View(to);
            target.inbox.Enqueue(new Packet { Data = bytes, Sender = to.Owner.View(Record) });
        }

        // Loads the next packet into the reader; returns its length.
        public int ReceiveData(IPacketReader data, out INetworkGamer sender) {
            Packet p = inbox.Dequeue();
            ((PacketReader)data).SetData(p.Data);
            sender = p.Sender;
            return p.Data.Length;
        }
        /// <summary>
        /// Empty in this stub, whereas XNA's LocalNetworkGamer.SendPartyInvites sends invites to
        /// the gamer's party.
        /// </summary>
        public void SendPartyInvites() { }
        public override string ToString() { return Gamertag; }
    }

    // The in-process session registry (see Quasar.GameUtils.Network.Session).
    public class XBLIGNetworkInterface : NetworkInterface {
        private class AvailableSession : IAvailableSession {
            public SessionHub Hub;
            public List<ISignedInGamer> Gamers;
            public string HostGamertag { get { return Hub.Host != null ? Hub.Host.Gamertag : ""; } }
            public int CurrentGamerCount { get { return Hub.Gamers.Count; } }
            public int OpenPublicGamerSlots { get { return Hub.OpenPublicSlots; } }
            public int OpenPrivateGamerSlots { get { return Math.Min(Hub.PrivateSlots, Hub.OpenSlots); } }
            /// <summary>
            /// Always reported as available and zero, whereas XNA's QualityOfService measures the
            /// round trip and reports it unavailable until the measurement completes.
            /// </summary>
            public bool IsAverageRoundtripTimeAvailable { get { return true; } }
            public TimeSpan AverageRoundtripTime { get { return TimeSpan.Zero; } }
        }
        private class AvailableSessionCollection : IAvailableSessionCollection {
            public List<IAvailableSession> List;
            public IEnumerable<IAvailableSession> Sessions { get { return List; } }
        }

        public static void Init(XNAGame game) { Instance = new XBLIGNetworkInterface(); }

        public override Session Create(SessionType type, List<ISignedInGamer> gamers, int maxGamers, int privateGamerSlots, SessionProperties properties) {
            var hub = new SessionHub { Type = type, MaxGamers = maxGamers, PrivateSlots = privateGamerSlots, Properties = properties ?? new SessionProperties() };
            Session.Registry.Add(hub);
            return hub.AddEndpoint(gamers);
        }

        // The open sessions of that type whose properties match.
        public override IAvailableSessionCollection Find(SessionType type, List<ISignedInGamer> gamers, SessionProperties properties) {
            var list = new List<IAvailableSession>();
            foreach (SessionHub hub in Session.Registry)
                if (hub.Type == type && hub.Properties.Matches(properties)) list.Add(new AvailableSession { Hub = hub, Gamers = gamers });
            return new AvailableSessionCollection { List = list };
        }

        public override Session Join(IAvailableSession session) {
            var a = (AvailableSession)session;
            return JoinHub(Session.Registry.Contains(a.Hub) ? a.Hub : null, a.Gamers, true);
        }
        public override Session JoinByAddress(List<ISignedInGamer> gamers, string address) {
            return JoinHub(Session.Registry.FirstOrDefault(h => h.Address == address), gamers, false);
        }
        // Joins the newest open session.
        public override Session JoinInvited(List<ISignedInGamer> gamers) {
            // No invite is consulted: the most recently registered hub is tried, whereas XNA's
            // NetworkSession.JoinInvited joins the session named by the accepted invite.
            return JoinHub(Session.Registry.LastOrDefault(), gamers, false);
        }

        private static Session JoinHub(SessionHub hub, List<ISignedInGamer> gamers, bool publicSlots) {
            if (hub == null) throw new NetworkSessionJoinException(SessionJoinError.SessionNotFound);
            if (hub.State == SessionState.InProgress && !hub.AllowJoinInProgress) throw new NetworkSessionJoinException(SessionJoinError.SessionNotJoinable);
            if (gamers.Count > (publicSlots ? hub.OpenPublicSlots : hub.OpenSlots)) throw new NetworkSessionJoinException(SessionJoinError.SessionFull);
            return hub.AddEndpoint(gamers);
        }
    }
}
