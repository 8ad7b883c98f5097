/*
 * Extras menu with buttons for how-to-play, settings, credits and other games, each of which sets
 * the game's next section, plus button hints for OK and Back. Cancel on the button group or the
 * layout returns to the main screen. Each MainLoop pass marks the player's presence as at a menu.
 */
using Quasar;
using Quasar.GameUtils.Player;
using Quasar.GUI;
using Quasar.GUI.Controls;
using Quasar.Input;
using Quasar.Language;
using Quasar.GameUtils.Sections;
using Quasar.GameUtils.OtherGames;
using Quasar.GameUtils.Game;

using Microsoft.Xna.Framework;

using AvatAAAH.Template;
using AvatAAAH.Logic;

namespace AvatAAAH.Sections
{
	class ExtrasSection : GUISection
	{
		public ExtrasSection()
			:
			base( ExtendedGameState.Extras, new Layout( "", LanguageManager.Texts[ "EXTRAS_TITLE" ], ExtendedGameTemplate.Template ) )
		{
			Group mainMenuGroup = new Group( this.Layout );
			mainMenuGroup.SetId( "MainMenuGroup" );

			this.Layout.AddButton( mainMenuGroup, "HowToPlay", "HOW_TO_PLAY_CAPS".Translate(), this.HowToPlayButtonClick );
			// Settings is reached by state id; credits and other games build their section
			// directly, passing this section's Id.
			this.Layout.AddButton( mainMenuGroup, "Settings", "SETTINGS_CAPS".Translate(), delegate( Quasar.GUI.Controls.GroupControls.Button b, PlayerIndex p ) { BaseGame.Instance.NextGameSectionId = ExtendedGameState.Settings; } );
			this.Layout.AddButton( mainMenuGroup, "Credits", "CREDITS_CAPS".Translate(), delegate( Quasar.GUI.Controls.GroupControls.Button b, PlayerIndex p ) { BaseGame.Instance.NextGameSection = new CreditsSection( this.Id, ExtendedGameTemplate.Template ); } );
			this.Layout.AddButton( mainMenuGroup, "OtherGames", "OTHER_GAMES_CAPS".Translate(), delegate( Quasar.GUI.Controls.GroupControls.Button b, PlayerIndex p ) { BaseGame.Instance.NextGameSection = new OtherGamesSection( Id, AvatarJumpGame.AntialiasPass, "Ninja Showdown" ); } );

			mainMenuGroup.OnCancel += delegate( Group g, PlayerIndex p )
			{
				this.Back();

				return true;
			};

			this.Layout.AddControl( mainMenuGroup );

			ButtonInstructions bi = new ButtonInstructions( this.Layout );
			bi.AddInstructions( InputManager.MenuInputCodes.Ok, "OK".Translate() );
			bi.AddInstructions( InputManager.MenuInputCodes.Back, "BACK".Translate() );
			this.Layout.AddControl( bi );

			// The layout gets its own cancel handler as well, so Back also works outside the
			// button group.
			this.Layout.OnCancel += delegate( Layout l, PlayerIndex p )
			{
				this.Back();

				return true;
			};
		}

		void HowToPlayButtonClick( Quasar.GUI.Controls.GroupControls.Button button, PlayerIndex whoPressed )
		{
			BaseGame.Instance.NextGameSection = new HowToPlaySection( this.Id, ExtendedGameTemplate.Template );
		}

		private void Back()
		{
			BaseGame.Instance.GoToMainScreen();
		}

		public override void MainLoop()
		{
			// Set on every pass, not only on entry.
			Player.SetPresence( GamerPresenceMode.AtMenu );

			base.MainLoop();
		}
	}
}
