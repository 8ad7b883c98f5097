/*
 * Runs the jump cycle of a stage. It rolls the gravity, wind and platform width, rolls the jump
 * geometry, adds platforms to the stage and derives the rope, and a state machine in Update paces
 * the players. ReadyForNextJump waits 500 timer units, then walks the players to the border and
 * enters PreparingJump. Once every player has reported ready, the ropes launch and the state
 * becomes Jumping. Once every player has landed and 1000 units have passed since the last landing,
 * EndJump raises the success or failure event. Settings come from a per-world table in single
 * player, from the jump index in multiplayer, or from a peer through the second PrepareNextJump
 * overload.
 */
using AvatAAAH.Logic.Mode.Multiplayer;
using Microsoft.Xna.Framework;
using Quasar.Global;
using Quasar.Particles;
using System;
using System.Collections.Generic;

namespace AvatAAAH.Logic.Stage
{
    /// <summary>
    /// Manager class for the jumping logic and player control.
    /// </summary>
    class JumpManager
    {
        #region Nested types

        public struct EnviromentSettings
        {
            public int Gravity;
            public int Wind;
            public PlatformWidths Width;
        }

        public struct JumpSettings
        {
            public float XAdvance;
            public float YAdvance;
            public float Width;
            public float RopeYAdvance;
        }

        public enum JumpStates
        {
            Jumping = 0,
            ReadyForNextJump = 1,
            RepeatJump = 2,
            PreparingJump = 3,
        }

        public enum PlatformWidths
        {
            Big = 0,
            Medium = 1,
            Small = 2,
            VerySmall = 3,
            Smallest = 4,
        }

        #endregion // Nested types

        #region Private fields

        /// <summary>
        /// EndJump raises successfulJump and failedJump, and PlayerEndedJump raises endJump. The
        /// public events only add and remove handlers here.
        /// </summary>
        private event Action successfulJump;
        private event Action<int, LandLevels> endJump;
        private event Action failedJump;
        /// <summary>
        /// The manager starts as if a jump had just been prepared, so that Update's 500-unit wait
        /// applies from the start.
        /// </summary>
        private JumpStates jumpState = JumpStates.ReadyForNextJump;

        private bool isMultiplayer;

        private Stage stage;
        /// <summary>
        /// CreateNextPlatform shifts these three platforms along on every jump. A platform is
        /// removed from the stage only after it has served as previousPlatform.
        /// </summary>
        private Platform previousPlatform;
        private Platform startPlatform;
        private Platform targetPlatform;

        /// <summary>
        /// Point where the rope is connected to the air.
        /// </summary>
        private Vector2 ropeConnectionPoint;

        /// <summary>
        /// Length of the rope from connection point up to the player.
        /// </summary>
        private float ropeLength;
        /// <summary>
        /// Angle of the rope from connect point to the top of the rope.
        /// </summary>
        private float ropeAngle;

        /// <summary>
        /// In single player, jumpIndex counts jumps within the current world and resets when
        /// worldIndex advances. In multiplayer it only grows until Init.
        /// </summary>
        private int worldIndex;
        private int jumpIndex;

        /// <summary>
        /// Three routes overwrite this: UpdateWorldSettings, UpdateMultiplayerSettings, or the
        /// PrepareNextJump overload that takes received settings.
        /// </summary>
        private EnviromentSettings environmentSettings = new EnviromentSettings();
        private JumpSettings jumpSettings = new JumpSettings();

        /// <summary>
        /// This is a running sum of every offset passed to CreatePlatform. Each platform's position
        /// is therefore relative to the one created before it.
        /// </summary>
        private Vector2 currentPlatformOffset = Vector2.Zero;
        /// <summary>
        /// Height the player falls.
        /// </summary>
        private float fallHeight;

        /// <summary>
        /// Time of last state change.
        /// </summary>
        private long stateChangeTime;
        /// <summary>
        /// Timestamp of last landing of a player.
        /// </summary>
        private long lastLand;

        /// <summary>
        /// Both maps are keyed by player id. Update compares their counts against
        /// stage.Players.Count, so an entry for a departed player must be removed through
        /// PlayerRemoved.
        /// </summary>
        private Dictionary<int, LandLevels> landedPlayers;
        private Dictionary<int, bool> readyPlayers;

        #endregion // Private fields

        #region Constructor

        public JumpManager(Stage stage, bool isMultiplayer)
        {
            this.stage = stage;
            this.isMultiplayer = isMultiplayer;

            // The first platform sits at the origin with width 3 and is both start and target. The
            // first CreateNextPlatform turns it into startPlatform and leaves previousPlatform
            // null.
            startPlatform = targetPlatform = CreatePlatform(Vector2.Zero, 3f);

            landedPlayers = new Dictionary<int, LandLevels>(stage.Players.Count);
            readyPlayers = new Dictionary<int, bool>(stage.Players.Count);
        }

        #endregion // Constructor

        #region Public members

        #region Events

        public event Action OnSuccessfulJump
        {
            add { successfulJump += value; }
            remove { successfulJump -= value; }
        }

        public event Action<int, LandLevels> OnPlayerEndsJump
        {
            add { endJump += value; }
            remove { endJump -= value; }
        }

        public event Action OnFailedJump
        {
            add { failedJump += value; }
            remove { failedJump -= value; }
        }

        #endregion // Events

        #region Properties

        public JumpStates JumpState
        {
            get { return jumpState; }
        }

        public bool IsMultiplayer
        {
            get { return isMultiplayer; }
        }

        public Platform PreviousPlatform
        {
            get { return previousPlatform; }
        }

        public Platform StartPlatform
        {
            get { return startPlatform; }
        }

        public Platform TargetPlatform
        {
            get { return targetPlatform; }
        }

        public Vector2 RopeConnectionPoint
        {
            get { return ropeConnectionPoint; }
        }

        public float RopeLength
        {
            get { return ropeLength; }
        }

        public float RopeAngle
        {
            get { return ropeAngle; }
        }

        /// <summary>
        /// Offset of the angle so Sin(angle + offset) gives 0 when the rope is hanging straight down.
        /// </summary>
        public float RopeSinOffset
        {
            get { return (ropeAngle - MathHelper.PiOver2); }
        }

        /// <summary>
        /// Height the player falls.
        /// </summary>
        public float FallHeight
        {
            get { return fallHeight; }
        }

        public int CurrentWorld
        {
            get { return worldIndex; }
        }

        public int JumpIndex
        {
            get { return jumpIndex; }
        }

        public EnviromentSettings Environment
        {
            get { return environmentSettings; }
        }

        public int GravityLevel
        {
            get { return environmentSettings.Gravity; }
        }

        public float GravityFactor
        {
            get { return GameGlobals.Gravity(environmentSettings.Gravity); }
        }

        public int WindLevel
        {
            get { return environmentSettings.Wind; }
        }

        public float WindFactor
        {
            get { return GameGlobals.Wind(environmentSettings.Wind); }
        }

        public PlatformWidths PlatformWidth
        {
            get { return environmentSettings.Width; }
        }

        public JumpSettings Jump
        {
            get { return jumpSettings; }
        }

        #endregion // Properties

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Init()
        {
            // Init does not reset platforms or currentPlatformOffset. Because jumpIndex is 0,
            // UpdateWorldSettings runs only if JumpsPerWorld is 0 or less. Otherwise world 0 keeps
            // the default environment of gravity 0, wind 0 and Big, which matches world 0's table
            // entry.
            jumpIndex = 0;
            worldIndex = 0;
            PrepareNextJump(false);
        }

        private void UpdateWorldSettings()
        {
            WorldSettings worldSettings = GetWorldSettings(worldIndex);
            // Each value is drawn from the world's range X..Y, with Y + 1 passed as the upper
            // argument. For world 1, gravity calls Next(2, 6).
            environmentSettings.Gravity = stage.Random.Next(worldSettings.GravityRange.X, worldSettings.GravityRange.Y + 1);
            environmentSettings.Wind = stage.Random.Next(worldSettings.WindRange.X, worldSettings.WindRange.Y + 1);
            environmentSettings.Width = worldSettings.PlatformWidth;
        }

        private void UpdateMultiplayerSettings(int jumpIndex)
        {
            // The wind and gravity magnitude range grows with the jump index and is capped at 20.
            // For jumpIndex 7 the range is 3..7. From jumpIndex 40 onward both bounds are 20.
            int minWindLevel = Math.Min(20, jumpIndex / 2);
            int maxWindLevel = Math.Min(20, jumpIndex);

            // The roll has four outcomes. Values 0 and 1 set gravity only, 2 sets wind only, and 3
            // sets both. Each chosen level gets a random sign, and any level not chosen stays 0.
            int windAxis = GameMath.Random.Next(4);

            int gravityLevel = 0;
            int windLevel = 0;
            switch (windAxis)
            {
                case 0:
                case 1:
                    gravityLevel = GameMath.Random.Next(minWindLevel, maxWindLevel + 1) * (GameMath.Random.NextBool() ? 1 : -1);
                    break;
                case 2:
                    windLevel = GameMath.Random.Next(minWindLevel, maxWindLevel + 1) * (GameMath.Random.NextBool() ? 1 : -1);
                    break;
                case 3:
                    gravityLevel = GameMath.Random.Next(minWindLevel, maxWindLevel + 1) * (GameMath.Random.NextBool() ? 1 : -1);
                    windLevel = GameMath.Random.Next(minWindLevel, maxWindLevel + 1) * (GameMath.Random.NextBool() ? 1 : -1);
                    break;
            };

            PlatformWidths width = PlatformWidths.Big;
            // The width narrows by jump index. For example, jumpIndex 12 gives Small, and 25 or
            // more gives Smallest.
            if (jumpIndex < 5)
                width = PlatformWidths.Big;
            else if (jumpIndex < 10)
                width = PlatformWidths.Medium;
            else if (jumpIndex < 15)
                width = PlatformWidths.Small;
            else if (jumpIndex < 25)
                width = PlatformWidths.VerySmall;
            else
                width = PlatformWidths.Smallest;

            environmentSettings.Gravity = gravityLevel;
            environmentSettings.Width = width;
            environmentSettings.Wind = windLevel;
        }

        private struct WorldSettings
        {
            public Int2 WindRange;
            public Int2 GravityRange;
            public PlatformWidths PlatformWidth;

            public WorldSettings(Int2 windRange, Int2 gravityRange, PlatformWidths platformWidth)
            {
                this.WindRange = windRange;
                this.GravityRange = gravityRange;
                this.PlatformWidth = platformWidth;
            }
        }

        /// <summary>
        /// Worlds 0 to 29 each have an entry. In each entry the first Int2 is the wind range and
        /// the second is the gravity range, both read as (min, max). Any other index falls back to
        /// zero ranges with Big.
        /// </summary>
        private static WorldSettings GetWorldSettings(int worldIndex)
        {
            switch (worldIndex)
            {
                case 0: return new WorldSettings(Int2.Zero, Int2.Zero, PlatformWidths.Big);
                case 1: return new WorldSettings(Int2.Zero, new Int2(2, 5), PlatformWidths.Big);
                case 2: return new WorldSettings(new Int2(-5, -2), Int2.Zero, PlatformWidths.Medium);
                case 3: return new WorldSettings(new Int2(2, 5), new Int2(-5, -2), PlatformWidths.Medium);
                case 4: return new WorldSettings(Int2.Zero, Int2.Zero, PlatformWidths.Small);
                case 5: return new WorldSettings(Int2.Zero, new Int2(5, 15), PlatformWidths.Medium);
                case 6: return new WorldSettings(new Int2(-15, -5), Int2.Zero, PlatformWidths.Medium);
                case 7: return new WorldSettings(Int2.Zero, Int2.Zero, PlatformWidths.Small);
                case 8: return new WorldSettings(Int2.Zero, new Int2(-15, -5), PlatformWidths.Medium);
                case 9: return new WorldSettings(new Int2(-10, -5), new Int2(-10, -5), PlatformWidths.Medium);
                case 10: return new WorldSettings(new Int2(10, 15), Int2.Zero, PlatformWidths.Small);
                case 11: return new WorldSettings(new Int2(5, 15), new Int2(8, 15), PlatformWidths.Small);
                case 12: return new WorldSettings(new Int2(-15, -5), new Int2(-15, -5), PlatformWidths.Small);
                case 13: return new WorldSettings(new Int2(10, 15), new Int2(10, 20), PlatformWidths.Small);
                case 14: return new WorldSettings(Int2.Zero, Int2.Zero, PlatformWidths.Small);
                case 15: return new WorldSettings(Int2.Zero, new Int2(-15, -10), PlatformWidths.VerySmall);
                case 16: return new WorldSettings(new Int2(-20, -15), Int2.Zero, PlatformWidths.VerySmall);
                case 17: return new WorldSettings(Int2.Zero, new Int2(10, 20), PlatformWidths.VerySmall);
                case 18: return new WorldSettings(new Int2(15, 20), new Int2(-15, -10), PlatformWidths.VerySmall);
                case 19: return new WorldSettings(Int2.Zero, Int2.Zero, PlatformWidths.VerySmall);
                case 20: return new WorldSettings(new Int2(10, 20), new Int2(10, 10), PlatformWidths.VerySmall);
                case 21: return new WorldSettings(new Int2(10, 10), new Int2(10, 20), PlatformWidths.VerySmall);
                case 22: return new WorldSettings(new Int2(-20, -10), new Int2(-10, -10), PlatformWidths.VerySmall);
                case 23: return new WorldSettings(new Int2(-10, -10), new Int2(-20, -10), PlatformWidths.VerySmall);
                case 24: return new WorldSettings(Int2.Zero, Int2.Zero, PlatformWidths.Smallest);
                case 25: return new WorldSettings(new Int2(20, 20), new Int2(-20, 20), PlatformWidths.Smallest);
                case 26: return new WorldSettings(new Int2(-20, -20), new Int2(-20, 20), PlatformWidths.Smallest);
                case 27: return new WorldSettings(new Int2(-20, 20), new Int2(-20, -20), PlatformWidths.Smallest);
                case 28: return new WorldSettings(new Int2(-20, 20), new Int2(20, 20), PlatformWidths.Smallest);
                case 29: return new WorldSettings(new Int2(-20, 20), new Int2(-20, 20), PlatformWidths.Smallest);
                default: return new WorldSettings(Int2.Zero, Int2.Zero, PlatformWidths.Big);
            }
        }

        /// <summary>
        /// readyPlayers is cleared so that PreparingJump waits for fresh ready reports from every
        /// player. NextJump and RepeatJump have identical bodies.
        /// </summary>
        private void NextJump()
        {
            stateChangeTime = stage.Timer.TotalTime;

            foreach (var player in stage.Players)
                player.WalkToBorder();

            readyPlayers.Clear();

            jumpState = JumpStates.PreparingJump;
        }

        private void RepeatJump()
        {
            stateChangeTime = stage.Timer.TotalTime;

            foreach (var player in stage.Players)
                player.WalkToBorder();

            readyPlayers.Clear();
            jumpState = JumpStates.PreparingJump;
        }

        /// <summary>
        /// landedPlayers is cleared so that Jumping waits for every player to land again before
        /// EndJump.
        /// </summary>
        private void StartJump()
        {
            stateChangeTime = stage.Timer.TotalTime;

            foreach (var player in stage.Players)
                player.LaunchRope();

            landedPlayers.Clear();

            jumpState = JumpStates.Jumping;
        }

        /// <summary>
        /// The offset is relative to the last platform created. Offsets (17, -7) then (16, -8)
        /// place the second platform at (33, -15).
        /// </summary>
        private Platform CreatePlatform(Vector2 offset, float width)
        {
            currentPlatformOffset += offset;
            Platform platform = new Platform(stage, currentPlatformOffset, width);
            stage.AddPlatform(platform);
            return platform;
        }

        /// <summary>
        /// Time of last state change.
        /// </summary>
        public long StateChangeTime
        {
            get { return stateChangeTime; }
        }

        /// <summary>
        /// Removing the departed player's entries keeps the Update count checks comparable with
        /// stage.Players.Count.
        /// </summary>
        public void PlayerRemoved(int id)
        {
            landedPlayers.Remove(id);
            readyPlayers.Remove(id);
        }

        public LandLevels GetPlayerLandLevel(int id)
        {
            LandLevels landLevel;

            // If the player has not landed this jump, TryGetValue leaves landLevel at the default
            // LandLevels value.
            landedPlayers.TryGetValue(id, out landLevel);

            return landLevel;
        }

        public void PlayerReadyToJump(int id)
        {
            readyPlayers[id] = true;
        }

        public void PlayerEndedJump(int id, LandLevels landLevel)
        {
            // A repeated report for the same id overwrites the earlier level. Each report restarts
            // the 1000-unit wait that Update applies before EndJump.
            landedPlayers[id] = landLevel;
            lastLand = stage.Timer.TotalTime;

            if (endJump != null)
                endJump(id, landLevel);
        }

        /// <summary>
        /// Updates the manager.
        /// </summary>
        public void Update()
        {
            switch (jumpState)
            {
                case JumpStates.ReadyForNextJump:
                    if (stage.Timer.TimeSince(stateChangeTime) >= 500)
                        NextJump();
                    break;
                case JumpStates.PreparingJump:
                    // The counts must match exactly. With no players, 0 equals 0 and the jump
                    // starts at once.
                    if (readyPlayers.Count == stage.Players.Count)
                        StartJump();
                    break;
                case JumpStates.RepeatJump:
                    if (stage.Timer.TimeSince(stateChangeTime) >= 500)
                        RepeatJump();
                    break;
                case JumpStates.Jumping:
                    // EndJump leaves jumpState at Jumping. Update therefore calls it again on each
                    // later update until PrepareNextJump or PrepareRepeatJump changes the state.
                    if ((landedPlayers.Count == stage.Players.Count) && (stage.Timer.TimeSince(lastLand) >= 1000))
                        EndJump();
                    break;
            }
        }

        private void EndJump()
        {
            // A single non-failed landing makes the jump successful. If landedPlayers is empty,
            // allFailed stays true and failedJump is raised.
            bool allFailed = true;

            foreach (var x in landedPlayers)
                if (x.Value != LandLevels.Failed)
                    allFailed = false;

            if (allFailed)
            {
                if (failedJump != null)
                    failedJump();
            }
            else
            {
                if (successfulJump != null)
                    successfulJump();
            }
        }

        /// <summary>
        /// Prepares a repeat jump.
        /// </summary>
        public void PrepareRepeatJump()
        {
            // The platforms and settings are kept. RepeatJump state waits 500 units, then
            // RepeatJump sends the players back to PreparingJump.
            foreach (var player in stage.Players)
                player.Reappear();

            jumpState = JumpStates.RepeatJump;
            stateChangeTime = stage.Timer.TotalTime;
        }

        /// <summary>
        /// Prepares the next jump.
        /// </summary>
        /// <param name="increase">If set to <c>true</c> the jump index increases by 1.</param>
        public void PrepareNextJump(bool increase)
        {
            if (increase)
                jumpIndex++;

            // In single player the environment is rerolled only when jumpIndex reaches
            // JumpsPerWorld and worldIndex advances, so gravity and wind stay fixed within a
            // world. In multiplayer the environment is rerolled on every call.
            if (!isMultiplayer)
            {
                if (jumpIndex >= GameGlobals.JumpsPerWorld)
                {
                    worldIndex++;
                    jumpIndex = 0;

                    UpdateWorldSettings();
                }
            }
            else
                UpdateMultiplayerSettings(jumpIndex);

            // X advance between 15 and 20.
            jumpSettings.XAdvance = stage.Random.NextFloat(15, 20);

            // Y advance between 6.5 and 8.5.
            jumpSettings.YAdvance = stage.Random.NextFloat(6.5f, 8.5f);

            float width;
            // The width band follows PlatformWidth, which was just set above. Big and the default
            // case both give 3.5 to 5.
            switch (PlatformWidth)
            {
                case PlatformWidths.Big:
                    width = stage.Random.NextFloat(3.5f, 5);
                    break;
                case PlatformWidths.Medium:
                    width = stage.Random.NextFloat(2.5f, 3.5f);
                    break;
                case PlatformWidths.Small:
                    width = stage.Random.NextFloat(1.75f, 2.5f);
                    break;
                case PlatformWidths.VerySmall:
                    width = stage.Random.NextFloat(1.25f, 1.75f);
                    break;
                case PlatformWidths.Smallest:
                    width = stage.Random.NextFloat(0.75f, 1.25f);
                    break;
                default:
                    width = stage.Random.NextFloat(3.5f, 5);
                    break;
            }

            jumpSettings.Width = width;
            jumpSettings.RopeYAdvance = stage.Random.NextFloat(5.5f, 6.0f);

            // CreateNextPlatform reads jumpSettings, so all four values must be assigned before it
            // runs.
            CreateNextPlatform();

            jumpState = JumpStates.ReadyForNextJump;
            stateChangeTime = stage.Timer.TotalTime;
        }

        /// <summary>
        /// Prepares the next jump with the given settings, increasing the jump index by 1.
        /// </summary>
        public void PrepareNextJump(EnviromentSettings environment, JumpSettings jumpSettings)
        {
            // No random draws and no world check happen here. The received values are used as they
            // are, and incrementing jumpIndex keeps this counter in step with the sender's.
            jumpIndex++;

            this.environmentSettings = environment;
            this.jumpSettings = jumpSettings;

            CreateNextPlatform();

            jumpState = JumpStates.ReadyForNextJump;
            stateChangeTime = stage.Timer.TotalTime;
        }

        private void CreateNextPlatform()
        {
            // Remove the previous platform if it's set and different from the start of the current jump.
            if ((previousPlatform != null) && (previousPlatform != startPlatform))
                stage.RemovePlatform(previousPlatform);

            // previousPlatform becomes the old start, the old target becomes the new start, and a
            // new target is created at XAdvance to the right and YAdvance up from the last
            // platform.
            previousPlatform = startPlatform;
            startPlatform = targetPlatform;
            targetPlatform = CreatePlatform(new Vector2(jumpSettings.XAdvance, -jumpSettings.YAdvance), jumpSettings.Width);

            // The rope anchor sits about 45% of the horizontal gap, minus a quarter of the target
            // width, ahead of the start's jump point, and RopeYAdvance above it. With XAdvance 18,
            // Width 2 and RopeYAdvance 6, ropeX is 8.1 - 0.5 = 7.6 and ropeLength is sqrt(7.6² +
            // 6²) ≈ 9.68.
            float ropeX = jumpSettings.XAdvance * 0.45f - (jumpSettings.Width * 0.25f);
            Vector2 ropeVector = new Vector2(ropeX, jumpSettings.RopeYAdvance);
            ropeLength = ropeVector.Length();
            ropeAngle = GameMath.VectorAngle(ropeVector);
            ropeConnectionPoint = new Vector2(startPlatform.JumpPoint, startPlatform.Position.Y) + ropeVector;
            // fallHeight is taken from the target platform's Y position less
            // GameGlobals.PlatformHeight, so it changes with each new target.
            fallHeight = targetPlatform.Position.Y - GameGlobals.PlatformHeight;
        }

        #endregion // Public members
    }
}
