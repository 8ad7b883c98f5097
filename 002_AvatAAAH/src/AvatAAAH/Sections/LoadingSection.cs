/*
 * Screen shown while a stage loads. The constructor wires a StageLoader's finish, interaction and
 * error events. initScenes starts the load and shows a loading item. When the loader reports
 * interaction, the loaded section becomes the next game section, and the accepted flag records
 * that it was handed on. An error sends the game back to the main screen.
 */
using AvatAAAH.Items;
using AvatAAAH.Logic.Mode.SinglePlayer;
using AvatAAAH.Sections;
using AvatAAAH.Template;
using AvatAAAH.Template.Controls;
using Quasar;
using Quasar.GameUtils.Game;
using Quasar.GameUtils.Logic.Mode;
using Quasar.GameUtils.Player;
using Quasar.GameUtils.Sections;
using Quasar.GUI;
using Quasar.Input;
using Quasar.Scenes;
using Microsoft.Xna.Framework;

namespace AvatAAAH.Sections {
	class LoadingSection : GUISection {
		#region LoadingSection Constructors
		public LoadingSection() : base(ExtendedGameState.Loading, new Layout("", "", ExtendedGameTemplate.Template)) {
			loader = new StageLoader(Layout);
			loader.NeedsUserConfirm = false;
			loader.LoadFinished += OnFinishLoad;
			loader.OnInteraction += OnInteraction;
			loader.LoadError += OnLoadError;
			Layout.AddControl(loader);
		}
		#endregion

		#region LoadingSection Private Methods
		/// <summary>
		/// Setting accepted here stops Dispose from disposing the section the game is about to
		/// show.
		/// </summary>
		private void OnInteraction() {
			accepted = true;
			BaseGame.Instance.NextGameSection = loader.LoadedSection;
		}

		private void OnLoadError() {
			BaseGame.Instance.GoToMainScreen();
		}

		private void OnFinishLoad() {
			// Runs only while NeedsUserConfirm is true (the constructor sets it false) and
			// vibration is enabled. Each player index in the current setup then gets the same
			// vibration.
			if (loader.NeedsUserConfirm && AngryPuzzleConfig.VibrationEnabled) {
				foreach (PlayerIndex i in GameManager.CurrentSetup.PlayerIndices) {
					Gamepad.Instance(i).vibrateFor(.4f, .4f,333);
				}
			}
		}

		protected override void initScenes()
		{
			base.initScenes();
			loader.startLoading();
			loadingItem = new LoadingItem();
			loadingScene = new Scene2D();
			loadingScene.Add(loadingItem);
			AddScene(loadingScene, true);
		}

		private StageLoader loader;
		private Scene loadingScene;
		private LoadingItem loadingItem;
		private bool accepted;
		#endregion
		
		#region LoadingSection Public Methods
		public override void MainLoop()
		{
			Player.SetPresence(GamerPresenceMode.Loading);
			base.MainLoop();
		}
		public override void Dispose() {
			// If nothing accepted the loaded section, it has no other owner, so it is disposed
			// here. Any exception from that is swallowed so the base disposal still runs.
			if (!accepted) {
				try {
					if (loader.LoadedSection != null)
						loader.LoadedSection.Dispose();
				}
				catch {
					//We will ignore it
				}
			}
			base.Dispose();
		}
		#endregion
	}
}
