/*
 * Shows the high score table in a menu layout with a Back hint. The screen returns to the main
 * menu when either the table or the layout reports a cancel. Each loop pass also marks player
 * presence as at a menu before running the base loop.
 */
using System;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Quasar.Scenes;
using Quasar.Render;
using Quasar.Items._2D;
using AvatAAAH.Scores;
using Quasar.GameUtils.Game;
using Quasar.GameUtils.Sections;
using Quasar.GUI;
using Quasar.Meshes;
using Quasar.GameUtils.Template.Controls;
using Quasar.Language;
using Quasar.GUI.Controls;
using AvatAAAH.Template;
using Quasar.Input;

namespace AvatAAAH.Sections
{
    class HighScoresSection : GUISection
    {
        private ProHighscores<GameHighscore> highScores;

        public HighScoresSection()
            : base(ExtendedGameState.HighScores, new Layout("",LanguageManager.Texts["HIGH_SCORES_CAPS"], ExtendedGameTemplate.Template))
        {
            highScores = new ProHighscores<GameHighscore>(GameScoreManager.Instance,Layout);
            // Both the table's cancel and the layout's cancel end in GoBack, so either route
            // leaves the screen.
            highScores.OnCancel += new Action<ProHighscores<GameHighscore>, Microsoft.Xna.Framework.PlayerIndex>(highScores_OnCancel);

            Layout.AddControl(highScores);

            ButtonInstructions bi=new ButtonInstructions(Layout);
            bi.AddInstructions(InputManager.MenuInputCodes.MI_CANCEL, LanguageExtender.Translate("BACK"));
            
            Layout.AddControl(bi);
            Layout.OnCancel+=new Func<Layout, Microsoft.Xna.Framework.PlayerIndex, bool>(OnCancel);
        }

        void highScores_OnCancel(ProHighscores<GameHighscore> arg1, PlayerIndex arg2)
        {
            GoBack();
        }

        bool OnCancel(Layout layout, PlayerIndex whoPressed)
        {
            GoBack();
            return true;
        }

        private void GoBack()
        {
            // Picks the main menu by id instead of by building a section object.
            BaseGame.Instance.NextGameSectionId = (int)GameState.MainMenu;
        }

        public override void MainLoop()
        {
            // Presence is set on every loop pass, not just once.
            Quasar.GameUtils.Player.Player.SetPresence(Quasar.GameUtils.Game.GamerPresenceMode.AtMenu);
            base.MainLoop();
        }
    }
}
