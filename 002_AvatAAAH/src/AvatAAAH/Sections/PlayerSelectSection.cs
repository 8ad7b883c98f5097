/*
 * Runs the multiplayer sign-in screen. The required sign-in level depends on the chosen
 * multiplayer mode, and local play needs at least two players. Accepting stores the valid players
 * in the setup and the input mapping and starts the game. Local play then prepares a round and
 * goes to loading, while LAN and online modes open a session and move to mode selection or
 * joining. Cancelling returns to the multiplayer type screen.
 */
using System;
using Quasar;
using Quasar.GUI;
using Quasar.Input;
using Quasar.Language;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Quasar.GUI.Controls;
using AvatAAAH.Template;
using Quasar.GameUtils.Template.Controls;
using Quasar.GameUtils.Sections;
using AvatAAAH.Logic.Mode;
using Quasar.GameUtils.Logic.Mode;
using AvatAAAH.Logic.Mode.Multiplayer;
using Quasar.GameUtils.Game;
using Quasar.GameUtils.Network;

namespace AvatAAAH.Sections
{
    class PlayerSelectSection : GUISection
    {
        private PlayerSelect playerSelect;
        public PlayerSelect PlayerSelect { get { return playerSelect; } }

        public PlayerSelectSection()
            : base(ExtendedGameState.PlayerSelect, new Layout("PlayerSelect", "PLAYER_SELECT".Translate(), ExtendedGameTemplate.Template))
        {
            playerSelect = new PlayerSelect(Layout);

            // The multiplayer mode is read from here, so the current setup must be a
            // MultiplayerGameSetup when this section is built.
            var setup = GameManager.CurrentSetup as MultiplayerGameSetup;

            switch (setup.MultiplayerMode)
            {
                case MultiplayerModes.Local:
                    playerSelect.PlayerLevel = PlayerLevel.SignedIn;
                    // Only local play sets a minimum, so at least two signed-in players are needed
                    // before it can be accepted.
                    playerSelect.MinimumPlayers = 2;
                    break;
                case MultiplayerModes.Online:
                    playerSelect.PlayerLevel = PlayerLevel.Online;
                    break;
                case MultiplayerModes.Invited:
                    playerSelect.PlayerLevel = PlayerLevel.Online;
                    break;
                case MultiplayerModes.LAN:
                    playerSelect.PlayerLevel = PlayerLevel.SignedIn;
                    break;
            }

            playerSelect.HasTimeout = true;
            playerSelect.OnAccept += new Func<PlayerSelect, bool>(playerSelect_OnAccept);
            playerSelect.OnCancel += new Func<PlayerSelect, bool>(playerSelect_OnCancel);
            Layout.AddControl(playerSelect);

            ButtonInstructions buttonInstructions = new ButtonInstructions(Layout);
            buttonInstructions.AddInstructions(InputManager.MenuInputCodes.A, "SIGN_IN".Translate());
            buttonInstructions.AddInstructions(InputManager.MenuInputCodes.B, "BACK".Translate());
            Layout.AddControl(buttonInstructions);
        }

        private bool playerSelect_OnCancel(PlayerSelect playerSelect)
        {
            BaseGame.Instance.NextGameSection = new MultiplayerTypeSelectSection();
            return true;
        }

        private bool playerSelect_OnAccept(PlayerSelect playerSelect)
        {
            MultiplayerGameSetup setup = GameManager.CurrentSetup as MultiplayerGameSetup;

            // Players are stored and input indices mapped before StartGame, which both branches
            // below call.
            setup.SetPlayers(playerSelect.ValidPlayers);
            InputManager.SetIndices(playerSelect.ValidPlayers);

            switch (setup.MultiplayerMode)
            {
                case MultiplayerModes.Local:

                    // Local games have no network session, so the first round is prepared right
                    // away and the game goes straight to loading.
                    GameManager.StartGame();
                    GameManager.PrepareNextRound();
                    BaseGame.Instance.NextGameSectionId = ExtendedGameState.Loading;
                    break;

                default:
                    GameManager.StartGame();
                    // Session setup needs the persistent data as MultiplayerPersistentGameData.
                    // LAN opens a LAN session, while Online and Invited both open an Online
                    // session. Only Invited goes to the join screen instead of mode selection.
                    var pgd = GameManager.PersistentData as MultiplayerPersistentGameData;

                    switch (setup.MultiplayerMode)
                    {
                        case MultiplayerModes.LAN:
                            pgd.InitOnline(SessionType.LAN);
                            BaseGame.Instance.NextGameSection = new MultiplayerModeSelectSection();
                            break;
                        case MultiplayerModes.Online:
                            pgd.InitOnline(SessionType.Online);
                            BaseGame.Instance.NextGameSection = new MultiplayerModeSelectSection();
                            break;
                        case MultiplayerModes.Invited:
                            pgd.InitOnline(SessionType.Online);
                            BaseGame.Instance.NextGameSection = new MultiplayerJoinGameSection();
                            break;
                    }
                    break;
            }

            return true;
        }
    }
}
