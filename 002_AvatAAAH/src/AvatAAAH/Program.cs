/*
 * Entry point: creates a 1280x720 XNA game, initialises the platform and network interfaces on it,
 * then runs AvatarJumpGame.
 */
using Quasar.Global;
using Quasar.GameUtils.XBLIG.Game;
using Quasar.GameUtils.XBLIG.Network;
using AvatAAAH.Logic.Mode;

namespace AvatAAAH
{
  static class Program
  {
    static void Main( string[] args )
    {
      XNAGame game = new SimpleXNAGame(1280, 720, true, true, true, false, false);
      
      // Both interfaces are initialised with the game before Run starts the game loop.
      XBLIGPlatformInterface.Init(game);
      XBLIGNetworkInterface.Init(game);

      game.Run(new AvatarJumpGame());
    }
  }
}
