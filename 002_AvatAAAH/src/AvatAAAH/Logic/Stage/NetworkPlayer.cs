/*
 * Represents a player whose movement comes from network messages. Each method overwrites position,
 * speed, air adjustment or state with received values.
 */
using Microsoft.Xna.Framework;
using Quasar.GameUtils.Player;
using Quasar.Items._2D;
using AvatAAAH.Scores;

namespace AvatAAAH.Logic.Stage
{
    class NetworkPlayer : Player
    {
        private NetworkPlayerSelection networkSelection;
        public NetworkPlayerSelection NetworkSelection
        {
            get { return networkSelection; }
        }       

        public NetworkPlayer(Stage stage, NetworkPlayerSelection nps)
            : base(stage,nps)
        {
            networkSelection = nps;
        }

        public void ReceivedJump(Vector2 position, Vector2 exitSpeed)
        {
            this.position = position;
            // Entering Air here starts the jump with the sender's exit speed.
            speed = exitSpeed;

            state = PlayerStates.Air;
        }

        public void UpdateAir(Vector2 position, Vector2 speed, float airAdjust)
        {
            this.position = position;
            this.speed = speed;
            this.airAdjust = airAdjust;
        }

        public void EndedJump(Vector2 position, LandLevels landLevel)
        {
            this.position = position;

            // Any grade other than Failed counts as a landing; the jump manager is told only after
            // state and speed are set.
            if (landLevel == LandLevels.Failed)
                state = PlayerStates.Falling;
            else
                state = PlayerStates.Landed;

            speed = Vector2.Zero;

            stage.JumpManager.PlayerEndedJump(Selection.Id, landLevel);
        }
    }
}
