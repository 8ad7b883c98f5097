/*
 * Runs the single player results screen. initScenes creates the 3D results scene and a 2D layout
 * that shows OK as retry and Back as continue. initRenderProcesses renders the results scene into
 * an antialias target. The main 2D pass then draws that target through the XboxGamma shader and
 * adds the layout second. MainLoop polls menu input.
 */
using Microsoft.Xna.Framework;
using Quasar.GameUtils.Game;
using Quasar.GameUtils.Sections;
using Quasar.GUI;
using Quasar.GUI.Controls;
using Quasar.Input;
using Quasar.Language;
using Quasar.Render;
using Quasar.Render.Passes;
using Quasar.Scenes;
using Quasar.Shaders;
using AvatAAAH.Scenes;
using AvatAAAH.Template;

namespace AvatAAAH.Sections {
    class SinglePlayerResultsSection: GameSection {
        private Layout layout;
        private LayoutScene layoutScene;
        private SinglePlayerResultsScene resultsScene;

        public SinglePlayerResultsSection():base(ExtendedGameState.SinglePlayerResults) {
            layout=new Layout("MainMenuGroup","",ExtendedGameTemplate.Template);
            ButtonInstructions instructions=new ButtonInstructions(layout);
            instructions.AddInstructions(InputManager.MenuInputCodes.OK,"RETRY".Translate());
            instructions.AddInstructions(InputManager.MenuInputCodes.Back,"CONTINUE".Translate());
            layout.AddControl(instructions);
        }

        /// <summary>
        /// initRenderProcesses reads resultsScene and layoutScene, so it relies on this method
        /// running first.
        /// </summary>
        protected override void initScenes() {
            resultsScene=new SinglePlayerResultsScene();
            AddScene(resultsScene,true);
            layoutScene=new LayoutScene(layout);
            AddScene(layoutScene,false);
        }

        protected override void initRenderProcesses() {
            AntialiasRenderPass antialiasPass=new AntialiasRenderPass();
            antialiasPass.addSource(resultsScene);
            AddExtraRenderProcess(new RenderProcess(antialiasPass));
            // Clearing is turned off on the main pass; the full postprocessed image is drawn into
            // it first.
            mainRenderPass=new RenderPass2D(false);
            mainRenderPass.MustClearColor=false;
            mainRenderPass.MustClearDepth=false;
            mainRenderPass.addSource(new PostprocessScene(antialiasPass.RenderTarget,ShaderManager.Shaders["XboxGamma"]));
            mainRenderPass.addSource(layoutScene);
        }

        public override void MainLoop() {
            // OK (retry) goes to the Loading section; otherwise Back goes to the main screen. OK
            // is checked first, so it wins if both fire in one frame.
            if(InputManager.MenuInteract()) {
                BaseGame.Instance.NextGameSectionId=ExtendedGameState.Loading;
            } else if(InputManager.MenuCancel()) {
                BaseGame.Instance.GoToMainScreen();
            }

            base.MainLoop();
        }
    }
}
