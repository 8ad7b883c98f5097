/*
 * A network packet that carries no data and is sent reliably and in order. Receive builds an empty
 * packet, and Process tells the Online object that a repeat jump arrived.
 */
using Quasar.GameUtils.Network;

namespace AvatAAAH.Logic.Mode.Multiplayer {
    class RepeatJumpPacket: Packet {
        public RepeatJumpPacket():base(NetworkPacketType.RepeatJump,SendDataOptions.Reliable|SendDataOptions.InOrder) {
        }

        protected override void writePacket(Online multiplayer) {
        }

        public static RepeatJumpPacket Receive(Online multiplayer) {
            RepeatJumpPacket packet=new RepeatJumpPacket();
            return packet;
        }

        public override void Process(Online multiplayer) {
            multiplayer.ReceivedRepeatJump();
        }
    }
}
