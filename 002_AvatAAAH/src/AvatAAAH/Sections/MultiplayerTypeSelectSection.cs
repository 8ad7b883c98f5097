/*
 * Multiplayer menu offering Local, Xbox Live and System Link play. Each choice records the
 * controller that pressed it, stores a MultiplayerGameSetup with the matching mode in GameManager,
 * and requests the PlayerSelect section. Xbox Live and System Link are blocked in trial mode by a
 * dialog whose left button offers a purchase. Cancel on either the button group or the layout
 * returns to the main screen. MainLoop sets the at-menu presence on every pass.
 */
using AvatAAAH.Logic.Mode;
using AvatAAAH.Logic.Mode.Multiplayer;
using AvatAAAH.Template;
using Quasar.Input;
using Quasar.Language;
using Quasar.GameUtils.Game;
using Quasar.GameUtils.Player;
using Quasar.GameUtils.Sections;
using Quasar.GameUtils.Logic.Mode;
using Quasar.GUI;
using Quasar.GUI.Controls;
using Quasar.GUI.Controls.GroupControls;
using Microsoft.Xna.Framework;

namespace AvatAAAH.Sections
{
    class MultiplayerTypeSelectSection : GUISection
    {
        public MultiplayerTypeSelectSection() : base(ExtendedGameState.MultiplayerTypeSelect, new Layout("", "MULTIPLAYER".Translate(), ExtendedGameTemplate.Template))
        {
            // Clears stored controller indices on entry. Each button handler then sets the index
            // of the controller that pressed it.
            InputManager.ClearIndices();

            Group mainMenuGroup = new Group(Layout);
            mainMenuGroup.SetId("MainMenuGroup");

            Layout.AddButton(mainMenuGroup, "Local", "LOCAL".Translate(), LocalButtonClick);
            Layout.AddButton(mainMenuGroup, "XboxLive", "XBOX_LIVE".Translate(), XboxLiveButtonClick);
            Layout.AddButton(mainMenuGroup, "SystemLink", "SYSTEM_LINK".Translate(), SystemLinkButtonClick);

            // Both this group handler and the layout handler below route cancel to Back and return
            // true.
            mainMenuGroup.OnCancel += (g2,p) =>
            {
                Back();
                return true;
            };

            Layout.AddControl(mainMenuGroup);

            ButtonInstructions instructions = new ButtonInstructions(Layout);
            instructions.AddInstructions(InputManager.MenuInputCodes.Accept, "OK".Translate());
            instructions.AddInstructions(InputManager.MenuInputCodes.Back, "BACK".Translate());

            Layout.AddControl(instructions);
            
            Layout.OnCancel += (l,p) =>
	        {
				Back();
				
                return true;
	        };
        }

        private void LocalButtonClick(Button button, PlayerIndex whoPressed)
        {
			// Local play is not gated on trial mode, unlike the two networked options.
			InputManager.SetIndex(whoPressed);

            MultiplayerGameSetup setup = new MultiplayerGameSetup(MultiplayerModes.Local);

            Quasar.GameUtils.Logic.Mode.GameManager.SetSetup (setup);

            // The section change is requested through NextGameSectionId rather than performed
            // inside this handler.
            BaseGame.Instance.NextGameSectionId = ExtendedGameState.PlayerSelect;
        }

        private void XboxLiveButtonClick(Button button, PlayerIndex whoPressed)
        {
            // In trial mode no setup is stored and no section change is requested. Only the dialog
            // appears.
            if (PlatformInterface.Instance.IsTrial)
            {
                Layout.ShowDialog("TRIAL_MODE".Translate(), "MULTIPLAYER_NOT_AVAILABLE_TRIAL".Translate(),
                                  DialogOptions.Ok, OnTrialDialog);
            }
            else
            {
				InputManager.SetIndex(whoPressed);
                MultiplayerGameSetup setup = new MultiplayerGameSetup(MultiplayerModes.Online);

                Quasar.GameUtils.Logic.Mode.GameManager.SetSetup(setup);

                BaseGame.Instance.NextGameSectionId = ExtendedGameState.PlayerSelect;
            }
        }

        private void SystemLinkButtonClick(Button button, PlayerIndex whoPressed)
        {
            if (PlatformInterface.Instance.IsTrial)
            {
                Layout.ShowDialog("TRIAL_MODE".Translate(), "MULTIPLAYER_NOT_AVAILABLE_TRIAL".Translate(),
                                  DialogOptions.Ok, OnTrialDialog);
            }
            else
            {
				InputManager.SetIndex(whoPressed);
                MultiplayerGameSetup setup = new MultiplayerGameSetup(MultiplayerModes.LAN);

                Quasar.GameUtils.Logic.Mode.GameManager.SetSetup(setup);

                BaseGame.Instance.NextGameSectionId = ExtendedGameState.PlayerSelect;
            }
        }

        private void OnTrialDialog(DialogResult result, PlayerIndex whoPressed)
        {
            // Only the left button starts the purchase flow. Any other result just closes the
            // dialog and leaves the menu as it was.
            if (result == DialogResult.LeftButton)
            {
                PlatformInterface.Instance.TryBuy(whoPressed, Layout);
            }
        }

        private void Back()
        {
            BaseGame.Instance.GoToMainScreen();
        }

        public override void MainLoop()
        {
            // Runs on every MainLoop pass, so presence stays at the menu state for as long as this
            // section is active.
            Player.SetPresence(GamerPresenceMode.AtMenu);
            
            base.MainLoop();
        }
    }
}
