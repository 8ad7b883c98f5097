/*
 * Turns a HUD label into a live stage counter. The caption is fixed at construction as Jump or
 * Level, depending on whether the game is multiplayer, and the number is rebuilt from the jump
 * manager on every update.
 */
using AvatAAAH.Logic.Stage;
using Quasar.Global;
using Quasar.Language;
using Quasar.Meshes.Text;
using System.Text;
using Microsoft.Xna.Framework;

namespace AvatAAAH.Items.Game.HUD
{
    class LevelInfo : HUDLabel
    {
        private Stage stage;

        public LevelInfo(Vector2 size, Stage stage)
            : base(size)
        {
            this.stage = stage;

            if (stage.JumpManager.IsMultiplayer)
                Info = "Jump";
            else
                Info = "Level";
        }

        protected override void DoUpdate()
        {                    
            value.StringBuilder.Length=0;

            if (stage.JumpManager.IsMultiplayer)
            {
                int jumpIndex=stage.JumpManager.JumpIndex+1;
                value.StringBuilder.AppendNumber(jumpIndex);
            }
            else
            {
                // Single player shows world and jump, both 1-based: world 2 with jump index 4
                // displays as 3-5.
                value.StringBuilder.AppendNumber(stage.JumpManager.CurrentWorld + 1);
                value.StringBuilder.Append('-');
                value.StringBuilder.AppendNumber(stage.JumpManager.JumpIndex + 1);
            }
            
            base.DoUpdate();
        }
    }
}
