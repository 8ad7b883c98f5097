/*
 * Builds the player select screen: four side-by-side panels, one per controller index, plus a
 * centered start countdown. Each panel renders a player-colored background and its own
 * PlayerSelectScene into an offscreen texture, using a render process registered on the current
 * section. It then draws that texture as a rectangle with a border, a join prompt and a white
 * flash. The outer item's update drives the countdown text and tick sound, and advances the shared
 * PlayerSelectScene animation.
 */
using AvatAAAH.Scenes;
using Quasar;
using Quasar.Audios;
using Quasar.Elements.Cameras;
using Quasar.Global;
using Quasar.GameUtils.Player;
using Quasar.GameUtils.Sections;
using Quasar.GameUtils.Template;
using Quasar.GameUtils.Template.Controls;
using Quasar.Items._2D;
using Quasar.Meshes;
using Quasar.Meshes.Text;
using Quasar.Render;
using Quasar.Scenes;
using Quasar.Shaders;
using Quasar.Textures;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System;
using Quasar.Language;
using Quasar.GameUtils.Game;
namespace AvatAAAH.Template
{    
    class PlayerSelectItem : RenderItem
    {
        public const int ITEM_HEIGHT = 480;
        public const int ITEM_WIDTH = 256;

        private SimpleAudio countdownAudio;
        private PlayerSelect playerSelect;
        private TextMesh gameStartCountdown;
        private int lastSeconds=-100;

        public PlayerSelectItem(PlayerSelect playerSelect)
        {
            countdownAudio = new SimpleAudio(SoundEffectManager.SoundEffects["Countdown"]);
            this.playerSelect = playerSelect;

            for (int i = 0; i < 4; ++i)
            {
                PlayerItem pi = new PlayerItem(playerSelect, (PlayerIndex)i);
                // Panel centers land at -432, -144, 144 and 432: each step adds the 256 width plus
                // a 32 gap, and the (i-1) term shifts the row so it is symmetric about 0.
                pi.Transform.Translation = new Vector3(-400 + i * ITEM_WIDTH+(i-1)*32, -24, 0);
                addChild(pi);
            }

            gameStartCountdown = new TextMesh(GameTemplate.TitleFont, new TextDrawProperties(new Vector2(0, 155), HorizontalAlignment.Center), 64, true);
            RenderItem gameStartCountDownRI = new RenderItem(gameStartCountdown);

            addChild(gameStartCountDownRI);
        }

        protected override void DoUpdate()
        {
            int msLeft = playerSelect.TimeLeft;
            // Rounds up to whole seconds: 2500 gives 3, 1000 gives 1, 1 gives 1, and 0 gives 0.
            int secondsLeft = (msLeft + 999) / 1000;

            // The text appears only with under 3000 left and at least one whole second remaining,
            // so it reads 3, then 2, then 1.
            if (playerSelect.IsInValidState && msLeft < 3000 && secondsLeft > 0)
            {
                gameStartCountdown.StringBuilder.Length = 0;
                gameStartCountdown.StringBuilder.Append(LanguageExtender.Translate("GAME_STARTS_IN"));
                gameStartCountdown.StringBuilder.Append(" ");
                gameStartCountdown.StringBuilder.AppendNumber(secondsLeft);

                // The tick plays once each time the shown number changes. Neither the -100 start
                // value nor the -1 reset is a valid count, so the first second shown always plays.
                if (lastSeconds != secondsLeft)
                {
                    lastSeconds = secondsLeft;
                    countdownAudio.Start();
                }
            }
            else
            {
                // Resetting outside the window makes the countdown tick again if the window is
                // entered again.
                lastSeconds = -1;
                gameStartCountdown.StringBuilder.Length = 0;
            }

            // The animation is reached through the scene type, so all panels share it; it is
            // advanced once here per frame instead of in each panel.
            PlayerSelectScene.Animation.Update(TimeSpan.FromSeconds(Timer.DefaultTimer.LastIntervalSeconds),true);

            base.DoUpdate();
        }

        public override void Dispose()
        {            
            countdownAudio.Dispose();
            countdownAudio = null;

            base.Dispose();
        }

        /// <summary>
        /// One player's panel. It owns its render target and registers its render process and scene
        /// with whichever section is current when it is built, so it must be constructed while that
        /// section is active.
        /// </summary>
        class PlayerItem : RenderItem
        {
            private PlayerSelect playerSelect;
            private PlayerIndex playerIndex;
            private RenderProcess rp;
            private RenderTarget2D target;
            private PlayerSelectScene scene;
            private Scene scene2D;

            private Sized2DRectangleMesh rectangle;
            private Sized2DRectangleMesh blinkRectangle;
            private BorderedRectangle border;

            private RenderItem pressToJoin;
            private bool wasReady;

            public PlayerItem(PlayerSelect playerSelect, PlayerIndex playerIndex)
            {                
                this.playerIndex = playerIndex;
                this.playerSelect = playerSelect;

                target=RenderPass2D.CreateRenderTarget(new Vector2(ITEM_WIDTH, ITEM_HEIGHT));
                rp = new RenderProcess(target);

                rp.FinalRenderPass.MustClearColor = true;
                rp.FinalRenderPass.BackgroundColor = Color.Black;
                rp.FinalRenderPass.MustClearDepth = true;
                                
                scene2D = new Scene();
                Camera2D cam = new StaticCamera2D(new Vector2(ITEM_WIDTH, ITEM_HEIGHT));
                scene2D.Camera = cam;
                scene2D.Add(cam);
                Quasar.Items._2D.Rectangle rect = new Quasar.Items._2D.Rectangle(new Vector2(ITEM_WIDTH, ITEM_HEIGHT), 
                    Player.GetPlayerColor(playerIndex));
                rect.Mesh.Shader = ShaderManager.Shaders["PlayerSelectBG"];                
                scene2D.Add(rect);
                rp.addSource(scene2D);

                scene = new PlayerSelectScene(playerSelect, playerIndex);
                rp.addSource(scene);

                BaseGame.Instance.CurrentGameSection.AddExtraRenderProcess(rp);
                BaseGame.Instance.CurrentGameSection.AddScene(scene,false);

                rectangle = new Sized2DRectangleMesh(new Vector2(ITEM_WIDTH, ITEM_HEIGHT), target);
                rectangle.Shader = ShaderManager.Shaders["PlayerSelectFG"];
                addMesh(rectangle);

                blinkRectangle = new Sized2DRectangleMesh(new Vector2(ITEM_WIDTH, ITEM_HEIGHT), Vector3.One);
                // Starts invisible; DoUpdate raises it to full when the player becomes ready.
                blinkRectangle.Alpha = 0;
                addMesh(blinkRectangle);

                const int BORDER_SIZE = 12;

                // The border is 4 units larger than the panel, so it overhangs each edge by 2.
                border = new BorderedRectangle(TextureManager.Textures["GUI/PlayerSelectBorder"],new Vector2(ITEM_WIDTH+4,ITEM_HEIGHT+4), 
                    new float[]{BORDER_SIZE,BORDER_SIZE,BORDER_SIZE,BORDER_SIZE});
                addMesh(border);

                TextBoxMesh tbm = new TextBoxMesh(GameTemplate.StandardFont, new TextBoxDrawProperties(HorizontalAlignment.Center, new Vector2(ITEM_WIDTH, ITEM_HEIGHT), 
                    1, VerticalAlignment.Bottom, Vector2.Zero),64, false);
                tbm.Text = LanguageExtender.Translate("PRESS_A_TO_JOIN");
                pressToJoin = new RenderItem(tbm);
                addChild(pressToJoin);
            }

            protected override void DoUpdate()
            {
                bool isReady = playerSelect.Ready(playerIndex);

                // Only a change from not ready to ready starts a flash, which then decays toward 0
                // through GameMath.Damping with factor 0.92 on every update.
                if (isReady && !wasReady)
                    blinkRectangle.Alpha = 1;

                blinkRectangle.Alpha = GameMath.Damping(blinkRectangle.Alpha, 0, 0.92f);
                // Ready panels show their scene at full brightness, and the others at half.
                rectangle.Diffuse = isReady ? Vector3.One : new Vector3(0.5f);

                // While the player is not ready, the prompt blinks: it is hidden whenever
                // TotalTime / 250 modulo 4 is 0.
                if (isReady)
                    pressToJoin.Visible = false;
                else
                    pressToJoin.Visible = (Timer.DefaultTimer.TotalTime / 250) % 4 != 0;

                wasReady = isReady;
                
                base.DoUpdate();
            }

            public override void Dispose()
            {
                target.Dispose();
                base.Dispose();
            }
        }
    }
}
