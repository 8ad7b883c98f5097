using System;

using Microsoft.Xna.Framework.GamerServices;
using Quasar.GameUtils.Network;

namespace AvatAAAH.Logic.Mode.Multiplayer
{
    /// <summary>
    /// Base class for packets.
    /// </summary>
    /// <remarks>
    /// Keep in mind: deriving packets have to override the writePacket() method, which writes
    /// the data of the respective packet.
    /// </remarks>
    abstract class Packet
    {
        #region Private fields

        private NetworkPacketType packetType;
        private SendDataOptions sendDataOptions;

        #endregion // Private fields

        #region Auxiliary methods

        /// <summary>
        /// Send writes the packet type as an int before calling this, so this writes only the body.
        /// Its field order and types must match the derived class's Receive exactly.
        /// </summary>
        protected abstract void writePacket(Online multiplayer);
        public abstract void Process(Online multiplayer);

        #endregion // Auxiliary methods

        /// <summary>
        /// Type of this packet.
        /// </summary>
        public NetworkPacketType PacketType { get { return packetType; } }



        /// <summary>
        /// Creates a new packet, calling by derived classes.
        /// </summary>
        /// <param name="packetType">Type of this packet.</param>
        /// <param name="sendDataOptions">Options to use with SendData.</param>
        protected Packet(NetworkPacketType packetType, SendDataOptions sendDataOptions)
        {
            this.packetType = packetType;
            this.sendDataOptions = sendDataOptions;
        }



        /// <summary>
        /// Options to use with SendData.
        /// </summary>
        public SendDataOptions SendOptions
        {
            get { return sendDataOptions; }
        }



        /// <summary>
        /// Sends this packet over the network to a single other player.
        /// </summary>
        /// <param name="multiplayer">The multiplayer instance.</param>
        /// <param name="gamer">Local gamer sending the data.</param>
        /// <param name="recipient">Client to send to.</param>
        public void Send(Online multiplayer, ILocalNetworkGamer gamer, INetworkGamer recipient)
        {
            // The type goes first because Receive reads it with ReadInt32 before choosing a
            // reader. Changing its width or position breaks every packet type at once.
            multiplayer.PacketWriter.Write((int)PacketType);
            writePacket(multiplayer);
            try
            {
                gamer.SendData(multiplayer.PacketWriter, SendOptions, recipient);
            }
            catch (Exception)
            {
                // Do nothing here, the packet has just got lost somehow.
            }
        }

        /// <summary>
        /// Sends this packet over the network to all other players.
        /// </summary>
        /// <param name="multiplayer">The multiplayer instance.</param>
        /// <param name="gamer">Local gamer sending the data.</param>
        public void Send(Online multiplayer, ILocalNetworkGamer gamer)
        {
            // Same layout as the single-recipient overload: the type int, then the body from
            // writePacket.
            multiplayer.PacketWriter.Write((int)PacketType);
            writePacket(multiplayer);
            // This overload has no try/catch, so an exception from SendData reaches the caller.
            gamer.SendData(multiplayer.PacketWriter, SendOptions);
        }

        /// <summary>
        /// Receives and raises a packet correspondingly.
        /// </summary>
        /// <param name="g">Local gamer who receives the packet.</param>
        static public Packet Receive(Online multiplayer, ILocalNetworkGamer g)
        {
            INetworkGamer sender;
            // ReceiveData fills PacketReader. Every later read consumes it in the order the
            // sender's writePacket wrote.
            g.ReceiveData(multiplayer.PacketReader, out sender);

            // The constant is the first value in the packet.
            NetworkPacketType packetType = (NetworkPacketType)multiplayer.PacketReader.ReadInt32();

            // Restrict senders, esp. local ones, for a packet type, if the packet is not supported to originate
            // from a local gamer.
            if (sender.IsLocal && !AllowLocalSenders(packetType)) return null;

            // Reject duplicate senders, where only one of them is allowed to send such a packet.
            if (!AllowMultipleNotifications(packetType) && multiplayer.GetLocalGamer(0) != g) return null;

            // Receive packet type correspondingly.
            switch (packetType)
            {
                // Each reader must consume exactly the fields its writePacket emitted. The last
                // two readers are not given the sender.
                case NetworkPacketType.StageLoaded:
                    return StageLoadedPacket.Receive(sender);
                case NetworkPacketType.StageStart:
                    return StageStartPacket.Receive(multiplayer, sender);
                case NetworkPacketType.StageFinished:
                    return StageFinishedPacket.Receive(multiplayer, sender);
                case NetworkPacketType.StageCancel:
                    return StageCancelPacket.Receive(sender);

                case NetworkPacketType.PlayerJump:
                    return PlayerJumpPacket.Receive(multiplayer, sender);
                case NetworkPacketType.PlayerAirUpdate:
                    return PlayerAirUpdatePacket.Receive(multiplayer, sender);
                case NetworkPacketType.PlayerEndedJump:
                    return PlayerEndedJumpPacket.Receive(multiplayer, sender);

                case NetworkPacketType.RepeatJump:
                    return RepeatJumpPacket.Receive(multiplayer);
                case NetworkPacketType.PrepareNextJump:
                    return PrepareNextJumpPacket.Receive(multiplayer);
                // An unknown type yields null and leaves the body unread, so callers must handle a
                // null packet.
                default: return null;
            }
        }

        /// <summary>
        /// Tells, if packets of the specified type may be originated from a local gamer.
        /// </summary>
        /// <param name="type">Packet type.</param>
        /// <returns>True, if local origination is allowed, false otherwise.</returns>
        static public Boolean AllowLocalSenders(NetworkPacketType type)
        {
            // Receive drops a packet from a local sender whenever this returns false for its type.
            switch (type)
            {
                case NetworkPacketType.StageStart:
                case NetworkPacketType.StageLoaded:
                case NetworkPacketType.StageFinished:
                    return false;
                default: return false;
            }
        }

        /// <summary>
        /// Tells, if multiple packets of the same type for the same gamer are allowed.
        /// </summary>
        /// <param name="type">Packet type.</param>
        /// <returns>True, if multiple notifications are allowed, false otherwise.</returns>
        static public Boolean AllowMultipleNotifications(NetworkPacketType type)
        {
            // When this returns false, Receive accepts the packet only on local gamer 0. Several
            // local gamers on one machine therefore process it once.
            switch (type)
            {
                case NetworkPacketType.StageStart:
                case NetworkPacketType.StageLoaded:
                case NetworkPacketType.StageFinished:
                    return false;
                default: return false;
            }
        }
    }
}
