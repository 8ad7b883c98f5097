/*
 * Builds the stage HUD as a tree of child render items: one PlayerDetails panel for each player
 * the stage has at construction, plus a level label and a gravity label stacked in the top-left
 * corner. The code treats the GUI origin as the screen centre, so the left edge is -GUIWidth/2 and
 * the top is +GUIHeight/2. Score changes (multiplayer only) and player removals both re-run
 * PlaceDetails, which orders the panels and moves them to their slots. Dispose unhooks both
 * handlers before disposing the panels and the base.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Quasar;
using Quasar.Global;
using Quasar.GameUtils.Logic;
using Quasar.GameUtils.Logic.Mode;
using AvatAAAH.Logic.Stage;
using AvatAAAH.Logic.Mode.Multiplayer;

namespace AvatAAAH.Items.Game.HUD
{
    /// <summary>
    /// The stage HUD: a panel per player (bottom, sorted by score in multiplayer), the level and the gravity (top left).
    /// </summary>
    class HUDItem : RenderItem
    {
        private static readonly Vector2 PLAYER_SIZE = new Vector2(280, 64);
        private static readonly Vector2 LABEL_SIZE = new Vector2(220, 48);
        private const float GAP = 20;
        private const float MARGIN = 64;

        private Stage stage;
        private MultiplayerGameData mgd;
        private List<PlayerDetails> details = new List<PlayerDetails>();
        /// <summary>
        /// A reused buffer, refilled by GetSortedScores on each PlaceDetails call, so no list is
        /// allocated per score change.
        /// </summary>
        private List<ScoreManager.ScoreData> sortedScores = new List<ScoreManager.ScoreData>(4);
        private LevelInfo levelInfo;
        private GravityInfo gravityInfo;

        public HUDItem(Stage stage)
        {
            this.stage = stage;

            foreach (Player player in stage.Players)
            {
                PlayerDetails pd = new PlayerDetails(PLAYER_SIZE, player);
                details.Add(pd);
                addChild(pd);
            }

            levelInfo = new LevelInfo(LABEL_SIZE, stage);
            // Corner placement by the label's centre. If Size is the 220x48 LABEL_SIZE on a
            // 1280x720 GUI: x = -640 + 64 + 110 = -466 and y = 360 - 64 - 24 = 272.
            levelInfo.Transform.Translation = new Vector3(-Engine.GUIWidth * 0.5f + MARGIN + levelInfo.Size.X * 0.5f,
                Engine.GUIHeight * 0.5f - MARGIN - levelInfo.Size.Y * 0.5f, 0);
            addChild(levelInfo);

            gravityInfo = new GravityInfo(LABEL_SIZE, stage);
            // The gravity label sits directly under the level label, one label height plus GAP
            // lower, which is 48 + 20 = 68 units for a 48-high label.
            gravityInfo.Transform.Translation = levelInfo.Transform.Translation - new Vector3(0, levelInfo.Size.Y + GAP, 0);
            addChild(gravityInfo);

            // Null outside a multiplayer game: then no score handler is hooked, and PlaceDetails
            // keeps the stage's player order.
            mgd = GameManager.CurrentGame as MultiplayerGameData;
            if (mgd != null)
                mgd.OnScoresChanged += mgd_OnScoresChanged;
            stage.OnPlayerRemoved += stage_OnPlayerRemoved;

            // Forced, so the panels start at their slots instead of sliding in from wherever they
            // were created.
            PlaceDetails(true);
        }

        private void mgd_OnScoresChanged()
        {
            PlaceDetails(false);
        }

        private void stage_OnPlayerRemoved(Player player)
        {
            // Linear search; only the first panel whose Player matches is removed.
            PlayerDetails removed = null;
            foreach (PlayerDetails pd in details)
            {
                if (pd.Player == player)
                {
                    removed = pd;
                    break;
                }
            }

            // A player without a panel is ignored, and the layout is left as it is.
            if (removed != null)
            {
                details.Remove(removed);
                removeChild(removed);
                removed.Dispose();
                // The remaining panels close the gap by sliding, not jumping.
                PlaceDetails(false);
            }
        }

        /// <summary>
        /// Lays the player panels out along the bottom, best score first in multiplayer; slides them unless forced.
        /// </summary>
        private void PlaceDetails(bool force)
        {
            List<PlayerDetails> ordered = new List<PlayerDetails>(details.Count);
            if (mgd != null)
            {
                // Best score first: for each score, the panel whose player's Selection.Id, cast to
                // uint, equals PlayerId. The Contains check keeps a panel from being placed twice
                // if two scores carry the same id.
                mgd.ScoreManager.GetSortedScores(sortedScores);
                foreach (ScoreManager.ScoreData sd in sortedScores)
                    foreach (PlayerDetails pd in details)
                        if ((uint)pd.Player.Selection.Id == sd.PlayerId && !ordered.Contains(pd))
                            ordered.Add(pd);
            }
            // Panels with no matching score (and every panel outside multiplayer) follow in
            // creation order, so each panel gets exactly one slot.
            foreach (PlayerDetails pd in details)
                if (!ordered.Contains(pd))
                    ordered.Add(pd);

            for (int i = 0; i < ordered.Count; i++)
            {
                PlayerDetails pd = ordered[i];
                // Slot i lies i * (width + GAP) right of the first one. For 280-wide panels, slot
                // 2's centre is 64 + 140 + 2 * 300 = 804 units from the left edge. All panels
                // share one row at MARGIN above the bottom.
                Vector3 position = new Vector3(
                    -Engine.GUIWidth * 0.5f + MARGIN + pd.Size.X * 0.5f + i * (pd.Size.X + GAP),
                    -Engine.GUIHeight * 0.5f + MARGIN + pd.Size.Y * 0.5f, 0);

                if (force)
                    pd.ForceTargetTranslation(position);
                else
                    pd.SetTargetTranslation(position);
            }
        }

        public override void Dispose()
        {
            // Without unhooking, the longer-lived game data and stage would keep calling
            // PlaceDetails on this disposed item through their events.
            if (mgd != null)
                mgd.OnScoresChanged -= mgd_OnScoresChanged;
            stage.OnPlayerRemoved -= stage_OnPlayerRemoved;

            foreach (PlayerDetails pd in details)
                pd.Dispose();

            base.Dispose();
        }
    }
}
