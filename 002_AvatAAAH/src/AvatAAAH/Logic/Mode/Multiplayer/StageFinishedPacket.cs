/*
 * Carries stage-end scores over the network as a reliable, in-order packet. The sender builds it
 * from a list of short keys and int scores, then writes a byte count followed by each pair.
 * Receive reads the same layout back, and Process hands the list to the online session.
 */
using Quasar.GameUtils.Network;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AvatAAAH.Logic.Mode.Multiplayer
{
    class StageFinishedPacket : Packet
    {
        List<KeyValuePair<short, int>> scores;

        public StageFinishedPacket(List<KeyValuePair<short, int>> scores)
            : this()
        {
            // Copying the list keeps later changes to the caller's list out of the packet.
            this.scores = new List<KeyValuePair<short, int>>(scores);
        }

        public StageFinishedPacket()
            : base(NetworkPacketType.StageFinished, SendDataOptions.ReliableInOrder)
        {
        }

        protected override void writePacket(Online multiplayer)
        {
            multiplayer.PacketWriter.Write((byte)scores.Count);
            foreach (var pair in scores)
            {
                multiplayer.PacketWriter.Write(pair.Key);
                multiplayer.PacketWriter.Write(pair.Value);
            }
        }

        public static StageFinishedPacket Receive(Online multiplayer, INetworkGamer sender)
        {
            var sfp = new StageFinishedPacket();

            // The count travels as one byte, so this layout carries at most 255 pairs; reads must
            // follow writePacket's order of Int16 then Int32.
            int count = multiplayer.PacketReader.ReadByte();
            sfp.scores = new List<KeyValuePair<short, int>>(count);
            for (int i = 0; i < count; ++i)
            {
                short key = multiplayer.PacketReader.ReadInt16();
                int value = multiplayer.PacketReader.ReadInt32();
                sfp.scores.Add(new KeyValuePair<short, int>(key, value));
            }

            return sfp;
        }

        public override void Process(Online multiplayer)
        {
            multiplayer.ReceivedStageFinish(scores);
        }
    }
}
