/*
 * Network message that starts a stage on peers with a shared random seed, sent reliable and in
 * order. The sender builds it with the seed, and writePacket serializes that single int. On the
 * receiving side, Receive reads the int into a packet made with the private constructor, and
 * Process hands the seed to StartStage.
 */
using Quasar.GameUtils.Logic.Mode;
using Quasar.GameUtils.Network;

namespace AvatAAAH.Logic.Mode.Multiplayer
{
    class StageStartPacket : Packet
    {
        int randSeed;

        public StageStartPacket(int randSeed)
            : base(NetworkPacketType.StageStart, SendDataOptions.ReliableInOrder)
        {
            this.randSeed = randSeed;
        }

        private StageStartPacket()
            : base(NetworkPacketType.StageStart, SendDataOptions.ReliableInOrder)
        {}

        protected override void writePacket(Online multiplayer)
        {
            multiplayer.PacketWriter.Write (randSeed);
        }

        public static StageStartPacket Receive(Online multiplayer, INetworkGamer sender)
        {
            StageStartPacket p = new StageStartPacket();
            
            // Must read exactly what writePacket wrote, in the same order and type.
            p.randSeed = multiplayer.PacketReader.ReadInt32();
            
            return p;
        }

        public override void Process(Online multiplayer)
        {
            multiplayer.StartStage(randSeed);
        }
    }
}
