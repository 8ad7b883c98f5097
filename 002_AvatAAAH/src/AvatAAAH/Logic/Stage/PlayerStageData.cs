/*
 * Holds one player's stage score and a value-type snapshot used to move it over the network.
 * GetSnapshot copies the score out, WritePacket and ReadPacket serialize that one int, and
 * UpdateData overwrites the local score from a received snapshot.
 */
using AvatAAAH.Logic.Mode;
using Quasar.Global;
using Quasar.GameUtils.Logic.Mode;
using Quasar.Language;
using Quasar.GameUtils.Network;

namespace AvatAAAH.Logic.Stage
{
    internal struct PlayerStageDataSnapshot
    {
        public int score;

        public void WritePacket(IPacketWriter writer)
        {
            writer.Write(score);
        }

        /// <summary>
        /// Read order and types must mirror WritePacket.
        /// </summary>
        public void ReadPacket(IPacketReader reader)
        {
            score = reader.ReadInt32();
        }
    }

    class PlayerStageData
    {
        int score;
		
		public int Score
		{
			get
			{
				return score;
			}
		}

        public PlayerStageDataSnapshot GetSnapshot()
        {
            PlayerStageDataSnapshot snapShot = new PlayerStageDataSnapshot();
            snapShot.score = score;
            return snapShot;
        }

        public void UpdateData (Stage stage, ref PlayerStageDataSnapshot snapshot)
        {
            // Replaces the score outright rather than merging, so the latest snapshot applied
            // wins.
            score = snapshot.score;
        }
    }
}
