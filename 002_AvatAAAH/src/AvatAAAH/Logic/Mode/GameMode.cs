/*
 * Distinguishes a single player game from a multiplayer one.
 */
using Quasar;

namespace AvatAAAH.Logic.Mode {
    enum GameMode {
        SinglePlayer, Multiplayer
    }
}
