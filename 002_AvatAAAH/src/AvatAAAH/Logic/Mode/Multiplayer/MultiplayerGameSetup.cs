/*
 * Multiplayer setup that fixes the game mode to Multiplayer and stores which multiplayer mode was
 * chosen. It hands itself to the persistent data it creates, so that data can read the choice.
 */
using Quasar.GameUtils.Logic;
using Quasar.Global;
using Quasar.GameUtils.Logic.Mode;
using Quasar.GameUtils.Template;
using AvatAAAH.Logic.Mode.Multiplayer;
using Quasar.GameUtils.Network;
using Quasar.Language;

namespace AvatAAAH.Logic.Mode.Multiplayer
{
    class MultiplayerGameSetup : MPGameSetup<GameMode>
    {
        private MultiplayerModes multiplayerMode;

        public MultiplayerModes MultiplayerMode
        {
            get { return multiplayerMode; }
        }

        public MultiplayerGameSetup(MultiplayerModes multiplayerMode)
            : base(GameMode.Multiplayer)
        {
            this.multiplayerMode = multiplayerMode;
        }

        public override PersistentGameData SetupPersistentData()
        {
            return new MultiplayerPersistentGameData(this);
        }
    }
}
