/*
 * Multiplayer lobby screen built around a Lobby control. It expects GameManager.PersistentData to
 * be MultiplayerPersistentGameData. It subscribes to the online session's begin-load event to move
 * to the loading section, and picks its button hints from the session type and host state. Both
 * the lobby's own cancel and the layout's cancel lead to a confirmation dialog. On OK, an active
 * session is reset and the mode selection section follows.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Quasar.Input;
using Quasar.GameUtils.Sections;
using Quasar.GUI.Controls;
using Quasar.GUI.Controls.GroupControls;
using Quasar.Language;
using Quasar.GUI;
using AvatAAAH.Template;
using AvatAAAH.Template.Controls;
using Quasar.GameUtils.Game;
using Quasar.GameUtils.Logic.Mode;
using AvatAAAH.Logic.Mode.Multiplayer;
using Quasar.GameUtils.Player;
using Quasar.GameUtils.Network;

namespace AvatAAAH.Sections {
	class MultiplayerLobbySection : GUISection {
		private Lobby lobby;

		public MultiplayerLobbySection() : base((int) ExtendedGameState.MultiplayerLobby, new Layout("Garage", LanguageManager.Texts["MULTIPLAYER_TITLE"], ExtendedGameTemplate.Template)) {
			lobby = new Lobby(Layout);
			lobby.OnCancel += lobby_OnCancel;
			Layout.AddControl(lobby);
						
			Layout.OnCancel += LayoutCancel;
			// The as cast yields null for any other data type, and the following access to Online
			// then throws.
			MultiplayerPersistentGameData data = GameManager.PersistentData as MultiplayerPersistentGameData;
			data.Online.OnBeginLoad += OnGameStart;

			ButtonInstructions b = new ButtonInstructions(Layout);
			if (data.Online.SessionType == SessionType.Online) {
				// Online sessions get the gamercard, invite and party hints, and only they lack
				// the exit hint added below.
				b.AddInstructions(InputManager.MenuInputCodes.MenuAccept, "GAMERCARD".Translate());	
				b.AddInstructions(InputManager.MenuInputCodes.MenuInfo, "INVITE".Translate());
				b.AddInstructions(InputManager.MenuInputCodes.FriendRequest, "INVITE_PARTY".Translate());
			} 

			// The start hint appears only for the host on the first stage.
			if (data.Online.IsHost && data.Online.IsFirstStage) {
				b.AddInstructions(InputManager.MenuInputCodes.MenuStart, "START".Translate());
			}
			
			if (data.Online.SessionType != SessionType.Online) {
				b.AddInstructions(InputManager.MenuInputCodes.MenuBack, "EXIT".Translate());
			}
			Layout.AddControl(b);
		}

		void lobby_OnCancel() {
			Back();
		}

		private void OnGameStart() {
			BaseGame.Instance.NextGameSectionId = (int) ExtendedGameState.Loading;
 		}

		public bool LayoutCancel(Layout layout, PlayerIndex whoPressed) {
			Back();
			return true;
		}

		public void Back()
		{
			Layout.ShowDialog(LanguageExtender.Translate("WARNING"), LanguageExtender.Translate("EXIT_LOBBY_PROMPT"), DialogOptions.OK_Cancel, OnExitPrompt);
		}

		private void OnExitPrompt(DialogResult result, PlayerIndex whoPressed) {
			if (result == DialogResult.OK) {
				MultiplayerPersistentGameData data = GameManager.PersistentData as MultiplayerPersistentGameData;
				// An inactive session is left untouched.
				if (data.Online.Active)
					data.Online.Reset();
				BaseGame.Instance.NextGameSection = new MultiplayerModeSelectSection();
			}
		}

		public override void MainLoop()
		{
			Player.SetPresence(GamerPresenceMode.InGarage);
			base.MainLoop();
		}
	}
}
