/*
 * Menu for choosing how to enter an online multiplayer game: quick join, host a public or private
 * game, or find a game. Each button switches screens by assigning
 * BaseGame.Instance.NextGameSection. The two host buttons first ask the Online object to set up a
 * session and open the lobby only if that succeeds; otherwise they show an error message and stay
 * here. Cancelling from either the button group or the whole layout returns to
 * MultiplayerTypeSelectSection.
 */
using Quasar;
using Quasar.GUI;
using Quasar.GameUtils.Player;
using Quasar.GameUtils.Sections;
using Quasar.GameUtils.Logic.Mode;
using AvatAAAH.Logic.Mode;
using Quasar.GUI.Controls.GroupControls;
using Quasar.Input;
using Quasar.GUI.Controls;
using Microsoft.Xna.Framework;
using Quasar.GameUtils.Game;
using Quasar.Language;
using Quasar.GameUtils.Template;
using static AvatAAAH.Logic.Mode.Multiplayer.Online;
using AvatAAAH.Logic.Mode.Multiplayer;
using AvatAAAH.Template;

namespace AvatAAAH.Sections {
    class MultiplayerModeSelectSection : GUISection {

        /// <summary>
        /// Builds the four buttons inside one group, the Select/Back hints, and both cancel hooks.
        /// </summary>
        public MultiplayerModeSelectSection()
            : base(ExtendedGameState.MultiplayerModeSelect, new Layout("Menu", LanguageManager.Texts["MULTIPLAYER_TITLE"], ExtendedGameTemplate.Template)) {
            Group mainGroup = new Group(Layout);
            mainGroup.SetId("MainMenuGroup");
            Layout.AddButton(mainGroup, "QuickJoin", "QUICK_JOIN".Translate(), QuickJoinButtonClick);
            Layout.AddButton(mainGroup, "HostPublic", "HOST_PUBLIC_GAME".Translate(), HostPublicGameButtonClick);
            Layout.AddButton(mainGroup, "HostPrivate", "HOST_PRIVATE_GAME".Translate(), HostPrivateGameButtonClick);
            Layout.AddButton(mainGroup, "Find", "FIND_GAME".Translate(), FindGameButtonClick);
            mainGroup.OnCancel += GroupCancel;
            Layout.AddControl(mainGroup);
            ButtonInstructions bi = new ButtonInstructions(Layout);
            bi.AddInstructions(InputManager.MenuInputCodes.Select, "OK".Translate());
            bi.AddInstructions(InputManager.MenuInputCodes.Back, "BACK".Translate());
            Layout.AddControl(bi);
            Layout.OnCancel += LayoutCancel;
        }

        /// <summary>
        /// Both cancel handlers go back and return true.
        /// </summary>
        public bool LayoutCancel(Layout layout, Microsoft.Xna.Framework.PlayerIndex whoPressed) {
            Back();
            return true;
        }

        public bool GroupCancel(Group group, Microsoft.Xna.Framework.PlayerIndex whoPressed) {
            Back();
            return true;
        }

        private void Back() {
            BaseGame.Instance.NextGameSection = new MultiplayerTypeSelectSection();
        }

        public void QuickJoinButtonClick(Button button, Microsoft.Xna.Framework.PlayerIndex whoPressed) {
            BaseGame.Instance.NextGameSection = new MultiplayerQuickJoinSection();
        }

        /// <summary>
        /// The public and private host handlers differ only in the HostMode passed to
        /// SetupMultiplayer. A false result keeps this screen open and shows ERROR_HOST_GAME.
        /// </summary>
        public void HostPublicGameButtonClick(Button button, Microsoft.Xna.Framework.PlayerIndex whoPressed) {
            MultiplayerPersistentGameData pd = GameManager.PersistentData as MultiplayerPersistentGameData;
            bool result = pd.Online.SetupMultiplayer(HostMode.Public);
            if (result) {
                BaseGame.Instance.NextGameSection = new MultiplayerLobbySection();
            } else {
                Layout.ShowMessage("ERROR".Translate(), "ERROR_HOST_GAME".Translate());
            }
        }

        public void HostPrivateGameButtonClick(Button button, Microsoft.Xna.Framework.PlayerIndex whoPressed) {
            MultiplayerPersistentGameData pd = GameManager.PersistentData as MultiplayerPersistentGameData;
            bool result = pd.Online.SetupMultiplayer(HostMode.Private);
            if (result) {
                BaseGame.Instance.NextGameSection = new MultiplayerLobbySection();
            } else {
                Layout.ShowMessage("ERROR".Translate(), "ERROR_HOST_GAME".Translate());
            }
        }

        public void FindGameButtonClick(Button button, Microsoft.Xna.Framework.PlayerIndex whoPressed) {
            BaseGame.Instance.NextGameSection = new MultiplayerFindSection();
        }

        /// <summary>
        /// Sets the gamer presence to the menu state on every loop before running the base loop.
        /// </summary>
        public override void MainLoop() {
            Player.SetPresence(Quasar.GameUtils.Game.GamerPresenceMode.AtMenu);
            base.MainLoop();
        }
    }
}
