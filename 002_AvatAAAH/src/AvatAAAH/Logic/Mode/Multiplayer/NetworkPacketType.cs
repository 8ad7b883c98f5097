/*
 * Lists the kinds of packet sent during networked stages: stage flow and jump events.
 */
namespace AvatAAAH.Logic.Mode.Multiplayer {
    public enum NetworkPacketType {
        StageStart,
        StageLoaded,
        StageFinished,
        StageCancel,
        PlayerJump,
        PlayerAirUpdate,
        PlayerEndedJump,
        RepeatJump,
        PrepareNextJump
    }
}
