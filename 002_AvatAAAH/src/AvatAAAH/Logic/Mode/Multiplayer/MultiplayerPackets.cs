/*
 * Network messages for multiplayer stages: a payload-free stage-cancel notice and a player's
 * jump-end report carrying id, position and land level. Each packet writes its fields in
 * writePacket, is rebuilt by a static Receive that reads them back in the same order, and acts in
 * Process.
 */
using Microsoft.Xna.Framework;
using AvatAAAH.Logic.Stage;
using Quasar.GameUtils.Network;

namespace AvatAAAH.Logic.Mode.Multiplayer
{
    class StageCancelPacket : Packet
    {
        public StageCancelPacket()
            : base(NetworkPacketType.StageCancel, SendDataOptions.InOrder)
        {
            
        }

        protected override void writePacket(Online online)
        {
            
        }

        public static StageCancelPacket Receive(INetworkGamer sender)
        {
            StageCancelPacket p = new StageCancelPacket();
            return p;
        }

        public override void Process(Online online)
        {
            online.ReceivedStageCancel();
        }
    }

    class PlayerEndedJumpPacket : Packet
    {
        /// <summary>
        /// One reused instance for sending and one for receiving. Each GetPacket or Receive call
        /// overwrites it, so a packet must be written or processed before the next call.
        /// </summary>
        static PlayerEndedJumpPacket sendPacket = new PlayerEndedJumpPacket();
        static PlayerEndedJumpPacket receivePacket = new PlayerEndedJumpPacket();

        public static PlayerEndedJumpPacket GetPacket(LocalPlayer player, LandLevels landLevel)
        {
            sendPacket.id = player.Selection.Id;
            sendPacket.position = player.Position;
            sendPacket.landLevel = landLevel;
            return sendPacket;
        }

        short id;
        Vector2 position;
        LandLevels landLevel;

        protected PlayerEndedJumpPacket()
            : base(NetworkPacketType.PlayerEndedJump, SendDataOptions.ReliableInOrder)
        {

        }

        /// <summary>
        /// Wire layout is an Int16 id, two floats, then an Int16 land level; Receive must read in
        /// exactly this order and width.
        /// </summary>
        protected override void writePacket(Online multiplayer)
        {
            multiplayer.PacketWriter.Write(id);
            multiplayer.PacketWriter.Write(position.X);
            multiplayer.PacketWriter.Write(position.Y);
            multiplayer.PacketWriter.Write((short)landLevel);
        }

        public static PlayerEndedJumpPacket Receive(Online multiplayer, INetworkGamer sender)
        {
            PlayerEndedJumpPacket p = receivePacket;
            p.id = multiplayer.PacketReader.ReadInt16();
            p.position.X = multiplayer.PacketReader.ReadSingle();
            p.position.Y = multiplayer.PacketReader.ReadSingle();
            p.landLevel = (LandLevels)multiplayer.PacketReader.ReadInt16();
            return p;
        }

        public override void Process(Online multiplayer)
        {
            NetworkPlayer np = multiplayer.GetPlayerFor(id) as NetworkPlayer;
            // Reports whose id does not resolve to a NetworkPlayer are dropped.
            if (np == null)
                return;

            np.EndedJump(position, landLevel);
        }
    }
}
