/*
 * Draws a high-score table from a ProHighscores list, with a fixed header row of translated column
 * titles and up to ten score rows created hidden at construction. Each DoUpdate shows the rows
 * that have a score and rewrites their rank, gamertag, formatted score and world-jump level. The
 * table therefore follows changes to the list without being rebuilt. Each row also writes itself
 * as one fixed-width line for text output.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Quasar;
using Quasar.Global;
using Quasar.GameUtils.Template;
using Quasar.GameUtils.Template.Controls;
using Quasar.Language;
using Quasar.Meshes.Text;
using AvatAAAH.Scores;

namespace AvatAAAH.Template.Controls {
    // The high-score table: a header and one ProHighScoreEntry row per saved score, best first
    // (rank, gamertag, score, level world-jump).
    class HighscoresItem : RenderItem {
        /// <summary>
        /// Only the first ten scores in the list are drawn.
        /// </summary>
        private const int MaxRows = 10;

        class EntryRow : RenderItem {
            public ProHighScoreEntry Entry;

            public EntryRow(float y) {
                // Column x positions are fractions of the GUI width: rank and gamertag are
                // left-aligned at -0.3 and -0.22, and score and level are right-aligned at 0.15
                // and 0.3.
                Entry.pos = AddColumn(-Engine.GUIWidth * 0.3f, y, HorizontalAlignment.Left);
                Entry.gamertag = AddColumn(-Engine.GUIWidth * 0.22f, y, HorizontalAlignment.Left);
                Entry.score = AddColumn(Engine.GUIWidth * 0.15f, y, HorizontalAlignment.Right);
                Entry.level = AddColumn(Engine.GUIWidth * 0.3f, y, HorizontalAlignment.Right);
            }

            private TextMesh AddColumn(float x, float y, HorizontalAlignment alignment) {
                TextMesh mesh = new TextMesh(GameTemplate.StandardFont, new TextDrawProperties(1, new Vector2(x, y), alignment), 32, true);
                addMesh(mesh);
                return mesh;
            }

            //One line per row on the text screen
            public override void CollectText(List<string> lines) {
                if (!Visible) return;
                // Pads rank to 6 and gamertag to 18 characters left-aligned, and score to 12 and
                // level to 8 right-aligned, so the lines form columns.
                lines.Add(string.Format("{0,-6}{1,-18}{2,12}{3,8}", Entry.pos.Text, Entry.gamertag.Text, Entry.score.Text, Entry.level.Text));
            }
        }

        private ProHighscores<GameHighscore> highscores;
        private List<EntryRow> rows = new List<EntryRow>();

        public HighscoresItem(ProHighscores<GameHighscore> highscores) {
            this.highscores = highscores;
            float lineHeight = GameTemplate.StandardFont.FontInfo.LineHeight;
            Transform.Translation = new Vector3(0, Engine.GUIHeight * 0.2f, 0);

            EntryRow header = new EntryRow(0);
            header.Entry.pos.Text = "RANK".Translate();
            header.Entry.gamertag.Text = "GAMERTAG".Translate();
            header.Entry.score.Text = "SCORE".Translate();
            header.Entry.level.Text = "LEVEL".Translate();
            header.Entry.pos.Diffuse = header.Entry.gamertag.Diffuse = header.Entry.score.Diffuse = header.Entry.level.Diffuse = GameTemplate.TitleColor;
            addChild(header);

            for (int i = 0; i < MaxRows; i++) {
                // Row i sits i + 1 line heights below the header, which is at y 0.
                EntryRow row = new EntryRow(-(i + 1) * lineHeight);
                row.Visible = false;
                addChild(row);
                rows.Add(row);
            }
        }

        protected override void DoUpdate() {
            List<GameHighscore> scores = highscores.Scores;
            for (int i = 0; i < rows.Count; i++) {
                EntryRow row = rows[i];
                // Rows beyond the number of saved scores stay hidden.
                row.Visible = i < scores.Count;
                if (!row.Visible) continue;
                GameHighscore score = scores[i];
                row.Entry.pos.StringBuilder.Length = 0;
                // Rank is the list position plus one, so the first score shows "1.".
                row.Entry.pos.StringBuilder.AppendNumber(i + 1);
                row.Entry.pos.StringBuilder.Append('.');
                row.Entry.gamertag.Text = score.Gamer;
                row.Entry.score.Text = GameMath.LongToString(score.Score, "#,0");
                row.Entry.level.StringBuilder.Length = 0;
                // Level shows as world-jump, e.g. world 3, jump 7 reads "3-7".
                row.Entry.level.StringBuilder.AppendNumber(score.World);
                row.Entry.level.StringBuilder.Append('-');
                row.Entry.level.StringBuilder.AppendNumber(score.Jump);
            }
            base.DoUpdate();
        }
    }
}
