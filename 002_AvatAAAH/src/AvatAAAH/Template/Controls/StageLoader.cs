using System;
using Microsoft.Xna.Framework;
using Quasar;
using Quasar.Global;
using Quasar.GUI;
using Quasar.GameUtils.Logic.Mode;
using Quasar.GameUtils.Sections;
using Quasar.GameUtils.Tasks;
using Quasar.GameUtils.Template;
using Quasar.Input;
using Quasar.Language;
using Quasar.Meshes.Text;
using AvatAAAH.Sections;

namespace AvatAAAH.Template.Controls {
    // The loading screen's control: makes sure a fresh round exists, loads its stage, builds and prepares the
    // StageSection, and once the load is accepted (at once, or by A when NeedsUserConfirm) starts the round.
    class StageLoader : Control {
        public const string Type = "StageLoader";
        public override string ControlType { get { return Type; } }

        private GameSection loadedSection;
        private bool loaded;
        private bool confirmed;

        public StageLoader(Layout layout) : base(layout) { }

        public bool NeedsUserConfirm { get; set; }
        public GameSection LoadedSection { get { return loadedSection; } }
        public bool IsLoaded { get { return loaded; } }

        public event Action LoadFinished;
        public event Action OnInteraction;
        public event Action LoadError;

        public void startLoading() {
            TaskManager.Post(Load, null, LoadDone);
        }

        private void Load(object parameters) {
            try {
                //A round that was already played (retry, next online stage) or none yet (online): prepare a new one
                GameData game = GameManager.CurrentGame;
                if (game == null || game.IsStarted || game.IsFinished) {
                    GameManager.PrepareNextRound();
                    game = GameManager.CurrentGame;
                }
                // If LoadStage returns another stage type, this cast throws. The catch below turns
                // that into LoadError.
                StageSection section = new StageSection((AvatAAAH.Logic.Stage.Stage)game.LoadStage());
                section.InitScenes();
                section.InitRenderProcesses();
                // Assigned only after both Init calls succeed, so LoadDone never sees a
                // half-prepared section.
                loadedSection = section;
            } catch (Exception ex) {
                Console.Error.WriteLine("StageLoader: " + ex);
                loadedSection = null;
            }
        }

        private void LoadDone(object parameters) {
            // After a failed load, loaded stays false. HandleInput then ignores A and the prompt
            // stays empty.
            if (loadedSection == null) {
                if (LoadError != null) LoadError();
                return;
            }
            loaded = true;
            // Raised before Accept. Handlers see IsLoaded true while the round is not yet started.
            if (LoadFinished != null) LoadFinished();
            if (!NeedsUserConfirm) {
                Accept();
            }
        }

        private void Accept() {
            // Set first, so a later A press in HandleInput cannot start the round a second time.
            confirmed = true;
            GameManager.CurrentGame.StartGame();
            if (OnInteraction != null) OnInteraction();
        }

        public override bool HandleInput() {
            // Input is taken only between a successful load and the first accept, and only when
            // confirmation is wanted.
            if (!loaded || confirmed || !NeedsUserConfirm) return false;
            if (!InputManager.MenuInteract()) return false;
            Accept();
            return true;
        }
    }

    // Shows "PRESS A TO CONTINUE" once the stage is loaded and waits for the player.
    class StageLoaderItem : RenderItem {
        private StageLoader loader;
        private TextMesh text;

        public StageLoaderItem(StageLoader loader) {
            this.loader = loader;
            text = new TextMesh(GameTemplate.StandardFont, new TextDrawProperties(1, new Vector2(0, -Engine.GUIHeight * 0.3f), HorizontalAlignment.Center), 64, false);
            text.Diffuse = GameTemplate.TitleColor;
            addMesh(text);
        }

        protected override void DoUpdate() {
            // Neither flag changes on Accept, so the prompt stays up after A is pressed.
            text.Text = loader.IsLoaded && loader.NeedsUserConfirm ? "PRESS_A_TO_CONTINUE".Translate() : "";
            base.DoUpdate();
        }
    }
}
