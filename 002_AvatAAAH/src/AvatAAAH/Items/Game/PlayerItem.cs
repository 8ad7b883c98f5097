/*
 * Builds and drives the on-screen avatar, rope, trails, particles, sounds and floating messages
 * for one Player on a stage. The constructor loads every asset and parents each one either
 * directly under this item or under the inner playerItem. It also subscribes to the player's and
 * the jump manager's events, whose handlers fire particle bursts, sounds and landing messages.
 * DoUpdate runs once per update: it maps player.State to an avatar animation and expression,
 * switches trails, emitters and the rope on or off, places the item at the player's position and
 * lane, and watches single-player lives for extra-life messages. Dispose unsubscribes from the
 * jump manager and releases the four audio objects.
 */
using System;
using AvatAAAH.Logic;
using AvatAAAH.Logic.Mode.Multiplayer;
using AvatAAAH.Logic.Mode.SinglePlayer;
using AvatAAAH.Logic.Stage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Quasar;
using Quasar.Audios;
using Quasar.ContentPipeline;
using Quasar.Global;
using Quasar.GameUtils.XBLIG.Avatar;
using Quasar.GameUtils.Logic.Mode;
using Quasar.Meshes;
using Quasar.Particles;
using Quasar.Particles.Emitters;
using Quasar.Shaders;
using Quasar.Textures;
using Quasar.Trails;
using System.Text;
using System.Collections.Generic;

namespace AvatAAAH.Items.Game
{
    internal class PlayerItem : RenderItem
    {

        /// <summary>
        /// Fraction of the remaining angle that playerItem turns toward the rope direction on each
        /// update while on the rope; with 0.25, a 40° gap becomes 30°, then 22.5°, and so on.
        /// </summary>
        private const float ROPE_ROTATION_LERP = 0.25f;
        /// <summary>
        /// Base height used as a scale: messages sit at 1.2 times it (2.592), the rope mesh is
        /// offset 0.875 times it (1.89) and rope particles 0.9 times it (1.944).
        /// </summary>
        private const float PLAYER_HEIGTH = 2.16f;

        private Player player;

        public Player Player { get { return player; } }

        private Player.PlayerStates lastState;
        private Avatar avatar;
        private Mesh ropeMesh;
        private RenderItem ropeItem;
        /// <summary>
        /// Inner child holding the avatar, the trail anchor and the star particles, so they all
        /// lean with the rope rotation; the rope, message and other particle systems are children
        /// of this item itself and do not rotate with it.
        /// </summary>
        private RenderItem playerItem;
        /// <summary>
        /// The as-casts in the constructor leave at most one of these non-null; a non-null cgd is
        /// what enables the lives check, combo text and score text.
        /// </summary>
        private SinglePlayerGameData cgd;
        private MultiplayerGameData mgd;
        /// <summary>
        /// Indexed by casting the Animations enum, so the order of the Add calls in the constructor
        /// must match the enum order.
        /// </summary>
        private List<AvatarColladaAnimation> animations = new List<AvatarColladaAnimation>(5);
        private RenderItem avatarItem;
        /// <summary>
        /// Last value of cgd.Lives seen, used in DoUpdate to detect an increase.
        /// </summary>
        private int lives;

        //Particles & trails
        private TrailSystem airTrailSystem;
        private Trail airTrail;
        private Element trailElement;
        private PlayerMessage msg;
        private ParticleSystem fallParticles;
        private ParticleSystem appearParticles;
        private ParticleSystem ropeParticles;
        private ParticleSystem starParticles;
        private RectangleEmitter ropeEmitter;
        private ParticleSystem airCorrectParticles;
        private ParticleEmitter airCorrectLeft;
        private ParticleEmitter airCorrectRight;
        private GroupedAudio extraLifeVoice;

        private Sized2DRectangleMesh blastMesh;
        /// <summary>
        /// Time of this player's last non-failed landing, read from the default timer; DoUpdate
        /// grows and fades the blast mesh over the 300 time units after it.
        /// </summary>
        private long endJumpTime = 0;

        private SimpleAudio jumpSound;
        private SimpleAudio appearSound;
        private SimpleAudio hookSound;

        private enum Animations { Walk, LaunchRope, Rope, Air };

        /// <summary>
        /// Set only on non-failed landings and read by the Landed branch of UpdateAnimation to
        /// choose a preset.
        /// </summary>
        LandLevels lastLandLevel;

        public PlayerItem(Player player)
        {
            
            this.player = player;

            playerItem = new RenderItem();
            this.addChild(playerItem);

            // Adds run in Walk, LaunchRope, Rope, Air order to line up with the Animations enum
            // indices 0 to 3.
            animations.Add(new AvatarColladaAnimation(Global.Engine.ContentManager.Load<AvatarColladaAnimation>(@"Animations/Walk")));
            animations.Add(new AvatarColladaAnimation(Global.Engine.ContentManager.Load<AvatarColladaAnimation>(@"Animations/LaunchRope")));
            animations.Add(new AvatarColladaAnimation(Global.Engine.ContentManager.Load<AvatarColladaAnimation>(@"Animations/Rope")));
            // The Fall clip lands at the Air index, so both the Air and Falling states play it.
            animations.Add(new AvatarColladaAnimation(Global.Engine.ContentManager.Load<AvatarColladaAnimation>(@"Animations/Fall")));

            avatar = new Avatar(player.Selection.Avatar);
            avatar.Ambient = Vector3.One;
            // The looping Clap preset stays until UpdateAnimation meets one of the states it
            // handles.
            avatar.StartAnimation(AvatarAnimationPreset.Clap, true);
            avatar.Timer = player.Stage.Timer;

            avatarItem = new RenderItem(avatar);
            avatarItem.Transform.Scale = new Vector3(1.5f);
            avatarItem.addBehavior(new AvatarBehavior(avatar));
            // Turns the avatar by -(π/2 + π/8) = -5π/8 around Y, i.e. -112.5°.
            avatarItem.Transform.Rotation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, -MathHelper.PiOver2 - MathHelper.Pi / 8f);
            playerItem.addChild(avatarItem);

            ropeMesh = MeshManager.Meshes[@"Rope"].Clone();
            ropeMesh.Shader = ShaderManager.Shaders[@"Base"];
            ropeMesh.Texture = TextureManager.LoadTexture("Models/RopeTex");
            ropeMesh.Diffuse = Vector3.One;
            ropeMesh.Ambient = ropeMesh.Diffuse - new Vector3(0.4f);

            // These two lines set the final rope colours, replacing the values just above: diffuse
            // is halfway from the lane colour to white and ambient is 60% of that, e.g. lane
            // (1,0,0) gives diffuse (1,0.5,0.5) and ambient (0.6,0.3,0.3).
            ropeMesh.Diffuse = Vector3.Lerp(GameGlobals.LaneColor(player.Selection.Lane), Vector3.One, 0.5f);
            ropeMesh.Ambient = ropeMesh.Diffuse * 0.6f;

            ropeItem = new RenderItem(ropeMesh);
            this.addChild(ropeItem);

            ropeParticles = ParticleSystem.Load("Rope");
            ropeEmitter = ropeParticles.getEmitter("Emitter") as RectangleEmitter;
            this.addChild(ropeParticles);

            msg = new PlayerMessage(player);
            // Places the message at 1.2 × 2.16 = 2.592 above the item's origin.
            msg.Transform.Translation = new Vector3(0.0f, PLAYER_HEIGTH * 1.2f, 0.0f);
            msg.Offset = 1.2f * 0.9f;
            this.addChild(msg);

            trailElement = new Element();
            trailElement.Transform.Translation = new Vector3(0, 1f, 0);
            playerItem.addChild(trailElement);

            cgd = GameManager.CurrentGame as SinglePlayerGameData;
            mgd = GameManager.CurrentGame as MultiplayerGameData;

            // Adds 0.5 to each channel of the lane colour, so channels can end up above 1.
            msg.Diffuse = GameGlobals.LaneColor(player.Selection.Lane) + new Vector3(0.5f);

            //Trail used for the air and the rope
            airTrailSystem = TrailSystem.Load("Air");
            // A trail exists from the start, so DoUpdate keeps it until the player enters a state
            // other than OnRope or Air.
            airTrail = airTrailSystem.CreateTrail(trailElement.Transform);

            PolygonGroup polGroup = airTrailSystem.Group as PolygonGroup;

            // Lane tinting only happens when the stage has more than one player; otherwise the
            // colour loaded with the trail system stays.
            if (player.Stage.Players.Count > 1)
            {
                polGroup.color.SetValue(0, Vector3.Lerp(GameGlobals.LaneColor(player.Selection.Lane), Vector3.One, 0.4f));
            }
            this.addChild(airTrailSystem);

            //Sounds
            jumpSound = new SimpleAudio(SoundEffectManager.SoundEffects[@"Whip"]);
            appearSound = new SimpleAudio(SoundEffectManager.SoundEffects[@"Appear"]);
            hookSound = new SimpleAudio(SoundEffectManager.SoundEffects[@"Hook"]);

            fallParticles = ParticleSystem.Load("Fall");
            this.addChild(fallParticles);

            appearParticles = ParticleSystem.Load("Appear");
            appearParticles.Transform.Translation = new Vector3(0, 1, 0);
            this.addChild(appearParticles);

            //Event subscriptions
            player.Stage.JumpManager.OnPlayerEndsJump += JumpManager_OnPlayerEndsJump;
            // These handlers only play effects; gameplay state itself is read from the player in
            // DoUpdate.
            player.OnFall += new Action(player_OnFall);
            player.OnAppear += new Action(player_OnAppear);
            player.OnLaunchRope += new Action(player_OnLaunchRope);
            player.OnLeaveRope += new Action(player_OnLeaveRope);

            // Seeding lives here keeps the first DoUpdate from seeing an increase; in multiplayer
            // lives stays 0 and is never checked.
            if (cgd != null) lives = cgd.Lives;

            // A 2×2 yellow quad in the XZ plane drawn with the additive shader; DoUpdate rewrites
            // its size and colour every update.
            blastMesh = new Sized2DRectangleMesh(new Vector2(2f), TextureManager.Textures[@"Blast"]);
            blastMesh.UseXZCoords = true;
            blastMesh.Shader = ShaderManager.Shaders["SimpleAdd"];
            blastMesh.Diffuse = new Vector3(1, 1, 0);
            blastMesh.Alpha = 0;
            this.addMesh(blastMesh);

            starParticles = ParticleSystem.Load(@"PlayerStars");
            // Star emitters stay off until DoUpdate sees an air correction.
            starParticles.EnableEmitters = false;
            starParticles.Timer = player.Stage.Timer;

            airCorrectParticles = ParticleSystem.Load(@"AirCorrect");
            airCorrectLeft = airCorrectParticles.getEmitter(@"LeftEmitter");
            airCorrectRight = airCorrectParticles.getEmitter(@"RightEmitter");
            // Both emitters are switched on and off every update in DoUpdate from
            // player.AirAdjust.
            airCorrectLeft.Enabled = false;
            airCorrectRight.Enabled = false;
            airCorrectParticles.Timer = player.Stage.Timer;
            this.addChild(airCorrectParticles);

            if (player.Stage.Players.Count > 1)
            {
                (starParticles.Groups[@"Star"] as BillboardGroup).color.SetValue(0, Vector3.Lerp(GameGlobals.LaneColor(player.Selection.Lane), Vector3.One, 0.4f));
                (airCorrectParticles.Groups[@"Stars"] as BillboardGroup).color.SetValue(0, Vector3.Lerp(GameGlobals.LaneColor(player.Selection.Lane), Vector3.One, 0.2f));
            }

            // Parented to playerItem, so the stars lean with the avatar.
            playerItem.addChild(starParticles);

            extraLifeVoice = new GroupedAudio();
            extraLifeVoice.AllowRepetition = true;
            extraLifeVoice.AddAudio(SoundEffectManager.SoundEffects[@"Voices/ExtraLife1"]);
            extraLifeVoice.AddAudio(SoundEffectManager.SoundEffects[@"Voices/ExtraLife2"]);
            extraLifeVoice.AddAudio(SoundEffectManager.SoundEffects[@"Voices/ExtraLife3"]);
        }

        void player_OnLeaveRope()
        {
            // Random pitch between 0.9 and 1.2 so repeated jumps do not sound identical.
            jumpSound.Speed = GameMath.Random.NextFloat(0.9f, 1.2f);
            jumpSound.Start();
            showRopeParticles();
        }

        /// <summary>
        /// Aims the rope particle system along the vector from the player to the rope origin,
        /// offsets it 1.944 along that direction, and stretches the rectangle emitter to the rope
        /// length, centred halfway along it. For example, a rope length of 10 gives an emitter
        /// height of 10 moved 5 along its local Y.
        /// </summary>
        private void showRopeParticles()
        {
            Vector2 dir = player.RopeOriginPosition - player.Position;
            Vector3 dir2 = new Vector3(dir.X, dir.Y, 0f);
            dir2.Normalize();
            dir2 *= PLAYER_HEIGTH * 0.9f;
            ropeParticles.Transform.Translation = dir2;
                                    
            // Uses the same angle and Y quarter-turn that DoUpdate applies to the rope mesh, so
            // the burst lines up with the drawn rope.
            Quaternion rot = Quaternion.CreateFromAxisAngle(Vector3.UnitZ,
                GameMath.VectorAngle(ref dir) - MathHelper.PiOver2);
            ropeParticles.Transform.Rotation = rot * Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.PiOver2);

            ropeEmitter.height = player.Stage.JumpManager.RopeLength;
            ropeEmitter.transform.Translation = new Vector3(0, player.Stage.JumpManager.RopeLength * 0.5f, 0);

            ropeParticles.Burst();
        }

        

        /// <summary>
        /// Launching bursts rope particles as well, before the hook sound at a random pitch between
        /// 0.85 and 1.15.
        /// </summary>
        void player_OnLaunchRope()
        {
            showRopeParticles();
            hookSound.Speed = GameMath.Random.NextFloat(0.85f, 1.15f);
            hookSound.Start();
        }

        void player_OnFall()
        {
            fallParticles.Burst();
        }

        void player_OnAppear()
        {
            appearParticles.Burst();
            appearSound.Speed = GameMath.Random.NextFloat(0.9f, 1.2f);
            appearSound.Start();
        }

        public override void Dispose()
        {
            // Removes the jump manager subscription so the stage no longer calls into this item
            // after disposal.
            player.Stage.JumpManager.OnPlayerEndsJump -= JumpManager_OnPlayerEndsJump;

            if (hookSound != null)
            {
                hookSound.Dispose();
                hookSound = null;
            }
            if (jumpSound != null)
            {
                jumpSound.Dispose();
                jumpSound = null;
            }
            if (appearSound != null)
            {
                appearSound.Dispose();
                appearSound = null;
            }
            if (extraLifeVoice != null)
            {
                extraLifeVoice.Dispose();
                extraLifeVoice = null;
            }
            
            base.Dispose();
        }

        /// <summary>
        /// This function shows your jump performance and score. This can possibly
        /// not be the fastest way to do it but it is practical enough for testing.
        /// </summary>
        /// <param name="arg1">The id of the player</param>
        /// <param name="arg2">The jump performance result</param>
        private void JumpManager_OnPlayerEndsJump(int arg1, LandLevels arg2)
        {
            // Failed landings show nothing and leave lastLandLevel unchanged, so a later Landed
            // state keeps the previous preset.
            if (arg2 == LandLevels.Failed) return;
            //Just if it is about this player
            if (player.Selection.Id == arg1)
            {
                StringBuilder sb = new StringBuilder();

                lastLandLevel = arg2;

                switch (arg2)
                {
                    case LandLevels.Good: sb.Append(@"GOOD"); break;
                    case LandLevels.Ok: sb.Append(@"OK"); break;
                    case LandLevels.Perfect: sb.Append(@"PERFECT"); break;
                    // Poor landings display "PHEW", which does not match the enum name.
                    case LandLevels.Poor: sb.Append(@"PHEW"); break;
                }

                if (cgd != null)
                {
                    //Show combo
                    if (arg2 == LandLevels.Good || arg2 == LandLevels.Perfect)
                    {
                        // The combo suffix appears only for Good or Perfect landings with a combo
                        // above 1, e.g. Perfect with combo 3 shows "PERFECT x3".
                        if (cgd.ScoreCombo > 1)
                        {
                            sb.Append(@" x");
                            sb.AppendNumber(cgd.ScoreCombo);
                        }
                    }
                }

                msg.DrawMessage(sb.ToString());
                if (cgd != null)
                {
                    //Add score
                    sb.Length = 0;
                    sb.Append('+');
                    int score = GameGlobals.LandScore(arg2);

                    if (arg2 == LandLevels.Good || arg2 == LandLevels.Perfect)
                    {
                        // Good and Perfect scores are multiplied by the combo, e.g. base 100 with
                        // combo 3 shows "+300"; Ok and Poor show the base score.
                        sb.AppendNumber(score * cgd.ScoreCombo);
                    }
                    else
                    {
                        sb.AppendNumber(score);
                    }

                    // Only a positive base score adds the second message.
                    if (score > 0)
                    {
                        //If score is 0, then losing score is not displayed for clarify.
                        msg.AddMessage(sb.ToString(), 500);
                    }
                }

                // Uses the same default timer that DoUpdate reads for the blast fade.
                endJumpTime = Global.Timer.DefaultTimer.CurrentTotalTime;

            }
        }


        /// <summary>
        /// Every branch restarts an animation only when the current one differs, so calling this on
        /// each update does not reset looping clips. The expression is rebuilt each call, so any
        /// state without a case gets a default AvatarExpression.
        /// </summary>
        private void UpdateAnimation()
        {
            AvatarExpression exp = new AvatarExpression();

            switch (player.State)
            {
                case Player.PlayerStates.Air:
                    if (avatar.CurrentAnimationType != Avatar.AnimationType.ColladaAnimation ||
                        avatar.CurrentColladaAnimation != animations[(int)Animations.Air])
                    {
                        avatar.StartAnimation(animations[(int)Animations.Air], true, 0f, false, true);
                    }
                    exp.LeftEye = AvatarEye.LookLeft;
                    exp.RightEye = AvatarEye.LookLeft;
                    exp.LeftEyebrow = AvatarEyebrow.Raised;
                    exp.RightEyebrow = AvatarEyebrow.Raised;
                    exp.Mouth = AvatarMouth.PhoneticAi;

                    break;
                case Player.PlayerStates.Falling:

                    // Falling plays the same clip as Air; only the eyes change to look down.
                    if (avatar.CurrentAnimationType != Avatar.AnimationType.ColladaAnimation ||
                        avatar.CurrentColladaAnimation != animations[(int)Animations.Air])
                    {
                        avatar.StartAnimation(animations[(int)Animations.Air], true, 0f, false, true);
                    }
                    exp.LeftEye = AvatarEye.LookDown;
                    exp.RightEye = AvatarEye.LookDown;
                    exp.LeftEyebrow = AvatarEyebrow.Raised;
                    exp.RightEyebrow = AvatarEyebrow.Raised;
                    exp.Mouth = AvatarMouth.PhoneticAi;

                    break;
                case Player.PlayerStates.Landed:

                    AvatarGenderNeutralAnimationPreset pr;
                    // Ok and any other level fall to the default and get Relieved; a default label
                    // in the middle of a switch is legal C#.
                    switch (lastLandLevel)
                    {
                        case LandLevels.Good: pr = AvatarGenderNeutralAnimationPreset.Pleased; break;
                        default: pr = AvatarGenderNeutralAnimationPreset.Relieved; break;
                        case LandLevels.Perfect: pr = AvatarGenderNeutralAnimationPreset.Excited; break;
                        case LandLevels.Poor: pr = AvatarGenderNeutralAnimationPreset.Listless; break;
                    }

                    // Compares against the body-type-specific preset that the gender-neutral one
                    // resolves to, since that is what the avatar reports as current.
                    if (avatar.CurrentAnimationType != Avatar.AnimationType.BuiltInPresetA ||
                        avatar.CurrentAnimationPreset != Avatar.GetBuiltInPresetFromGenderNeutralPreset(
                            pr,avatar.BodyType))
                    {

                        avatar.StartAnimation(pr, true, 0.2f, true);
                    }

                    exp.LeftEye = AvatarEye.Happy;
                    exp.RightEye = AvatarEye.Happy;
                    exp.LeftEyebrow = AvatarEyebrow.Neutral;
                    exp.RightEyebrow = AvatarEyebrow.Neutral;
                    exp.Mouth = AvatarMouth.Happy;

                    break;
                case Player.PlayerStates.LaunchingRope:
                // Both states share the standing preset and happy face.
                case Player.PlayerStates.Reappearing:

                    if (avatar.CurrentAnimationType != Avatar.AnimationType.BuiltInPresetA ||
                        avatar.CurrentAnimationPreset != AvatarAnimationPreset.Stand0)
                    {
                        avatar.StartAnimation(AvatarAnimationPreset.Stand0, true, 0f, true);
                    }

                    exp.LeftEye = AvatarEye.Happy;
                    exp.RightEye = AvatarEye.Happy;
                    exp.LeftEyebrow = AvatarEyebrow.Neutral;
                    exp.RightEyebrow = AvatarEyebrow.Neutral;
                    exp.Mouth = AvatarMouth.Happy;

                    break;
                case Player.PlayerStates.OnRope:
                        if (avatar.CurrentAnimationType != Avatar.AnimationType.ColladaAnimation ||
                        avatar.CurrentColladaAnimation != animations[(int)Animations.Rope])
                    {
                        avatar.StartAnimation(animations[(int)Animations.Rope], true, 0f, false, true);
                    }
                    exp.LeftEye = AvatarEye.Happy;
                    exp.RightEye = AvatarEye.Happy;
                    exp.LeftEyebrow = AvatarEyebrow.Raised;
                    exp.RightEyebrow = AvatarEyebrow.Raised;
                    exp.Mouth = AvatarMouth.Happy;

                    break;
                case Player.PlayerStates.WalkingToBorder:

                    if (avatar.CurrentAnimationType != Avatar.AnimationType.ColladaAnimation ||
                        avatar.CurrentColladaAnimation != animations[(int)Animations.Walk])
                    {
                        avatar.StartAnimation(animations[(int)Animations.Walk], true, 0f, false, true);
                    }

                    exp.LeftEye = AvatarEye.Neutral;
                    exp.RightEye = AvatarEye.Neutral;
                    exp.LeftEyebrow = AvatarEyebrow.Neutral;
                    exp.RightEyebrow = AvatarEyebrow.Neutral;
                    exp.Mouth = AvatarMouth.Neutral;

                    break;
            }

            avatar.Expression = exp;
        }

        protected override void DoUpdate()
        {

            UpdateAnimation();

            // A dead zone of ±0.05 on AirAdjust: -0.2 lights the right emitter, 0.2 the left, and
            // 0.03 neither; stars emit while either one is on.
            airCorrectRight.Enabled = player.State == Player.PlayerStates.Air && player.AirAdjust < -0.05f;
            airCorrectLeft.Enabled = player.State == Player.PlayerStates.Air && player.AirAdjust > 0.05f;
            starParticles.EnableEmitters = airCorrectLeft.Enabled || airCorrectRight.Enabled;

            // t ramps from 0 to 1 over 300 time units after the last landing. At 150, t = 0.5
            // gives size 6 and colour (0.5,0.5,0); from 300 on, the size stays 8 and the colour is
            // black, which adds nothing under the additive shader.
            float t = GameMath.Clamp(0f, 1f, (float)Global.Timer.DefaultTimer.TimeSince(endJumpTime) / 300f);
            blastMesh.Size = new Vector2(4f * (1f + t));
            blastMesh.Diffuse = new Vector3(1f, 1f, 0f) * (1f - t);

            switch (player.State)
            {
                case Player.PlayerStates.OnRope:
                case Player.PlayerStates.Air:
                    // A trail is created lazily for OnRope and Air. Any other state disables it
                    // and drops the reference, so the next swing or flight starts a new trail.
                    if (airTrail == null)
                    {
                        airTrail = airTrailSystem.CreateTrail(trailElement.Transform);
                    }
                    break;
                default:
                    if (airTrail != null)
                    {
                        airTrailSystem.DisableTrail(airTrail);
                        airTrail = null;
                    }
                    break;
            }

            // X and Y come from the player's 2D position and Z from the lane offset, so lanes are
            // separated in depth.
            this.Transform.Translation = new Vector3(player.Position,
                GameGlobals.LaneOffset(player.Selection.Lane, player.Stage.TotalLanes));

            ropeItem.Visible = player.State == Player.PlayerStates.OnRope || player.State == Player.PlayerStates.LaunchingRope;
            if (ropeItem.Visible)
            {
                Vector2 dir = player.RopeOriginPosition - player.Position;
                Vector3 dir2 = new Vector3(dir.X, dir.Y, 0f);
                dir2.Normalize();
                // The rope mesh sits 1.89 along the rope direction, slightly lower than the
                // particles' 1.944.
                dir2 *= PLAYER_HEIGTH * 0.875f;
                ropeItem.Transform.Translation = dir2;

                Quaternion rot = Quaternion.CreateFromAxisAngle(Vector3.UnitZ,
                    GameMath.VectorAngle(ref dir) - MathHelper.PiOver2);
                ropeItem.Transform.Rotation = rot * Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.PiOver2);

                if (player.State == Player.PlayerStates.LaunchingRope)
                {
                    // The rope fades in as LaunchRopeTime approaches PlayerLaunchRopeTime, e.g.
                    // 150 of 300 gives alpha 0.5; the multiplication by 1f forces floating-point
                    // division if both values are integers.
                    ropeMesh.Alpha = (player.LaunchRopeTime * 1f) / GameGlobals.PlayerLaunchRopeTime;
                }
                else
                {
                    ropeMesh.Alpha = 1f;
                    // On the rope, the avatar leans toward the rope angle by a quarter of the
                    // remaining gap per update.
                    playerItem.Transform.Rotation = Quaternion.Lerp(playerItem.Transform.Rotation, rot,
                        ROPE_ROTATION_LERP);
                }
            }
            else
            {
                // Off the rope, the avatar eases back upright, closing 10% of the remaining
                // rotation per update.
                playerItem.Transform.Rotation = Quaternion.Lerp(playerItem.Transform.Rotation, Quaternion.Identity, 0.1f);
            }

            lastState = player.State;

            //Check for extra lives
            if (cgd != null)
            {
                // Only an increase triggers the message and voice; a loss just updates the stored
                // count below.
                if (cgd.Lives > lives)
                {
                    //Extra lives
                    msg.DrawMessage(@"EXTRA LIFE");
                    extraLifeVoice.Start();
                }
                // Stored on every update so each increase is announced once.
                lives = cgd.Lives;

            }

            base.DoUpdate();
        }
    }
}
