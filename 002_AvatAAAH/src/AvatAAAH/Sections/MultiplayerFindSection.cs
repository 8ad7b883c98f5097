/*
 * Runs the find-games screen: a search control plus hints for searching again, joining and going
 * back. A successful join moves straight to a new lobby section. A cancel, from either the control
 * or the layout, leaves for the multiplayer mode select screen only once the search is in Found,
 * ErrorJoining or NotFound; otherwise a warning is shown. Presence is set to at-menu on every loop
 * pass.
 */
using AvatAAAH.Logic.Mode.Multiplayer;
using AvatAAAH.Logic.Stage;
using AvatAAAH.Template;
using AvatAAAH.Template.Controls;
using Microsoft.Xna.Framework.Input;
using Quasar;
using Quasar.GUI;
using Quasar.GUI.Controls;
using Quasar.Language;
using Quasar.GameUtils.Game;
using Quasar.GameUtils.Sections;
using Microsoft.Xna.Framework;

namespace AvatAAAH.Sections
{
    class MultiplayerFindSection : GUISection
    {
        private FindGames findGames;

        public MultiplayerFindSection()
	        : base(ExtendedGameState.MultiplayerFind, new Layout("Garage",LanguageManager.Texts["FIND_GAMES_TITLE"], ExtendedGameTemplate.Template))
        {
            findGames = new FindGames(Layout);
            findGames.OnJoined += new System.Action<FindGames>(OnJoined);
            findGames.OnCancel += new System.Action<FindGames, Microsoft.Xna.Framework.PlayerIndex>(OnCancel);

            Layout.AddControl(findGames);

            ButtonInstructions b = new ButtonInstructions(Layout);
            b.AddInstructions(Quasar.Input.InputManager.MenuInputCodes.MI_ATTACK, LanguageExtender.Translate("SEARCH_AGAIN"));
            b.AddInstructions(Quasar.Input.InputManager.MenuInputCodes.MI_CONFIRM, LanguageExtender.Translate("JOIN"));
            b.AddInstructions(Quasar.Input.InputManager.MenuInputCodes.MI_CANCEL, LanguageExtender.Translate("BACK"));

            Layout.AddControl(b);

            // The layout's cancel and the control's OnCancel both go through Back, so the
            // search-state check applies to each.
            Layout.OnCancel += new System.Func<Layout, PlayerIndex, bool>(LayoutCancel);
        }

        public bool LayoutCancel(Layout layout, PlayerIndex whoPressed)
        {
            Back();
            return true;
        }

        void OnJoined(FindGames findGames)
        {
            // A fresh lobby section is built for each join.
            BaseGame.Instance.NextGameSection = new MultiplayerLobbySection();
        }

        void OnCancel(FindGames findGames, PlayerIndex whoPressed)
        {
            Back();
        }

        private void Back()
        {
            // Any FindGames state other than the three listed keeps the screen open and shows the
            // search-in-progress warning.
            switch (findGames.State)
            {
                case FindGames.FindGamesState.Found:
                case FindGames.FindGamesState.ErrorJoining:
                case FindGames.FindGamesState.NotFound:
                    BaseGame.Instance.NextGameSection = new MultiplayerModeSelectSection();
                    break;
                default:
                    Layout.ShowMessage(LanguageExtender.Translate("WARNING"), LanguageExtender.Translate("SEARCH_IN_PROGRESS"));
                    break;
            }
        }

        public override void MainLoop()
        {
            Quasar.GameUtils.Player.Player.SetPresence(Quasar.GameUtils.Game.GamerPresenceMode.AtMenu);
            base.MainLoop();
        }
    }
}
