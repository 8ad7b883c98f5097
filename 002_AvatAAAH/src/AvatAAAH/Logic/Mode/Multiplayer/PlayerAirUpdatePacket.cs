/*
 * Carries one player's airborne state (id, position, speed and air adjustment) between peers. A
 * sender fills a static send instance from a LocalPlayer through GetPacket, and the base class
 * writes it with writePacket. The receiver fills a second static instance in Receive, then calls
 * Process to hand the values to the matching NetworkPlayer. Both instances are reused, so a
 * returned packet holds its values only until the next GetPacket or Receive.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using AvatAAAH.Logic.Mode.SinglePlayer;
using AvatAAAH.Logic.Stage;
using Quasar.GameUtils.Network;
using Quasar.GameUtils.Logic.Mode;
using Quasar.GameUtils.Sections;
using Quasar.GameUtils.Player;
using Quasar.GUI.Controls;
using Quasar.Global;
using Quasar.Input;
using Quasar.Language;
using Quasar.GUI;

namespace AvatAAAH.Logic.Mode.Multiplayer
{
	/// <summary>  
	/// Time critical update of player's speed. No join message type.
	/// </summary>
	class PlayerAirUpdatePacket : Packet
	{
		private short id;
		private Vector2 position;
		private Vector2 speed;
		private float airAdjust;

		private static PlayerAirUpdatePacket sendPacket = new PlayerAirUpdatePacket();

		/// <summary>
		/// Overwrites the shared send instance, so the packet must be written out before the next
		/// call replaces its fields.
		/// </summary>
		public static PlayerAirUpdatePacket GetPacket(LocalPlayer player)
		{
			sendPacket.id = player.Selection.Id;
			sendPacket.speed = player.Speed;
			sendPacket.position = player.Position;
			sendPacket.airAdjust = player.AirAdjust;

			return sendPacket;
		}

		private static PlayerAirUpdatePacket receivePacket = new PlayerAirUpdatePacket();

		protected PlayerAirUpdatePacket()
			: base(NetworkPacketType.PlayerAirUpdate, SendDataOptions.ReliableInOrder)
		{
		}

		/// <summary>
		/// The wire layout is a 16-bit id followed by five singles: position X and Y, speed X and
		/// Y, then airAdjust. Receive must read them in exactly this order.
		/// </summary>
		protected override void writePacket(Online multiplayer)
		{
			multiplayer.PacketWriter.Write(id);
			multiplayer.PacketWriter.Write(position.X);
			multiplayer.PacketWriter.Write(position.Y);
			multiplayer.PacketWriter.Write(speed.X);
			multiplayer.PacketWriter.Write(speed.Y);
			multiplayer.PacketWriter.Write(airAdjust);
		}

		public static PlayerAirUpdatePacket Receive(Online multiplayer, INetworkGamer sender)
		{
			PlayerAirUpdatePacket packet = receivePacket;
			packet.id = multiplayer.PacketReader.ReadInt16();
			packet.position.X = multiplayer.PacketReader.ReadSingle();
			packet.position.Y = multiplayer.PacketReader.ReadSingle();
			packet.speed.X = multiplayer.PacketReader.ReadSingle();
			packet.speed.Y = multiplayer.PacketReader.ReadSingle();
			packet.airAdjust = multiplayer.PacketReader.ReadSingle();

			return packet;
		}

		public override void Process(Online multiplayer)
		{
			// Discard rogue packets from players yet to join
			NetworkPlayer netPlayer = multiplayer.GetPlayerFor(id) as NetworkPlayer;
			// An id with no player, or with a player that is not a NetworkPlayer, is dropped
			// without error.
			if (netPlayer == null)
            {
				return;
            }

			netPlayer.UpdateAir(position, speed, airAdjust);
		}
	}
}
