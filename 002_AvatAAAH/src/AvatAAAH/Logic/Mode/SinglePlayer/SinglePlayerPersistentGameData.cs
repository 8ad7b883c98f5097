/*
 * Single-player persistent data. Each new round it creates a fresh SinglePlayerGameData that keeps
 * a reference back to this object.
 */
using Quasar.GameUtils.Logic.Mode;
using AvatAAAH.Logic.Stage;
using AvatAAAH.Scores;
using Quasar.GameUtils.Storage;

namespace AvatAAAH.Logic.Mode.SinglePlayer {
  class SinglePlayerPersistentGameData : SimplePersistentGameData<SinglePlayerGameSetup> {
    public SinglePlayerPersistentGameData(SinglePlayerGameSetup setup) : base(setup) {
    }

    protected override GameData DoPrepareNextRound() {
      return new SinglePlayerGameData(this);
    }
  }
}
