/*
 * Full-screen post-process pass that runs the Final shader over a rendered texture. When built
 * with a stage, each update eases float parameter 0 toward 1 outside playable states and toward 0
 * inside them. It also tints the pass toward the current world's background colour; without a
 * stage only the base update runs.
 */
using Quasar.Scenes;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Quasar.Render;
using Quasar.Render.Passes;
using Quasar.Elements;
using Quasar.Global;
using AvatAAAH.Logic;
using AvatAAAH.Logic.Stage;
using Quasar.Shaders;

namespace AvatAAAH.Scenes
{
    class FinalScene : PostprocessScene
    {
        private Stage stage;
        private Quasar.Elements.Camera gameCamera;

        public FinalScene(Quasar.Elements.Camera gameCamera, Texture2D texture, Stage stage)
            : base(texture, ShaderManager.Shaders["Final"])
        {
            this.stage = stage;
            this.gameCamera = gameCamera;

            // Parameter 0 starts at 0, the playable value.
            PostProcess.Material.AddFloatParameter(0f);
        }

        public FinalScene(Quasar.Elements.Camera gameCamera, Texture2D texture)
            : this(gameCamera, texture, null)
        {
            
        }

        public override void Update()
        {
            if (stage != null)
            {
                PostProcess.Material.SetFloatParameter(0, 
                    GameMath.Damping(PostProcess.Material.GetFloatParameter(0), stage.IsInPlayableState ? 0 : 1, 0.95f));

                int world = stage.JumpManager.CurrentWorld;
                if (stage.JumpManager.IsMultiplayer)
                    world = stage.JumpManager.JumpIndex / GameGlobals.JumpsPerWorld;
                Vector3 fogColor;
                Vector3 bgColor = StageScene.GetWorldDiffuse(world, 1, !stage.JumpManager.IsMultiplayer, out fogColor);
                // The step size scales with the last frame's seconds, so the pace of the tint
                // change follows elapsed time rather than frame count.
                PostProcess.Diffuse = GameMath.Approximate(PostProcess.Diffuse, bgColor, 0.3f * Timer.DefaultTimer.LastIntervalSeconds);
            }

            base.Update();
        }
    }
}
