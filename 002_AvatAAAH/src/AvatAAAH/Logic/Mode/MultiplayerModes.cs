/*
 * Names the ways a multiplayer game starts: local, online, invited or LAN.
 */
namespace AvatAAAH.Logic.Mode {
    enum MultiplayerModes {
        Local, Online, Invited, LAN
    }
}
