/*
 * Builds and runs the 3D scene for one stage. The constructor sets up a light parented to the
 * camera, an item per player, landing and cloud particles, and the pooled and grouped sounds, then
 * subscribes to stage and jump-manager events. Platform events keep one platform item per player
 * lane in step with the stage. Each landing result picks particles, sounds and, for local players,
 * a voice line. Update eases the lighting and fog toward the current world's colours and steers
 * the clouds by wind and gravity, and Dispose unsubscribes the handlers before releasing the
 * audio.
 */
using System;
using System.Collections.Generic;
using Quasar;
using Quasar.Elements;
using Quasar.Global;
using AvatAAAH.Logic.Stage;
using AvatAAAH.Items.Game;
using Quasar.Particles;
using Quasar.GameUtils.Audio;
using Microsoft.Xna.Framework;
using AvatAAAH.Logic;
using Quasar.Audios;
using AvatAAAH.Logic.Mode.SinglePlayer;
using Quasar.GameUtils.Logic.Mode;

namespace AvatAAAH.Scenes
{
    class StageScene : Scene
    {
        private Stage stage;
        private GameCamera gameCamera;

        public GameCamera GameCamera { get { return gameCamera; } }

        //Particle Systems
        private ParticleSystem starLandParticles, dustLandParticles,
            cloudParticles;
        private ParticleEmitter cloudEmitter;
        private BillboardGroup cloudGroup;

        //Sounds
        private PooledAudio landSound, perfectSound;
        private GroupedAudio failSound, cheerSound;
        private PooledAudio gaspSound, goodSound;
        private GroupedAudio fallVoice, goodVoice, okVoice, perfectVoice, poorVoice, comboLostVoice;

        private List<PlatformItem> platformItems = new List<PlatformItem>();
        private List<PlayerItem> playerItems = new List<PlayerItem>();
        /// <summary>
        /// Scratch list for stage_OnPlatformRemoved: matches are collected here first and removed
        /// afterwards, because platformItems cannot change while a foreach is walking it.
        /// </summary>
        private List<PlatformItem> removeItems = new List<PlatformItem>();

        /// <summary>
        /// Null when the current game data is not SinglePlayerGameData. Landing sounds then take
        /// their pitch from the lane and skip every combo check.
        /// </summary>
        private SinglePlayerGameData cgd;

        /// <summary>
        /// Shorthand for the overload below with a fixed saturation of 0.125.
        /// </summary>
        public static Vector3 GetWorldDiffuse(int world, bool isSinglePlayer, out Vector3 fogColor)
        {
            return GetWorldDiffuse(world, 0.125f, isSinglePlayer, out fogColor);
        }
        /// <summary>
        /// In single-player, worlds 4, 10, 19 and 24 return a black diffuse with a bright tinted
        /// fog. Every other case turns the world index into a hue that cycles every 15 worlds and
        /// returns that colour as both diffuse and fog. For example, world 3 gives hue 5 / 15 =
        /// 0.333, and world 13 wraps to hue 0.
        /// </summary>
        public static Vector3 GetWorldDiffuse(int world, float saturation, bool isSinglePlayer, out Vector3 fogColor)
        {
            if (isSinglePlayer)
            {
                if (world == 4)
                {
                    fogColor = new Vector3(1.5f, 1.5f, 1.5f);
                    return Vector3.Zero;
                }
                else if (world == 10)
                {
                    fogColor = new Vector3(1.5f, 1.0f, 1.0f);
                    return Vector3.Zero;
                }
                else if (world == 19)
                {
                    fogColor = new Vector3(1.0f, 1.0f, 1.5f);
                    return Vector3.Zero;
                }
                else if (world == 24)
                {
                    fogColor = new Vector3(1.5f, 1.5f, 1.0f);
                    return Vector3.Zero;
                }
            }

            // The % and / have equal precedence and run left to right, so the integer remainder (2
            // + world) % 15 is taken before the division by 15.0f.
            fogColor = GameMath.HSVtoRGB(new Vector3((2 + world) % 15 / 15.0f, saturation, 1));
            return fogColor;
        }

        //SCENE SETUP

        //Lights


        private Light light;
        /// <summary>
        /// Intermediate fog target eased toward the world's fog each frame. The camera fog then
        /// lerps toward this value, so fog changes are smoothed twice.
        /// </summary>
        private Vector3 fogColor;

        public StageScene(Stage stage)
        {
            this.stage = stage;
            this.cgd = GameManager.CurrentGame as SinglePlayerGameData;

            gameCamera = new GameCamera(stage);
            Camera = gameCamera;

            //Main light
            light = new Light();
            light.Transform.Translation = new Vector3(100, 400, 100);
            light.UpdateRotationFromTranslation();
            // The light starts directly at the world's colours so the first frame is already lit
            // correctly, and Update afterwards only eases toward changes. Single-player is the
            // negation of the jump manager's multiplayer flag.
            light.Diffuse = GetWorldDiffuse(stage.JumpManager.CurrentWorld, !stage.JumpManager.IsMultiplayer, out fogColor);
            light.Ambient = light.Diffuse * 0.5f;
            light.Specular = light.Diffuse * 0.1f;
            Add(light);

            //Parent
            gameCamera.addChild(light);

            addLight(light);

            Add(Camera);

            //Player items
            foreach (var player in stage.Players)
            {
                // Tracked in playerItems so stage_OnPlayerRemoved can find and remove the item for
                // a departing player.
                PlayerItem playerItem = new PlayerItem(player);
                Add(playerItem);
                playerItems.Add(playerItem);
            }

            ShadowsItem shadowItem = new ShadowsItem(stage);
            Add(shadowItem);

            starLandParticles = ParticleSystem.Load("LandStar");
            Add(starLandParticles);

            dustLandParticles = ParticleSystem.Load("LandDust");
            Add(dustLandParticles);

            cloudParticles = ParticleSystem.Load("Fairies");
            Add(cloudParticles);
            // The loaded system is expected to contain an emitter named "Emitter" and a billboard
            // group named "Cloud". Update recolours and redirects that group every frame.
            cloudEmitter = cloudParticles.Emitters["Emitter"];
            cloudGroup = cloudParticles.Groups["Cloud"] as BillboardGroup;

            //AUDIO
            landSound = new PooledAudio(SoundEffectManager.SoundEffects["Land"], 4);
            perfectSound = new PooledAudio(SoundEffectManager.SoundEffects["Perfect"], 4);
            failSound = new GroupedAudio();
            failSound.AddAudio((SoundEffectManager.SoundEffects["Fail1"]));
            failSound.AddAudio((SoundEffectManager.SoundEffects["Fail2"]));
            cheerSound = new GroupedAudio();
            cheerSound.AddAudio(SoundEffectManager.SoundEffects["Cheer1"]);
            cheerSound.AddAudio(SoundEffectManager.SoundEffects["Cheer2"]);
            cheerSound.AddAudio(SoundEffectManager.SoundEffects["Cheer3"]);
            gaspSound = new PooledAudio(SoundEffectManager.SoundEffects["Gasp"], 3);
            goodSound = new PooledAudio(SoundEffectManager.SoundEffects["Good"], 3);

            fallVoice = new GroupedAudio();
            fallVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/Fall1"]));
            fallVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/Fall2"]));
            fallVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/Fall3"]));
            fallVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/Fall4"]));
            fallVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/Fall5"]));
            fallVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/Fall6"]));
            fallVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/Fall7"]));
            fallVoice.AllowRepetition = false;

            goodVoice = new GroupedAudio();
            goodVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/Good1"]));
            goodVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/Good2"]));
            goodVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/Good3"]));
            goodVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/Good4"]));
            goodVoice.AllowRepetition = false;

            okVoice = new GroupedAudio();
            okVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/Ok1"]));
            okVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/Ok2"]));
            okVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/Ok3"]));
            okVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/Ok4"]));
            okVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/Ok5"]));
            okVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/Ok6"]));
            okVoice.AllowRepetition = false;

            perfectVoice = new GroupedAudio();
            perfectVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/Perfect1"]));
            perfectVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/Perfect2"]));
            perfectVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/Perfect3"]));
            perfectVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/Perfect4"]));
            perfectVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/Perfect5"]));
            perfectVoice.AllowRepetition = false;

            poorVoice = new GroupedAudio();
            poorVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/Poor1"]));
            poorVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/Poor2"]));
            poorVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/Poor3"]));
            poorVoice.AllowRepetition = false;

            comboLostVoice = new GroupedAudio();
            comboLostVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/ComboLost1"]));
            comboLostVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/ComboLost2"]));
            comboLostVoice.AddAudio((SoundEffectManager.SoundEffects["Voices/ComboLost3"]));
            comboLostVoice.AllowRepetition = false;

            //Events
            stage.OnPlatformAdded += new Action<Platform>(stage_OnPlatformAdded);
            stage.OnPlatformRemoved += new Action<Platform>(stage_OnPlatformRemoved);
            stage.JumpManager.OnPlayerEndsJump += new Action<int, LandLevels>(JumpManager_OnPlayerEndsJump);
            stage.JumpManager.OnSuccessfulJump += new Action(JumpManager_OnSuccessfulJump);
            stage.OnPlayerRemoved += new Action<Player>(stage_OnPlayerRemoved);

            // Platforms that existed before the subscriptions above get their items here, through
            // the same handler the event uses.
            foreach (var obj in stage.Platforms)
            {
                stage_OnPlatformAdded(obj);
            }

            XACTJukebox.Instance.StartSonglist("Game");
        }

        void JumpManager_OnSuccessfulJump()
        {
            // Every successful jump fires a burst of the cloud particles, independent of the
            // landing-quality effects.
            cloudParticles.Burst();
        }

        /// <summary>
        /// Removes only the first item whose Player matches. If none matches, nothing changes.
        /// </summary>
        void stage_OnPlayerRemoved(Player obj)
        {
            PlayerItem pi = null;
            foreach (var item in playerItems)
            {
                if (item.Player == obj)
                {
                    pi = item;
                    break;
                }
            }

            if (pi != null)
            {
                playerItems.Remove(pi);
                Remove(pi);
            }
        }

        /// <summary>
        /// Maps a landing result to effects. Perfect and Good burst stars, any other non-failed
        /// level bursts dust, and Failed bursts nothing. Sounds and cheers play for every player,
        /// but voice lines play only when the landing player is a LocalPlayer.
        /// </summary>
        void JumpManager_OnPlayerEndsJump(int id, LandLevels arg2)
        {
            var player = stage.GetPlayerById(id);

            bool local = player is LocalPlayer;

            // Z comes from the player's lane among stage.TotalLanes rather than from the player's
            // position, so the effects appear on the selected lane.
            Vector3 position = new Vector3(player.Position.X, player.Position.Y, GameGlobals.LaneOffset(player.Selection.Lane, stage.TotalLanes));

            if (arg2 == LandLevels.Perfect || arg2 == LandLevels.Good)
            {
                starLandParticles.Burst(position);
            }
            else if (arg2 != LandLevels.Failed)
            {
                dustLandParticles.Burst(position);
            }

            if (arg2 == LandLevels.Perfect)
            {
                if (cgd != null)
                {
                    // Pitch rises with the combo, with Saturate limiting combo / 12 to the 0..1
                    // range. Combo 0 gives 0.8, combo 6 gives 1.3, and combo 12 or more gives 1.8.
                    perfectSound.Speed = 0.8f + GameMath.Saturate((float)cgd.ScoreCombo / 12.0f);
                }
                else
                {
                    // Without single-player data the pitch depends on the lane instead. Lane 0
                    // gives 0.8 and lane 3 gives 1.3.
                    perfectSound.Speed = 0.8f + player.Selection.Lane / 6.0f;
                }
                perfectSound.Start();
                cheerSound.Start();
                if (local)
                {
                    perfectVoice.Start();
                }
            }
            else if (arg2 != LandLevels.Failed)
            {
                // Each non-perfect landing gets a random pitch between 0.9 and 1.2, so repeated
                // landings do not sound identical.
                landSound.Speed = GameMath.Random.NextFloat(0.9f, 1.2f);
                landSound.Start();
                if (arg2 == LandLevels.Poor)
                {
                    // A Poor landing with a combo above 4 plays the fail sound. With a smaller
                    // combo, or with no single-player data, it plays a gasp.
                    if (cgd != null && cgd.ScoreCombo > 4)
                    {
                        failSound.Start();
                    }
                    else
                    {
                        gaspSound.Start();
                    }
                }
                else if (arg2 == LandLevels.Good)
                {
                    goodSound.Start();
                }
                else if (arg2 == LandLevels.Ok)
                {
                    // An Ok landing adds the fail sound and the combo-lost voice only when a combo
                    // above 4 was running. Otherwise only the landing sound plays.
                    if (cgd != null && cgd.ScoreCombo > 4)
                    {
                        failSound.Start();
                        comboLostVoice.Start();
                    }
                }
                // Voice lines are chosen in a separate chain so the result-specific sounds above
                // stay independent of whether the player is local.
                if (arg2 == LandLevels.Ok)
                {
                    if (local) okVoice.Start();
                }
                else if (arg2 == LandLevels.Good)
                {
                    if (local) goodVoice.Start();
                }
                else if (arg2 == LandLevels.Poor)
                {
                    if (local) poorVoice.Start();
                }
            }
            else
            {
                // Failed landings skip the landing sound and particles entirely.
                failSound.Start();
                if (local)
                {
                    fallVoice.Start();
                }
            }
        }

        /// <summary>
        /// Removes every item for the platform, one per lane it was created on. Removing during the
        /// first loop would throw, because List enumeration fails once the list is modified.
        /// </summary>
        void stage_OnPlatformRemoved(Platform obj)
        {
            removeItems.Clear();
            foreach (var item in platformItems)
            {
                if (item.Platform == obj)
                {
                    removeItems.Add(item);
                }
            }
            foreach (var item in removeItems)
            {
                platformItems.Remove(item);
                Remove(item);
            }
            // Cleared again so the scratch list does not keep references to removed items.
            removeItems.Clear();
        }

        /// <summary>
        /// Creates one item per current player, each on that player's lane. With three players, one
        /// platform yields three items.
        /// </summary>
        void stage_OnPlatformAdded(Platform obj)
        {
            foreach (var player in stage.Players)
            {
                var item = new PlatformItem(obj, player.Selection.Lane);
                platformItems.Add(item);
                Add(item);
            }
        }

        public override void Update()
        {
            // Wind and gravity levels are divided by 20, clamped to -1..1 and scaled by 5. Wind 10
            // gives x = 2.5, and gravity 40 gives y = -5, so clouds drift with the wind and
            // against positive gravity.
            cloudGroup.gravityVector = new Vector3(GameMath.Clamp(-1, 1, stage.JumpManager.WindLevel / 20f) * 5, GameMath.Clamp(-1, 1, stage.JumpManager.GravityLevel / 20f) * -5, 0);

            Vector3 color = new Vector3(1, 1, 0);
            // Cloud colour starts yellow and blends toward magenta for positive gravity or blue
            // for negative gravity. It then blends toward green for positive wind or red for
            // negative wind. Each blend weight is |level| / 20, so gravity 10 blends halfway.
            color = Vector3.Lerp(color, stage.JumpManager.GravityLevel > 0 ?
                new Vector3(1, 0.2f, 1) : new Vector3(0.2f, 0.2f, 1),
                Math.Abs(stage.JumpManager.GravityLevel) / 20f);
            color = Vector3.Lerp(color, stage.JumpManager.WindLevel > 0 ?
                new Vector3(0.2f, 1, 0.2f) : new Vector3(1, 0.2f, 0.2f),
                Math.Abs(stage.JumpManager.WindLevel) / 20f);

            cloudGroup.color.SetValue(0, color);

            int world = stage.JumpManager.CurrentWorld;
            

            // In multiplayer the world follows jump progress through integer division. For
            // example, with 10 jumps per world, jump 25 is world 2.
            if (stage.JumpManager.IsMultiplayer)
            {
                world = stage.JumpManager.JumpIndex / GameGlobals.JumpsPerWorld;
            }

            Vector3 newFogColor;
            var newdiffuse = GetWorldDiffuse(world, !stage.JumpManager.IsMultiplayer, out newFogColor);
            // Each frame the light diffuse and fog target step toward the new colours, by an
            // amount scaled by the last frame's elapsed seconds.
            light.Diffuse = GameMath.Approximate(light.Diffuse, newdiffuse, 0.3f * Timer.DefaultTimer.LastIntervalSeconds);
            fogColor = GameMath.Approximate(fogColor, newFogColor, 0.3f * Timer.DefaultTimer.LastIntervalSeconds);
            light.Ambient = light.Diffuse * 0.5f;
            // Unlike the constructor's Diffuse * 0.1, specular here is the diffuse moved a quarter
            // of the way to white.
            light.Specular = Vector3.Lerp(light.Diffuse, Vector3.One, 0.25f);

            // In single-player slow motion (timescale below 1) the camera fog fades to black.
            // Otherwise it follows the eased fog colour. Each frame closes a tenth of the
            // remaining gap.
            if (!stage.JumpManager.IsMultiplayer && stage.Timescale < 1)
            {
                gameCamera.FogColor = Vector3.Lerp(gameCamera.FogColor, new Vector3(0, 0, 0), 0.1f);
            }
            else
            {
                gameCamera.FogColor = Vector3.Lerp(gameCamera.FogColor, fogColor, 0.1f);
            }

            // Keeps the cloud particles at a fixed offset from the camera (+5 in x, -23 in y) on
            // the z = 0 plane, so they stay in view as the camera moves.
            cloudParticles.Transform.Translation =
                new Vector3(gameCamera.Transform.WorldTranslation.X + 5,
                    gameCamera.Transform.WorldTranslation.Y - 23,
                    0);

            base.Update();
        }

        public override void Render()
        {
            base.Render();
        }

        public override void Dispose()
        {
            // Handlers are removed first so the stage's events no longer reach this scene once its
            // sounds are released.
            stage.OnPlatformAdded -= stage_OnPlatformAdded;
            stage.OnPlatformRemoved -= stage_OnPlatformRemoved;
            stage.JumpManager.OnPlayerEndsJump -= JumpManager_OnPlayerEndsJump;
            stage.JumpManager.OnSuccessfulJump -= JumpManager_OnSuccessfulJump;
            stage.OnPlayerRemoved -= stage_OnPlayerRemoved;

            // Each audio object is disposed and then nulled, so the null check guards against
            // releasing it twice.
            if (comboLostVoice != null)
            {
                comboLostVoice.Dispose();
                comboLostVoice = null;
            }
            if (fallVoice != null)
            {
                fallVoice.Dispose();
                fallVoice = null;
            }
            if (goodVoice != null)
            {
                goodVoice.Dispose();
                goodVoice = null;
            }
            if (okVoice != null)
            {
                okVoice.Dispose();
                okVoice = null;
            }
            if (perfectVoice != null)
            {
                perfectVoice.Dispose();
                perfectVoice = null;
            }
            if (poorVoice != null)
            {
                poorVoice.Dispose();
                poorVoice = null;
            }


            if (goodSound != null)
            {
                goodSound.Dispose();
                goodSound = null;
            }
            if (gaspSound != null)
            {
                gaspSound.Dispose();
                gaspSound = null;
            }
            if (cheerSound != null)
            {
                cheerSound.Dispose();
                cheerSound = null;
            }
            if (landSound != null)
            {
                landSound.Dispose();
                landSound = null;
            }
            if (perfectSound != null)
            {
                perfectSound.Dispose();
                perfectSound = null;
            }
            if (failSound != null)
            {
                failSound.Dispose();
                failSound = null;
            }

            stage = null;

            base.Dispose();
        }
    }
}
