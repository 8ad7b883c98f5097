/*
 * Draws one player's HUD panel and keeps it current. The panel holds a tinted background, the
 * player's picture and the live score. In a single-player game it also shows a row of hearts for
 * lives and a world-rank badge. The constructor builds the meshes once. Each DoUpdate then
 * rewrites the score, looks up the rank again if the score changed, rebuilds the hearts and plays
 * particles and a sound when lives go down or up. The panel also slides toward a target position
 * set from outside. The current game must be either SinglePlayerGameData or MultiplayerGameData,
 * because DoUpdate reads the score from whichever of the two is present.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Quasar.Global;
using Quasar.GUI;
using Quasar.Meshes;
using Quasar.Meshes.Text;
using Quasar.Shaders;
using Quasar.Textures;
using Quasar.Input;
using Quasar;
using Quasar.Audios;
using AvatAAAH.Scores;
using AvatAAAH.Logic;
using AvatAAAH.Logic.Stage;
using AvatAAAH.Logic.Mode.SinglePlayer;
using AvatAAAH.Logic.Mode.Multiplayer;
using Quasar.GameUtils.Logic.Mode;
using Quasar.GameUtils.Game;
using Quasar.GameUtils.Scores;
using System.Linq;
using Quasar.GameUtils.Template;
using Quasar.Particles;

namespace AvatAAAH.Items.Game.HUD {
    class PlayerDetails : RenderItem {
        private Player player;
        private TextMesh score;
        private SinglePlayerGameData cgd;
        private MultiplayerGameData mgd;
        private RectangleListMesh hearts;
        private Vector2 size;
        private ParticleSystem loseHeartParticles;
        private ParticleSystem extraHeartParticles;
        private int lastLives;
        private Vector3 targetTranslation;
        private RenderItem worldRanking;
        private TextMesh worldRankText;
        private SimpleAudio extraHeartSound;
        private SimpleAudio loseHeartSound;

        public Player Player {
            get { return player; }
        }

        public Vector2 Size {
            get { return size; }
        }

        /// <summary>
        /// Snaps the panel to the position and makes that position the target, so there is no
        /// slide. SetTargetTranslation only moves the target, and the panel slides there over the
        /// following updates.
        /// </summary>
        public void ForceTargetTranslation(Vector3 vec) {
            Transform.Translation = vec;
            SetTargetTranslation(vec);
        }

        public void SetTargetTranslation(Vector3 vec) {
            targetTranslation = vec;
        }

        /// <summary>
        /// Starts at -1 so that the first rank lookup, made in the constructor, runs for any real
        /// score.
        /// </summary>
        private long lastScore = -1;
        
        public PlayerDetails(Vector2 size, Player player) {
            this.player = player;
            this.size = size;
            float[] enslargements = new float[] { 16f, 16f, 16f, 16f };
            // The background is 10% taller than the requested size. For example, a size of (300,
            // 60) gives a background of (300, 66).
            Vector2 realSize = size * new Vector2(1, 1.1f);
            BorderedRectangle bgborder = new BorderedRectangle(TextureManager.Textures["HUD/HUDSmall"],
                realSize + new Vector2(4),
                enslargements);
            bgborder.Diffuse = Vector3.Zero;
            // This black square is 8 units larger than the picture drawn at the same offset, so it
            // shows as a frame around the picture.
            Sized2DRectangleMesh picBg = new Sized2DRectangleMesh(new Vector2(size.Y) + 
                new Vector2(8), Vector3.Zero);
            // Puts the picture near the left end. For a size of (300, 60), x = 20 - 150 + 30 =
            // -100.
            picBg.Offset = new Vector2(20 + size.X*-0.5f + size.Y*0.5f, 10);
            addMesh(picBg);
            BorderedRectangle bg = new BorderedRectangle(TextureManager.Textures["HUD/HUDSmall"],
                realSize,
                enslargements);
            bg.FirstMaterial.SetTexture(1, TextureManager.Textures["HUD/HUDPattern2"]);
            bg.FirstMaterial.AddFloatParameter(40f);
            bg.FirstMaterial.AddFloatParameter(40f);
            bg.Shader = Quasar.Shaders.ShaderManager.Shaders["HUDRectangle"];
            addMesh(bg);
            // Only local and network players get a picture. Any other kind of player shows just
            // the empty black frame.
            if (player is LocalPlayer) {
                LocalPlayer lop = player as LocalPlayer;
                Sized2DRectangleMesh bgpic = new Sized2DRectangleMesh(new Vector2(size.Y),
                    Quasar.GameUtils.Player.Player.GetPlayerPicture(lop.Owner));
                bgpic.Offset = picBg.Offset;
                addMesh(bgpic);
            }
            else if (player is NetworkPlayer) {
                NetworkPlayer np = player as NetworkPlayer;
                Sized2DRectangleMesh bgpic = new Sized2DRectangleMesh(new Vector2(size.Y),
                    Quasar.GameUtils.Player.Player.GetPlayerPicture(np.NetworkSelection.Gamer.Gamer));
                bgpic.Offset = picBg.Offset;
                addMesh(bgpic);
            }
            score = new TextMesh(GameTemplate.StandardFont, new TextDrawProperties(1,
                HorizontalAlignment.Right), 10, true);
            score.Offset = new Vector2(size.X * 0.5f - 14, 4);
            score.Diffuse = Vector3.Zero;
            score.Alpha = 0.8f;
            addMesh(score);
            // At most one of these casts succeeds. The hearts, particles, sounds and rank badge
            // exist only for single-player games, and their fields stay null otherwise.
            cgd = GameManager.CurrentGame as SinglePlayerGameData;
            mgd = GameManager.CurrentGame as MultiplayerGameData;
            if (cgd != null) {
                hearts = new RectangleListMesh(10);
                hearts.Shader = ShaderManager.Shaders["GUI"];
                hearts.Texture = TextureManager.Textures["Heart"];
                addMesh(hearts);
                loseHeartParticles = ParticleSystem.Load("LoseHeart");
                addChild(loseHeartParticles);
                extraHeartParticles = ParticleSystem.Load("ExtraHeart");
                addChild(extraHeartParticles);
                // Starting from the current lives means the first update plays no gain or loss
                // effect.
                lastLives = cgd.Lives;
                loseHeartSound = new SimpleAudio(SoundEffectManager.SoundEffects["LoseHeart"]);
                extraHeartSound = new SimpleAudio(SoundEffectManager.SoundEffects["ExtraHeart"]);
            }
            if (cgd != null) {
                worldRanking = new RenderItem();
                addChild(worldRanking);
                Sized2DRectangleMesh rankBg = new Sized2DRectangleMesh(new Vector2(100), TextureManager.Textures["HUD/HUDIcons"]);
                rankBg.SetTile(2, 1, 4);
                rankBg.Offset = new Vector2(rankBg.Size.X*0.4f, rankBg.Size.Y*0.4f);
                worldRanking.addMesh(rankBg);
                worldRankText = new TextMesh(GameTemplate.TitleFont, new TextDrawProperties(HorizontalAlignment.Left),
                    10, true);
                worldRankText.Offset = new Vector2(20, GameTemplate.TitleFont.FontInfo.LineHeight*0.5f);
                worldRanking.addMesh(worldRankText);
                // The rank badge is a child item placed above the panel's left side and scaled to
                // 0.75, so it moves with the panel.
                worldRanking.Transform.Translation = new Vector3(realSize.X*-0.47f, realSize.Y*1.5f, 0);
                worldRanking.Transform.Scale = new Vector3(0.75f);
                updateWorldRank();
            }
            // Converts the lane colour to HSV, keeps the hue, cuts saturation to 60% and raises
            // value by 20%, then converts back to RGB to tint the background.
            bg.Diffuse = GameMath.HSVtoRGB(GameMath.RGBToHSV(GameGlobals.LaneColor(player.Selection.Lane)) * new Vector3(1, 0.6f, 1.2f));
        }

        /// <summary>
        /// The particle systems are children and are not handled here.
        /// </summary>
        public override void Dispose() {
            if (loseHeartSound != null) {
                loseHeartSound.Dispose();
                loseHeartSound = null;
            }
            if (extraHeartSound != null) {
                extraHeartSound.Dispose();
                extraHeartSound = null;
            }
            base.Dispose();
        }

        protected void updateWorldRank() {
            // The lookup is skipped while the score is unchanged since the last update, so the
            // score organizer is asked only when the score moves.
            if (cgd != null && cgd.Score != lastScore) {
                // Trial mode shows the fixed word TRIAL in place of a number.
                if (PlatformInterface.Instance.IsTrial) {
                    worldRankText.Text = "TRIAL";
                    return;
                }
                GameHighscore gh;
                GameHighscore gh2;
                int rank = GameScoreManager.Instance.ScoreOrganizer.PositionForScore(cgd.Score, ScorePeriod.AllTime, out gh, out gh2);
                worldRankText.StringBuilder.Length = 0;
                worldRankText.StringBuilder.Append('#');
                // The zero-based position is shown as a 1-based rank after a '#'. For example,
                // position 4 is shown as #5.
                worldRankText.StringBuilder.AppendNumber(rank + 1, AppendNumberOptions.ForceZeroDigits);
            }
        }

        protected override void DoUpdate() {
            score.StringBuilder.Length = 0;
            long currScore = 0;
            if (cgd != null) {
                currScore = cgd.Score;
            }
            else {
                // In multiplayer, the score comes from the score manager's entry for this player's
                // selection Id.
                currScore = mgd.ScoreManager.Scores[(uint)player.Selection.Id].Score;
            }
            // This must run before lastScore is updated below, because updateWorldRank compares
            // against the previous score.
            updateWorldRank();
            score.StringBuilder.AppendNumber(currScore);
            lastScore = currScore;
            if (hearts != null) {
                // The heart row is rebuilt from scratch on every update.
                hearts.ClearRectangles();
                RectangleListMesh.RectangleData heartData = new RectangleListMesh.RectangleData();
                heartData.Position = new Vector3(size.X * -0.25f, size.Y * 0.85f, 0);
                heartData.Size = new Vector2(size.Y * 0.5f);
                for (int i = 0; i < cgd.Lives; i++) {
                    // Each heart moves one heart-width right before it is added. For size (300,
                    // 60), hearts are 30 wide and start from -75, so three lives give hearts at x
                    // = -45, -15 and 15. After the loop, heartData.Position holds the last heart's
                    // position, or the start point when there are no lives.
                    heartData.Position += new Vector3(heartData.Size.X, 0, 0);
                    hearts.AddRectangle(ref heartData);
                }
                // On a loss, the burst appears one heart-width past the last remaining heart,
                // where the lost heart was. For example, going from 3 to 2 lives bursts at x = 15.
                // No effect plays when the last life goes.
                if (lastLives > cgd.Lives && cgd.Lives > 0) {
                    loseHeartParticles.Burst(heartData.Position + new Vector3(heartData.Size.X, 0, 0));
                    loseHeartSound.Start();
                }
                else if (lastLives < cgd.Lives) {
                    extraHeartSound.Start();
                    // On a gain, the burst appears on the last heart, which is the newly added
                    // one.
                    extraHeartParticles.Burst(heartData.Position);
                }
                lastLives = cgd.Lives;
                hearts.UpdateData();
            }
            // Each update closes 5% of the gap to the target. For example, a gap of 100 shrinks to
            // 95, then 90.25, so the slide eases out.
            Transform.Translation = Vector3.Lerp(Transform.Translation, targetTranslation, 0.05f);
            base.DoUpdate();
        }
    }
}
