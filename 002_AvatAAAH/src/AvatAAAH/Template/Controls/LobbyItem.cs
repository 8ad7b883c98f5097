/*
 * Draws the multiplayer lobby panel: four player cards in a 2 by 2 grid plus a status line. Each
 * card owns a private scene with a light, a celebrating avatar and a camera, drawn into an
 * antialiased render target that the card's icon mesh shows. Each card registers its render
 * process and scene with the current game section when built. DoUpdate acts only while the
 * persistent data is online: it shows a card for each slot below the player count that has a
 * gamer, hides the rest, and sets the status line from the lobby's countdown or session state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Quasar;
using Quasar.Global;
using static Quasar.Global.Layout2D;
using Microsoft.Xna.Framework;
using Quasar.Textures;
using Quasar.Language;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Quasar.Elements;
using Quasar.Meshes;
using Quasar.Meshes.Text;
using Quasar.GameUtils.XBLIG.Avatar;
using Quasar.GameUtils.Game;
using AvatAAAH.Logic.Mode.Multiplayer;
using Quasar.GameUtils.Template;
using Quasar.GameUtils.XBLIG.Network;
using Quasar.GameUtils.Network;
using Quasar.GameUtils.Logic.Mode;
using Microsoft.Xna.Framework.GamerServices;
using Quasar.Render;
using Quasar.Render.Passes;
using Quasar.Scenes;
using Quasar.Elements.Cameras;

namespace AvatAAAH.Template.Controls
{
    class LobbyItem : RenderItem
    {
        /// <summary>
        /// One player card: a background rectangle, name and state texts, and a live avatar
        /// preview.
        /// </summary>
        class LobbyPlayerItem : RenderItem
        {
            private TextBoxMesh name;
            private TextBoxMesh state;
            private Sized2DRectangleMesh icon;
            private AntialiasRenderPass renderPass;
            private Scene previewScene;
            private Avatar avatar;
            /// <summary>
            /// Gamer shown last; the name and avatar are reloaded only when this changes.
            /// </summary>
            private INetworkGamer lastGamer;

            public LobbyPlayerItem(LayoutData layout, int index)
            {
                // Cards at indices 1 and 3 right-align their texts.
                bool playerTwoOrFour = index == 1 || index == 3;

                LayoutData avatarSpot, stateSpot;

                HUDDetailRectangle r = new HUDDetailRectangle(layout);
                addMesh(r);

                // Contents are inset 5 units inside the border rectangle, which uses the full
                // layout.
                InsideBorderLayout(layout, 5, out layout);

                // Avatar column is 96 wide with a 5-unit gap, kept at width:height 0.5. Next comes
                // a 250-wide text column with a 15 gap, split in half between the name and the
                // state line.
                HorizontalFixedFloatLayout(layout, 96, 5, out avatarSpot, out layout);
                KeepAspectRatio(avatarSpot, 0.5f, out avatarSpot);

                LayoutData textLayout;
                HorizontalFixedFloatLayout(layout, 250, 15, out textLayout, out layout);
                VerticalRelativeSizeLayout(textLayout, 0.5f,
                    0, out textLayout, out stateSpot);

                name = new TextBoxMesh(GameTemplate.StandardFont,
                    new TextBoxDrawProperties(playerTwoOrFour ? HorizontalAlignment.RIGHT : HorizontalAlignment.LEFT, textLayout, 0.7f, VerticalAlignment.DOWN),
                    32, false);
                name.Diffuse = GameTemplate.TitleColor;
                addMesh(name);

                state = new TextBoxMesh(GameTemplate.StandardFont,
                    new TextBoxDrawProperties(playerTwoOrFour ? HorizontalAlignment.RIGHT : HorizontalAlignment.LEFT, stateSpot, 0.7f, VerticalAlignment.DOWN),
                    32, false);
                state.Diffuse = GameTemplate.TitleColor;
                addMesh(state);

                // The 128×256 target matches the avatar spot's 0.5 aspect. Clearing colour and
                // depth to transparent on every pass lets the card background show around the
                // avatar.
                renderPass = new AntialiasRenderPass(new Vector2(128, 256), 2);
                renderPass.BackgroundColor = new Color(0, 0, 0, 0);
                renderPass.MustClearColor = renderPass.MustClearDepth = true;

                icon = new Sized2DRectangleMesh(avatarSpot, renderPass.RenderTarget);
                addMesh(icon);
                icon.Alpha = 1;

                previewScene = new Scene();
                Light light = new Light();
                // Light and camera both sit on the negative Z side at height 0.75, facing the
                // avatar at the origin.
                light.Transform.Translation = new Vector3(0, 0.75f, -4f);
                light.Diffuse = new Vector3(1);
                light.Ambient = new Vector3(0.2f);
                light.UpdateRotationFromTranslation();
                previewScene.addLight(light);
                previewScene.Add(light);

                avatar = new Avatar();

                avatar.StartAnimation(AvatarAnimationPreset.Celebrate, true);
                RenderItem avatarItem = new RenderItem(avatar);
                avatarItem.addBehavior(new AvatarBehavior(avatar));
                previewScene.Add(avatarItem);

                LookAtCamera camera = new LookAtCamera(new Vector3(0, 0.75f, -2.25f), new Vector3(0, 0.75f, 0));
                camera.SetViewportSize(0.5f);
                previewScene.Add(camera);
                previewScene.Camera = camera;

                // Registering the render process and the scene with the current game section is
                // what gets the preview drawn into the texture the icon displays. Each card
                // registers with whichever section is current when it is built.
                renderPass.addSource(previewScene);
                BaseGame.Instance.CurrentGameSection.AddExtraRenderProcess(new RenderProcess(renderPass));
                BaseGame.Instance.CurrentGameSection.AddScene(previewScene, false);
            }

            /// <summary>
            /// Requires ng to be an XBLIGNetworkGamer, since the avatar lookup casts to it
            /// directly. Colours and state text are recomputed on every call from selection,
            /// session state and readiness.
            /// </summary>
            public void SetPlayer(INetworkGamer ng, bool selected)
            {
                if (lastGamer != ng)
                {
                    name.Text = ng.Gamer.Gamertag;
                    bool readOnly;
                    avatar.ChangeDescription(AvatarUtils.GetAvatarDescription((XBLIGNetworkGamer)ng, out readOnly));
                    lastGamer = ng;
                }

                name.Diffuse = selected ? GameTemplate.DialogTitleColor : Color.White.ToVector3();

                // In the lobby, readiness decides: READY in green, NOT_READY in red. Once the
                // session has left the lobby, local gamers read WAITING in green and remote ones
                // PLAYING in white.
                if (ng.Session.SessionState == SessionState.Lobby)
                {
                    if (ng.IsReady)
                    {
                        state.Text = LanguageExtender.Translate("READY");
                        state.Diffuse = GameMath.RGBToVector(100, 220, 50);
                    }
                    else
                    {
                        state.Text = LanguageExtender.Translate("NOT_READY");
                        state.Diffuse = GameMath.RGBToVector(220, 50, 50);
                    }
                }
                else
                {
                    if (ng.IsLocal)
                    {
                        state.Text = LanguageExtender.Translate("WAITING");
                        state.Diffuse = GameMath.RGBToVector(100, 220, 50);
                    }
                    else
                    {
                        state.Text = LanguageExtender.Translate("PLAYING");
                        state.Diffuse = Color.White.ToVector3();
                    }
                }
            }
        }

        private Lobby lobby;
        /// <summary>
        /// Capacity 12, though the constructor fills exactly four cards.
        /// </summary>
        private List<LobbyPlayerItem> playerItems = new List<LobbyPlayerItem>(12);
        private RenderItem countdownItem;
        private TextBoxMesh countdownText;

        public LobbyItem(Lobby lobby)
        {
            this.lobby = lobby;
            // The panel is shifted up by 5% of GUI height. Its width is 30% of GUI width plus one
            // button width, and its height is 65% of GUI height.
            LayoutData mainLayout = new LayoutData(new Vector2(0, -Engine.GUIHeight * 0.05f), 
                new Vector2(Engine.GUIWidth * 0.3f + GameTemplate.Instance.GetButtonSize(null).X, Engine.GUIHeight * 0.65f));
            InsideBorderLayout(mainLayout, 0, out mainLayout);
            LayoutData playersLayout, countdownLayout;
            // Splits the panel into the countdown region and the player grid, with a fixed part of
            // 70 units.
            VerticalFloatFixedLayout(mainLayout, 70, 0, out countdownLayout, out playersLayout);

            for (int i = 0; i < 4; i++)
            {
                LayoutData playerLayout;
                // Cell i of a 2×2 grid with 12-unit spacing. Cards start hidden until DoUpdate
                // finds a gamer for their slot.
                GridLayout(playersLayout, 2, 2, 12, i, out playerLayout);
                LobbyPlayerItem item = new LobbyPlayerItem(playerLayout, i);
                item.Visible = false;
                addChild(item);
                playerItems.Add(item);
            }

            countdownText = new TextBoxMesh(GameTemplate.StandardFont,
                new TextBoxDrawProperties(HorizontalAlignment.CENTERED, countdownLayout, 1, VerticalAlignment.CENTER), 64, true);
            countdownText.Diffuse = GameTemplate.TitleColor;
            countdownItem = new RenderItem(countdownText);
            addChild(countdownItem);
        }

        protected override void DoUpdate()
        {
            // Expects multiplayer persistent data; the panel does not change while it is not
            // online.
            MultiplayerPersistentGameData persistent = GameManager.PersistentData as MultiplayerPersistentGameData;
            if (persistent.IsOnline)
            {
                int number = persistent.Online.PlayerNumber;

                // Slots below the player count show their gamer if the lobby has one, and i ==
                // lobby.CurrentIndex marks the selected card.
                for (int i = 0; i < number; i++)
                {
                    INetworkGamer gamer = lobby.GetGamer(i);
                    if (gamer != null)
                    {
                        playerItems[i].Visible = true;
                        playerItems[i].SetPlayer(gamer, i == lobby.CurrentIndex);
                    }
                    else
                    {
                        playerItems[i].Visible = false;
                    }

                    if (i >= 12)
                        break;
                }

                // Slots from the player count up to four are hidden, so cards disappear when
                // players leave.
                for (int i = number; i < 4; i++)
                {
                    playerItems[i].Visible = false;
                }

                if (lobby.IsOnCountdown)
                {
                    countdownItem.Visible = true;
                    countdownText.StringBuilder.Length = 0;
                    countdownText.StringBuilder.Append(LanguageExtender.Translate("STAGE_BEGINS_IN"));
                    countdownText.StringBuilder.Append(" ");
                    // Adding 999 before dividing by 1000 rounds a millisecond count up to whole
                    // seconds under integer division, so 1500 gives 2 and 1000 gives 1. Max keeps
                    // the shown value at least 1.
                    countdownText.StringBuilder.AppendNumber(Math.Max(1, (lobby.CountdownTimeLeft + 999) / 1000));
                }
                else if (persistent.Online.SessionState == SessionState.Lobby)
                {
                    countdownItem.Visible = true;
                    // A lone player is waiting for others to join; with two or more, the lobby
                    // waits for them to ready up.
                    if (persistent.Online.PlayerNumber == 1)
                        countdownText.Text = LanguageExtender.Translate("WAITING_FOR_PLAYERS_TO_JOIN");
                    else
                        countdownText.Text = LanguageExtender.Translate("WAITING_FOR_PLAYERS_TO_READY");
                }
                else
                {
                    // The session has left the lobby, so this console waits for the running stage
                    // to end. countdownItem visibility stays as the earlier branches left it.
                    countdownText.Text = LanguageExtender.Translate("WAITING_FOR_STAGE_END");
                }
            }
            base.DoUpdate();
        }
    }
}
