/*
 * Builds the game's visual item for each GUI control by testing the control's type in a fixed
 * order, and falls back to the base template for any other control. Layouts get the game's own
 * title item. Menu buttons and selectors are also positioned by PlaceButton, which stacks the
 * buttons of one group in a column according to their index in that group.
 */
using Microsoft.Xna.Framework;
using Quasar;
using Quasar.Global;
using Quasar.GUI;
using Quasar.GUI.Controls.GroupControls;
using Quasar.GameUtils.Template;
using Quasar.GameUtils.Template.Controls;
using AvatAAAH.Scores;
using AvatAAAH.Template.Controls;

namespace AvatAAAH.Template {
    // The game's GUI look: the game's items for the menu buttons and selectors, the layout title and the game's controls.
    class ExtendedGameTemplate : GameTemplate {
        public const string Template = "AvatAAAH";

        private const float ButtonSpacing = 12;

        public override RenderItem CreateItem(Control control) {
            // Selector is tested before Button because it is passed to PlaceButton as a Button.
            // Checked later, it would match the Button test and get a plain button item.
            Selector selector = control as Selector;
            if (selector != null) {
                return PlaceButton(new MenuSelectorItem(selector), selector);
            }
            Button button = control as Button;
            if (button != null) {
                return PlaceButton(new MenuButtonItem(button), button);
            }
            QuickJoinStatus quickJoin = control as QuickJoinStatus;
            if (quickJoin != null) {
                return new QuickJoinStatusItem(quickJoin);
            }
            JoinGameStatus joinGame = control as JoinGameStatus;
            if (joinGame != null) {
                return new JoinGameStatusItem(joinGame);
            }
            Lobby lobby = control as Lobby;
            if (lobby != null) {
                return new LobbyItem(lobby);
            }
            FindGames findGames = control as FindGames;
            if (findGames != null) {
                return new FindGamesItem(findGames);
            }
            StageLoader loader = control as StageLoader;
            if (loader != null) {
                return new StageLoaderItem(loader);
            }
            PlayerSelect playerSelect = control as PlayerSelect;
            if (playerSelect != null) {
                return new PlayerSelectItem(playerSelect);
            }
            ProHighscores<GameHighscore> highscores = control as ProHighscores<GameHighscore>;
            if (highscores != null) {
                return new HighscoresItem(highscores);
            }
            return base.CreateItem(control);
        }

        public override RenderItem CreateTitle(Layout layout) {
            return new ExtendedLayoutTitle(layout);
        }

        //Buttons of a group in a column under the title
        private static RenderItem PlaceButton(RenderItem item, Button button) {
            // A button outside any group takes slot 0. IndexOf gives -1 for a button missing from
            // its group's children, which places it one slot above the first.
            int index = button.Group != null ? button.Group.Children.IndexOf(button) : 0;
            Vector2 size = button.Size;
            // With a GUI 1280 wide and 720 high and a 400x48 button, x = -576 + 200 = -376, so
            // every row shares the same left edge. y = 144 - index * 60, so the button at index 2
            // lands at 24.
            item.Transform.Translation = new Vector3(-Engine.GUIWidth * 0.45f + size.X * 0.5f, Engine.GUIHeight * 0.2f - index * (size.Y + ButtonSpacing), 0);
            return item;
        }
    }
}
