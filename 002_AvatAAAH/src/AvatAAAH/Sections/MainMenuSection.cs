/*
 * Main menu screen. The constructor resets input indices and builds one button group: single
 * player, multiplayer, an unlock button in trial mode only, high scores, extras and exit, plus an
 * OK hint; cancel opens the exit prompt. Each frame, MainLoop sets menu presence and removes the
 * unlock button once the game is no longer a trial. The handlers choose the next section. Single
 * player builds and starts a game setup before switching to loading, while multiplayer, high
 * scores and extras switch directly.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Quasar.Global;
using Quasar.GUI;
using Quasar.GUI.Controls;
using Quasar.GUI.Controls.GroupControls;
using Quasar.GameUtils.Game;
using Quasar.GameUtils.Logic.Mode;
using Quasar.GameUtils.Player;
using Quasar.GameUtils.Sections;
using Quasar.Input;
using Quasar.Language;
using Quasar.Meshes;
using Quasar.Meshes.Text;
using AvatAAAH.Logic.Stage;
using AvatAAAH.Scores;
using AvatAAAH.Template;
using AvatAAAH.Logic.Mode.SinglePlayer;

namespace AvatAAAH.Sections {
	class MainMenuSection : GUISection {
		#region MainMenuSection Static Fields

		//Strings used for this menu
		private const string UnlockButton = "MainMenuGroup/Unlock";
		#endregion MainMenuSection Static Fields

		#region MainMenuSection Fields
		/// <summary>
		/// True means there is no unlock button to look for. It starts true and is cleared only
		/// when the trial-only button is added.
		/// </summary>
		private bool purchaseButtonRemoved = true;
		#endregion MainMenuSection Fields

		#region MainMenuSection MainMenuSection Constructors
		public MainMenuSection()  : base((int)GameState.MainMenu, new Layout("", LanguageExtender.Translate("MAIN_MENU"), ExtendedGameTemplate.Template))
		{
			InputManager.ClearIndices();
			Group main = new Group(Layout);
			main.SetId("MainMenuGroup");
			Layout.AddButton(main, "PlayGame", LanguageExtender.Translate("SINGLE_PLAYER"), StartGameButtonClick);
			Layout.AddButton(main, "Multiplayer", LanguageExtender.Translate("MULTIPLAYER"), MultiplayerButtonClick);
			if (PlatformInterface.Instance.IsTrial)
			{
				Layout.AddButton(main, "Unlock", LanguageExtender.Translate("UNLOCK_FULL"), (b, p) => { PlatformInterface.Instance.TryBuy(p, Layout); });
				purchaseButtonRemoved = false;
			}
			Layout.AddButton(main, "HighScores", LanguageExtender.Translate("HIGH_SCORES_CAPS"), HighScoresButtonClick);
			// Records which pad pressed the button before switching to the extras section by id.
			Layout.AddButton(main, "Extras", LanguageExtender.Translate("EXTRAS_CAPS"), (b, whoPressed) => { InputManager.SetIndex(whoPressed); ((BaseGame)Engine.Game).NextGameSectionId = ExtendedGameState.Extras; });
			Layout.AddButton(main, "Exit", LanguageExtender.Translate("EXIT_CAPS"), (b, p) => { PromptExit(p); });
			Layout.AddControl(main);

			
			ButtonInstructions instructions = new ButtonInstructions(Layout);
			instructions.AddInstructions(InputManager.MenuInputCodes.MenuAccept, LanguageExtender.Translate("OK"));
			Layout.AddControl(instructions);

			// The handler opens the exit prompt and always returns true.
			Layout.OnCancel += (l, p) => { PromptExit(p); return true; };
		}
		#endregion MainMenuSection MainMenuSection Constructors
		public override void InitSection()
		{
			// Clears GameManager before the base initialisation runs.
			GameManager.Clear();
			base.InitSection();
		}
		#region MainMenuSection MainMenuSection Methods
		private void PromptExit(PlayerIndex whoPressed)
		{
			// Trial players first see an extra OK-only message, and its callback then shows the
			// normal prompt.
			if (PlatformInterface.Instance.IsTrial)
			{
				Layout.ShowDialog(LanguageManager.Texts["EXIT"], LanguageManager.Texts["TRIAL_EXIT_PROMPT"], DialogOptions.OK, OnTrialExitDialog);
			}
			else
			{
				Layout.ShowDialog(LanguageManager.Texts["EXIT"], LanguageManager.Texts["EXIT_PROMPT"], DialogOptions.OK_Cancel, OnExitDialog);
			}
		}
		private void OnTrialExitDialog(DialogResult result, PlayerIndex whoPressed)
		{
			// The result is ignored, so the normal OK/Cancel exit prompt always follows the trial
			// message.
			Layout.ShowDialog(LanguageManager.Texts["EXIT"], LanguageManager.Texts["EXIT_PROMPT"], DialogOptions.OK_Cancel, OnExitDialog);
		}

		private void OnExitDialog(DialogResult result, PlayerIndex whoPressed) {
			if(result == DialogResult.OK) {
				BaseGame.Instance.FinishGame();
			}
		}

		private void StartGameButtonClick(Button button, PlayerIndex whoPressed) {
			// A player who is not signed in gets the sign-in screen, and no game starts.
			if (!Quasar.GameUtils.Player.Player.IsSignedIn(whoPressed)) {
				PlatformInterface.Instance.ShowSignIn(1, false);
				return;
            }

            InputManager.SetIndex(whoPressed);

			// Order matters here. The setup is registered before StartGame and PrepareNextRound,
			// and only then is the loading section requested.
			SinglePlayerGameSetup gameSetup = new SinglePlayerGameSetup(whoPressed);
			GameManager.SetSetup(gameSetup);
			GameManager.StartGame();
			GameManager.PrepareNextRound();
			BaseGame.Instance.NextGameSectionId = ExtendedGameState.Loading;
		}
        private void MultiplayerButtonClick(Button button, PlayerIndex whoPressed)
        {
			// Score tracking is switched off before leaving for multiplayer type selection.
			GameScoreManager.Instance.Enabled = false;
			BaseGame.Instance.NextGameSection = new MultiplayerTypeSelectSection();
        }
		private void HighScoresButtonClick(Button button, PlayerIndex whoPressed) {
			BaseGame.Instance.NextGameSection = new HighScoresSection();
		}
		private void CheckPurchaseButton()
		{
			// Once the flag is true this check does nothing. Otherwise it waits each frame until
			// the trial ends, removes the control if present, and sets the flag so it never checks
			// again.
			if (!purchaseButtonRemoved)
			{
				if (!PlatformInterface.Instance.IsTrial)
				{
					Control c = Layout.GetControl(UnlockButton);
					if (c != null)
					{
						Layout.Remove(UnlockButton);
					}
					purchaseButtonRemoved = true;
				}
			}
		}
		
        public override void MainLoop()
        {
			Quasar.GameUtils.Player.Player.SetPresence(GamerPresenceMode.AtMenu);
			CheckPurchaseButton();
			base.MainLoop();
        }
		#endregion MainMenuSection MainMenuSection Methods
	}
}
