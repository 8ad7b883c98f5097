/*
 * Sends the standings and the settings for the next jump from one peer to the others, so that
 * every peer builds the same next platform. The public constructor captures the scores and both
 * settings structs. writePacket writes a count, then each short id with its int score, then
 * gravity, wind and the width as an int, then the four jump floats. Receive reads the same fields
 * in the same order into an instance made by the private constructor, and Process hands them to
 * the multiplayer session. A field added on one side must be added at the same position on the
 * other side.
 */
using System;
using System.Collections.Generic;
using AvatAAAH.Logic.Stage;

namespace AvatAAAH.Logic.Mode.Multiplayer
{
    class PrepareNextJumpPacket : Packet
    {
        private List<KeyValuePair<short, int>> scores;
        private JumpManager.JumpSettings jumpSettings = new JumpManager.JumpSettings();
        private JumpManager.EnviromentSettings environment = new JumpManager.EnviromentSettings();

        /// <summary>
        /// Creates a packet.
        /// </summary>
        public PrepareNextJumpPacket(List<KeyValuePair<short, int>> scores, JumpManager.EnviromentSettings environment, JumpManager.JumpSettings jumpSettings) :
            base(NetworkPacketType.PrepareNextJump, Quasar.GameUtils.Network.SendDataOptions.ReliableInOrder)
        {
            // The list is copied, so later changes to the caller's list do not alter what gets
            // written.
            this.scores = new List<KeyValuePair<short, int>>(scores);
            this.environment = environment;
            this.jumpSettings = jumpSettings;
        }

        /// <summary>
        /// Receive uses this constructor. It starts with an empty list and fills every field
        /// afterwards from the reader.
        /// </summary>
        private PrepareNextJumpPacket()
            : base(NetworkPacketType.PrepareNextJump, Quasar.GameUtils.Network.SendDataOptions.ReliableInOrder)
        {
            this.scores = new List<KeyValuePair<short, int>>();
        }

        public JumpManager.JumpSettings Jump
        {
            get { return jumpSettings; }
        }

        public JumpManager.EnviromentSettings Environment
        {
            get { return environment; }
        }

        protected override void writePacket(Online multiplayer)
        {
            // The count goes first so that Receive knows how many id/score pairs follow. A count
            // of zero writes no pairs.
            multiplayer.PacketWriter.Write(scores.Count);
            for (int i = 0; i < scores.Count; i++)
            {
                KeyValuePair<short, int> pair = scores[i];
                multiplayer.PacketWriter.Write(pair.Key);
                multiplayer.PacketWriter.Write(pair.Value);
            }

            multiplayer.PacketWriter.Write(environment.Gravity);
            multiplayer.PacketWriter.Write(environment.Wind);
            // The width enum goes over the wire as an int, and Receive casts it back to
            // PlatformWidths.
            multiplayer.PacketWriter.Write((int)environment.Width);

            multiplayer.PacketWriter.Write(jumpSettings.XAdvance);
            multiplayer.PacketWriter.Write(jumpSettings.YAdvance);
            multiplayer.PacketWriter.Write(jumpSettings.Width);
            multiplayer.PacketWriter.Write(jumpSettings.RopeYAdvance);
        }

        /// <summary>
        /// Creates the received packet.
        /// </summary>
        /// <returns>The packet or null, if the packet is malformed.</returns>
        public static PrepareNextJumpPacket Receive(Online multiplayer)
        {
            PrepareNextJumpPacket packet = new PrepareNextJumpPacket();
            int count = multiplayer.PacketReader.ReadInt32();
            // The list is sized from the received count. Each pair is read as a short id followed
            // by an int score, matching the write order.
            packet.scores = new List<KeyValuePair<short, int>>(count);
            for (int i = 0; i < count; i++)
            {
                short id = multiplayer.PacketReader.ReadInt16();
                int score = multiplayer.PacketReader.ReadInt32();
                packet.scores.Add(new KeyValuePair<short, int>(id, score));
            }
            packet.environment.Gravity = multiplayer.PacketReader.ReadInt32();
            packet.environment.Wind = multiplayer.PacketReader.ReadInt32();
            packet.environment.Width = (JumpManager.PlatformWidths)multiplayer.PacketReader.ReadInt32();

            packet.jumpSettings.XAdvance = multiplayer.PacketReader.ReadSingle();
            packet.jumpSettings.YAdvance = multiplayer.PacketReader.ReadSingle();
            packet.jumpSettings.Width = multiplayer.PacketReader.ReadSingle();
            packet.jumpSettings.RopeYAdvance = multiplayer.PacketReader.ReadSingle();
            return packet;
        }

        /// <summary>
        /// Processes the packet.
        /// </summary>
        public override void Process(Online multiplayer)
        {
            // Both settings are structs, so the session receives copies of this packet's values.
            multiplayer.ReceivedPrepareNextJump(scores, environment, jumpSettings);
        }
    }
}
