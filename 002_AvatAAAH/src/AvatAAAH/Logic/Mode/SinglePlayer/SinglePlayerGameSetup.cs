/*
 * Describes a single-player game for one controller. The constructor records the PlayerIndex and
 * adds it to the base setup's PlayerIndices, and SetupPersistentData builds single-player
 * persistent data from this setup.
 */
using Microsoft.Xna.Framework;
using Quasar.GameUtils.Logic.Mode;

namespace AvatAAAH.Logic.Mode.SinglePlayer {
  class SinglePlayerGameSetup : GameSetup {
    private PlayerIndex playerIndex;

    public PlayerIndex PlayerIndex {
      get {
        return playerIndex;
      }
    }

    public SinglePlayerGameSetup(PlayerIndex playerIndex)
      : base(GameMode.SinglePlayer) {
      this.playerIndex = playerIndex;
      PlayerIndices.Add(playerIndex);
    }

    public override PersistentGameData SetupPersistentData() {
      return new SinglePlayerPersistentGameData(this);
    }
  }
}
