/*
 * Describes who occupies a lane: a type, a short id and a lane number, plus a name and an avatar
 * that each subclass looks up. A local selection resolves both through the controller's
 * PlayerIndex. A network selection resolves both through its INetworkGamer and takes its id from
 * the gamer. Player.LoadPlayer switches on Type to decide which concrete player to build.
 */
using System;
using Quasar.GameUtils.XBLIG.Avatar;
using Quasar.GameUtils.Network;
using AvatAAAH.Logic.Mode;
using Quasar.GameUtils.XBLIG.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Quasar.GameUtils.Player;

namespace AvatAAAH.Logic.Stage
{
  abstract class PlayerSelection
  {
    public enum PlayerType { Dummy, Local, Network }

    private PlayerType type;
    /// <summary>
    /// For network selections this is the gamer's Id, so ids from local and remote gamers must not
    /// clash.
    /// </summary>
    private short id;
    private int lane;

    public PlayerType Type { get { return type; } }
    public short Id { get { return id; } }
    public int Lane { get { return lane; } }

    protected PlayerSelection( PlayerType type, short id, int lane )
    {
      this.type = type;
      this.id = id;
      this.lane = lane;
    }

    public abstract String PlayerName { get; }
    public abstract AvatarDescription Avatar { get; }
  }

  class LocalPlayerSelection : PlayerSelection
  {
    private PlayerIndex playerIndex;

    public PlayerIndex PlayerIndex { get { return playerIndex; } }

    public override AvatarDescription Avatar
    {
      // The avatar is looked up again on every read, not cached.
      get { return AvatarUtils.GetAvatarDescription(playerIndex); }
    }

    public LocalPlayerSelection( PlayerIndex pi, short id, int lane )
      : base( PlayerType.Local, id, lane )
    {
      this.playerIndex = pi;
    }

    public override string PlayerName
    {
      // Fully qualified because this namespace has its own Player class.
      get { return Quasar.GameUtils.Player.Player.GetPlayerName( playerIndex ); }
    }
  }

  class NetworkPlayerSelection : PlayerSelection
  {
    private INetworkGamer gamer;

    public NetworkPlayerSelection( INetworkGamer gamer, int lane )
      : base( PlayerType.Network, gamer.Id, lane )
    {
      this.gamer = gamer;
    }

    public override AvatarDescription Avatar
    {
      get
      {
        bool auto;
        // The network gamer must really be an XBLIGNetworkGamer, or this cast throws. The auto out
        // value is discarded.
        return AvatarUtils.GetAvatarDescription( (XBLIGNetworkGamer)gamer, out auto );
      }
    }

    public INetworkGamer Gamer { get { return gamer; } }

    public override String PlayerName
    {
      get { return gamer.Gamer.Gamertag; }
    }
  }
}
