/*
 * Shows an end-of-game panel with the player's total score and its all-time world ranking. The
 * constructor lays out two rows of text, each a left-aligned title 15% of the GUI width left of
 * centre paired with a right-aligned value 15% to the right. The panel starts inactive and hidden.
 * Show fills in the values from the current single-player game and then makes the panel visible
 * and active, so it must run after that game's score is final.
 */
using Microsoft.Xna.Framework;
using Quasar.GameUtils.Logic.Mode;
using AvatAAAH.Scores;
using Quasar;
using Quasar.Global;
using Quasar.Meshes;
using Quasar.GameUtils.Scores;
using Quasar.GameUtils.Template;
using Quasar.Meshes.Text;
using Quasar.Language;
using Quasar.Shaders;
using AvatAAAH.Logic.Mode.SinglePlayer;
using Microsoft.Xna.Framework.Graphics;
using Quasar.Textures;
using Quasar.GUI;
using Microsoft.Xna.Framework.Input;

namespace AvatAAAH.Items.Game.HUD {
    class GameOverItem : RenderItem {
        private long startTime;
        private TextMesh totalScoreTitle;
        private TextMesh totalScore;
        private TextMesh worldRankingTitle;
        private TextMesh worldRanking;

        public GameOverItem() {
            totalScoreTitle = new TextMesh(GameTemplate.StandardFont,
                new TextDrawProperties(HorizontalAlignment.Left), 64, false);
            totalScoreTitle.Text = LanguageManager.Strings.TOTAL_SCORE.Translate();
            totalScoreTitle.Offset = new Vector2(-Engine.GUIWidth*0.15f, -64);
            addMesh(totalScoreTitle);
            worldRankingTitle = new TextMesh(GameTemplate.StandardFont, new TextDrawProperties(HorizontalAlignment.Left),
                64, false);
            worldRankingTitle.Text = LanguageManager.Strings.WORLD_RANKING.Translate();
            worldRankingTitle.Offset = new Vector2(-Engine.GUIWidth*0.15f, -128);
            addMesh(worldRankingTitle);
            totalScore = new TextMesh(GameTemplate.StandardFont, new TextDrawProperties(HorizontalAlignment.Right),
                64, true);
            totalScore.Offset = new Vector2(Engine.GUIWidth*0.15f, -64);
            addMesh(totalScore);
            worldRanking = new TextMesh(GameTemplate.StandardFont, new TextDrawProperties(HorizontalAlignment.Right), 64, true);
            worldRanking.Offset = new Vector2(Engine.GUIWidth*0.15f, -128);
            addMesh(worldRanking);
            // Nothing draws or updates until Show is called.
            Active = false;
            Visible = false;
        }

        public void Show() {
            // Show expects the current game to be single-player, because the cast gives null for
            // any other game type.
            SinglePlayerGameData cgd = GameManager.CurrentGame as SinglePlayerGameData;
            // Setting Length to 0 empties the builder so that calling Show again replaces the old
            // values instead of adding to them.
            totalScore.StringBuilder.Length = 0;
            totalScore.StringBuilder.AppendNumber(cgd.Score, AppendNumberOptions.ForceZeroDigits);
            worldRanking.StringBuilder.Length = 0;
            GameHighscore gh;
            GameHighscore gh2;
            int rank = GameScoreManager.Instance.ScoreOrganizer.PositionForScore(cgd.Score,
                Quasar.GameUtils.Scores.ScorePeriod.AllTime, out gh, out gh2) + 1;
            worldRanking.StringBuilder.AppendNumber(rank, AppendNumberOptions.ForceZeroDigits);
            GameMath.OrdinalFor(rank, worldRanking.StringBuilder);
            startTime = Timer.DefaultTimer.TotalTime;
            Visible = true;
            Active = true;
        }

        protected override void DoUpdate() {
            base.DoUpdate();
        }
    }
}
