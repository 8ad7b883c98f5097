/*
 * The constructor builds a layout holding only the OK and Back button instructions. initScenes
 * creates the results scene and a layout scene, which initRenderProcesses then wires up. The
 * results scene renders through its own antialias pass into a target, and the main pass draws that
 * target through the XboxGamma postprocess with the layout on top. MainLoop polls menu input each
 * frame, picks at most one next section, then always runs the base loop.
 */
using Quasar.GameUtils.Game;
using Quasar.GameUtils.Logic.Mode;
using Quasar.GameUtils.Sections;
using Quasar.GUI;
using Quasar.GUI.Controls;
using Quasar.Input;
using Quasar.Language;
using Quasar.Render;
using Quasar.Render.Passes;
using Quasar.Scenes;
using Quasar.Shaders;
using AvatAAAH.Logic.Mode.Multiplayer;
using AvatAAAH.Scenes;
using AvatAAAH.Template;

namespace AvatAAAH.Sections {
    // The podium after a multiplayer stage. Continue: online back to the lobby (the host ended the game, the session is
    // in the lobby again), local a new match. Back: online leaves the session, local goes to the main menu.
    class MultiplayerResultsSection : GameSection {
        private Layout layout;
        private LayoutScene layoutScene;
        private MultiplayerResultsScene resultsScene;

        public MultiplayerResultsSection() : base(ExtendedGameState.MultiplayerResults) {
            layout = new Layout("MainMenuGroup", "", ExtendedGameTemplate.Template);
            ButtonInstructions instructions = new ButtonInstructions(layout);
            instructions.AddInstructions(InputManager.MenuInputCodes.OK, "CONTINUE".Translate());
            instructions.AddInstructions(InputManager.MenuInputCodes.Back, "EXIT".Translate());
            layout.AddControl(instructions);
        }

        protected override void initScenes() {
            resultsScene = new MultiplayerResultsScene();
            AddScene(resultsScene, true);
            layoutScene = new LayoutScene(layout);
            AddScene(layoutScene, false);
        }

        protected override void initRenderProcesses() {
            // A pass owned by this section, unlike the shared AvatarJumpGame.AntialiasPass that
            // BGSection re-adds itself to.
            AntialiasRenderPass antialiasPass = new AntialiasRenderPass();
            antialiasPass.addSource(resultsScene);
            AddExtraRenderProcess(new RenderProcess(antialiasPass));
            mainRenderPass = new RenderPass2D(false);
            mainRenderPass.MustClearColor = false;
            mainRenderPass.MustClearDepth = false;
            // Order matters: the postprocessed results are added first, so the layout scene added
            // next is drawn over them.
            mainRenderPass.addSource(new PostprocessScene(antialiasPass.RenderTarget, ShaderManager.Shaders["XboxGamma"]));
            mainRenderPass.addSource(layoutScene);
        }

        public override void MainLoop() {
            MultiplayerPersistentGameData persistentData = GameManager.PersistentData as MultiplayerPersistentGameData;
            // "online" only says an Online object exists. IsOnline then tells a live session apart
            // from one that has dropped.
            bool online = persistentData != null && persistentData.Online != null;
            // OK is checked first, so a frame reporting both OK and Cancel acts as Continue.
            if (InputManager.MenuInteract()) {
                if (online && persistentData.IsOnline) {
                    BaseGame.Instance.NextGameSection = new MultiplayerLobbySection();
                } else if (online) {
                    LeaveOnline(persistentData);
                } else {
                    // A local rematch goes through the Loading section id rather than a section
                    // instance.
                    BaseGame.Instance.NextGameSectionId = ExtendedGameState.Loading;
                }
            } else if (InputManager.MenuCancel()) {
                if (online) {
                    LeaveOnline(persistentData);
                } else {
                    BaseGame.Instance.GoToMainScreen();
                }
            }

            base.MainLoop();
        }

        private void LeaveOnline(MultiplayerPersistentGameData persistentData) {
            // The online data is released before MultiplayerTypeSelectSection is queued; both Back
            // and Continue on a dropped session take this path.
            persistentData.DisposeOnline();
            BaseGame.Instance.NextGameSection = new MultiplayerTypeSelectSection();
        }
    }
}
