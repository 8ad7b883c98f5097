using Quasar.GameUtils.Network;

namespace AvatAAAH.Logic.Mode.Multiplayer
{
    /// <summary>
    /// Sent by each gamer of a client to the host once the stage is loaded.
    /// </summary>
    class StageLoadedPacket : Packet
    {
        private INetworkGamer sender;

        public StageLoadedPacket()
            : base(NetworkPacketType.StageLoaded, SendDataOptions.ReliableInOrder)
        {
        }

        /// <summary>
        /// No body; the type int alone signals the event. Receive takes the sender from the
        /// transport instead of from the data.
        /// </summary>
        protected override void writePacket(Online multiplayer)
        {
        }

        public static Packet Receive(INetworkGamer sender)
        {
            StageLoadedPacket p = new StageLoadedPacket();
            p.sender = sender;
            return p;
        }

        public override void Process(Online multiplayer)
        {
            multiplayer.addReadyPlayer(sender);
        }
    }
}
