/*
 * Sets up the game object that the Quasar BaseGame drives: it loads config and templates, preloads
 * asset folders, maps section ids to section objects, and decides which sections show the shared
 * background. The InitGame hook registers invite handling and a debug score section. MainLoop
 * updates persistent game data before each base frame and GameScoreManager after it. An accepted
 * invite discards the current game, installs an invited multiplayer setup and jumps to player
 * select with the inviting gamer already added. Scores are saved on Dispose before the base tears
 * down.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Quasar;
using Quasar.Elements;
using Quasar.Global;
using Quasar.GameUtils;
using Quasar.GameUtils.Game;
using Quasar.GameUtils.Logic.Mode;
using Quasar.GameUtils.Player;
using Quasar.GameUtils.Scores;
using Quasar.GameUtils.Sections;
using Quasar.GameUtils.Tasks;
using Quasar.GameUtils.XBLIG.Scores;
using Quasar.GUI;
using Quasar.Language;
using Quasar.Meshes;
using Quasar.Meshes.Text;
using Quasar.Render;
using Quasar.Render.Passes;
using Quasar.Shaders;
using AvatAAAH.Logic.Mode;
using AvatAAAH.Logic.Mode.Multiplayer;
using AvatAAAH.Logic.Mode.SinglePlayer;
using AvatAAAH.Scenes;
using AvatAAAH.Scores;
using AvatAAAH.Sections;
using AvatAAAH.Template;

namespace AvatAAAH {
    class AvatarJumpGame: BaseGame {
        /// <summary>
        /// Passed to the base constructor as the save container name.
        /// </summary>
        public const string ContainerName = "AngryPuzzleSave";

        /// <summary>
        /// Static, so every AvatarJumpGame shares one antialias pass, created lazily by
        /// AntialiasPass.
        /// </summary>
        private static RenderPass2D aaPass;

        public AvatarJumpGame():base(ContainerName, true) {
        }

        public override void LoadConfig() {
            AngryPuzzleConfig.LoadConfig();
        }

        public override void InitGame() {
            // Base initialisation runs first so the online and score systems exist before invites
            // are wired up.
            base.InitGame();
            Online.SetupInvites();
            Online.OnInviteAccepted += OnInviteAccepted;
            GameScoreManager.Instance.Update();
            // The debug score section is only added when its ReadyToUse flag allows it.
            if(XBLIGDebugScoreSection<GameHighscore>.ReadyToUse) {
                AddExtraSection(new XBLIGDebugScoreSection<GameHighscore>(GameScoreManager.Instance));
            }
        }

        public override void MainLoop() {
            // Persistent data is only present while a game setup exists, hence the null check
            // before updating it ahead of the base frame.
            if(GameManager.PersistentData!=null) {
                GameManager.PersistentData.Update();
            }
            base.MainLoop();
            // Scores are also updated once in InitGame; here they are refreshed after every base
            // frame.
            GameScoreManager.Instance.Update();
        }

        protected override void LoadTemplate() {
            TemplateManager.Templates.AddTemplate(ExtendedGameTemplate.Template,new ExtendedGameTemplate());
        }

        /// <summary>
        /// BGSection is removed first so that it is never added twice and so that sections that
        /// skip the background do not inherit it. Example: loading MainMenu removes it, loads,
        /// matches no case and adds it back; loading Playing removes it and returns, leaving no
        /// background.
        /// </summary>
        protected override void LoadSection(GameSection section,bool initSection) {
            if(BGSection.HasInstance) {
                RemoveExtraSection(BGSection.Instance);
            }
            base.LoadSection(section,initSection);
            switch(section.Id) {
                case (int)GameState.Title:
                case (int)GameState.Start:
                case (int)GameState.FirstMenu:
                case ExtendedGameState.Playing:
                    return;
            }
            AddExtraSection(BGSection.Instance);
        }

        /// <summary>
        /// A sign-in change is allowed when no game is set up or when the gamer is not one of the
        /// current setup's players.
        /// </summary>
        protected override bool IsSignInSafe(PlayerIndex playerIndex,int state) {
            GameSetup gameSetup=GameManager.CurrentSetup;
            return gameSetup==null||!gameSetup.PlayerIndices.Contains(playerIndex);
        }

        /// <summary>
        /// Example: FirstMenu, Playing and Loading give false; MainMenu or Settings give true.
        /// </summary>
        protected override bool IsMenuState(int state) {
            switch(state) {
                case (int)GameState.FirstMenu:
                case ExtendedGameState.Playing:
                    return false;
            }
            return state!=ExtendedGameState.Loading;
        }

        /// <summary>
        /// Each call builds a new section instance; ids not listed fall through to the base class.
        /// </summary>
        public override GameSection GetSection(int sectionId) {
            switch(sectionId) {
                case (int)GameState.MainMenu:
                    return new MainMenuSection();
                case ExtendedGameState.Loading:
                    return new LoadingSection();
                case ExtendedGameState.Settings:
                    return new SettingsSection();
                case ExtendedGameState.PlayerSelect:
                    return new PlayerSelectSection();
                case (int)GameState.Title:
                    return new GameSplashScreenSection();
                case ExtendedGameState.Extras:
                    return new ExtrasSection();
            }
            return base.GetSection(sectionId);
        }

        /// <summary>
        /// Folders are preloaded in this order, with some flushed, and the base preload runs last.
        /// </summary>
        protected override void PreloadThings() {
            preloadAssetDir("Shaders/");
            preloadAssetDir("Textures/GUI/",flush:true);
            preloadAssetDir("Fonts/");
            preloadAssetDir("Textures/");
            preloadAssetDir("Particles/");
            preloadAssetDir("Models/",flush:true);
            preloadAssetDir("Textures/HUD/",flush:true);
            preloadAssetDir("Textures/Particles/");
            preloadAssetDir("Sounds/",false,false);
            preloadAssetDir("Sounds/Voices",false,false);
            preloadAssetDir("Textures/Credits/");
            preloadAssetDir("Textures/OtherGames/");
            base.PreloadThings();
        }

        /// <summary>
        /// Score handling is disabled and GameManager is cleared before the invited multiplayer
        /// setup is installed, then player select opens with the accepting gamer's pad already
        /// added.
        /// </summary>
        private void OnInviteAccepted(ISignedInGamer obj) {
            GameScoreManager.Instance.Enabled=false;
            MultiplayerGameSetup setup=new MultiplayerGameSetup(MultiplayerModes.Invited);
            GameManager.Clear();
            GameManager.SetSetup(setup);
            PlayerSelectSection playerSelect=new PlayerSelectSection();
            playerSelect.PlayerSelect.AddPlayer(obj.PlayerIndex);
            NextGameSection=playerSelect;
        }

        /// <summary>
        /// Built on first access at the current back buffer size and reused afterwards.
        /// </summary>
        public static RenderPass2D AntialiasPass {
            get {
                if(aaPass==null) {
                    aaPass=new AntialiasRenderPass(Engine.BackBufferSize,4);
                }
                return aaPass;
            }
        }

        public override void Dispose() {
            // Scores are saved before base disposal releases the rest of the game.
            GameScoreManager.Instance.Save();
            base.Dispose();
        }
    }
}
