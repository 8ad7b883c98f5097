/*
 * Carries one player's jump over the network as an id, a position and an exit speed. GetPacket
 * fills a shared static send instance from a Player. writePacket serializes the id and then the
 * position and speed components. Receive reads them back in the same order into a shared static
 * receive instance. Process hands the data to the matching NetworkPlayer. A returned packet is
 * overwritten by the next GetPacket or Receive call.
 */
using AvatAAAH.Logic.Stage;
using Quasar.GameUtils.Logic.Mode;
using Microsoft.Xna.Framework;
using Quasar.GameUtils.Network;

namespace AvatAAAH.Logic.Mode.Multiplayer {
  class PlayerJumpPacket : Packet {
    private static PlayerJumpPacket sendPacket = new PlayerJumpPacket();
    private static PlayerJumpPacket receivePacket = new PlayerJumpPacket();

    private short id;
    private Vector2 position;
    private Vector2 exitSpeed;

    public static PlayerJumpPacket GetPacket(AvatAAAH.Logic.Stage.Player player) {
      sendPacket.id = player.Selection.Id;
      sendPacket.exitSpeed = player.Speed;
      sendPacket.position = player.Position;

      return sendPacket;
    }

    /// <summary>
    /// Jump packets are sent reliably and in order.
    /// </summary>
    protected PlayerJumpPacket()
      : base(NetworkPacketType.PlayerJump, SendDataOptions.ReliableInOrder) {
    }

    protected override void writePacket(Online multiplayer) {
      multiplayer.PacketWriter.Write(id);
      multiplayer.PacketWriter.Write(position.X);
      multiplayer.PacketWriter.Write(position.Y);
      multiplayer.PacketWriter.Write(exitSpeed.X);
      multiplayer.PacketWriter.Write(exitSpeed.Y);
    }

    /// <summary>
    /// The read order and types must match writePacket exactly: one Int16, then position X and Y,
    /// then speed X and Y as singles.
    /// </summary>
    public static PlayerJumpPacket Receive(Online multiplayer, INetworkGamer sender) {
      PlayerJumpPacket result = receivePacket;

      result.id = multiplayer.PacketReader.ReadInt16();
      result.position.X = multiplayer.PacketReader.ReadSingle();
      result.position.Y = multiplayer.PacketReader.ReadSingle();
      result.exitSpeed.X = multiplayer.PacketReader.ReadSingle();
      result.exitSpeed.Y = multiplayer.PacketReader.ReadSingle();

      return result;
    }

    /// <summary>
    /// Returns without effect when the id does not map to a NetworkPlayer.
    /// </summary>
    public override void Process(Online multiplayer) {
      NetworkPlayer np = multiplayer.GetPlayerFor(id) as NetworkPlayer;

      if (np == null) {
        return;
      }

      np.ReceivedJump(position, exitSpeed);
    }
  }
}
