/*
 * Runs one stage of the game on its own clock. It holds the players and platforms and owns a
 * JumpManager created with the multiplayer flag. Setup calls add players from selections, set the
 * lane count and reseed the random generator before StartGame. StartGame initialises the jump
 * manager, makes every player reappear and enters Starting. Update, called once a frame, advances
 * the stage timer by the scaled frame time and moves Starting to Playing and Finishing to Finished
 * after their fixed durations. The add and remove methods raise the matching events.
 */
using System;
using System.Collections.Generic;
using Quasar.Global;
using Quasar.GameUtils.Logic.Mode;

namespace AvatAAAH.Logic.Stage
{
    /// <summary>
    /// A stage: its players and platforms, the jump logic and its own clock.
    /// </summary>
    class Stage : IStage
    {
        /// <summary>
        /// Time the stage stays in Starting (GET READY) before playing.
        /// </summary>
        private const long STARTING_TIME = 2500;
        /// <summary>
        /// Time the stage stays in Finishing (GAME OVER / WINS) before it is finished.
        /// </summary>
        private const long FINISHING_TIME = 3000;

        #region Private fields

        /// <summary>
        /// Backing delegates for the public events below; each is null until a handler is added,
        /// hence the null checks before every raise.
        /// </summary>
        private event Action<Player> playerRemoved;
        private event Action<Platform> platformAdded;
        private event Action<Platform> platformRemoved;
        private event Action<Stage> gameFinished;

        private List<Player> players = new List<Player>();
        private List<Platform> platforms = new List<Platform>();
        private Timer timer = new Timer();
        /// <summary>
        /// Unseeded until SetRandomSeed replaces it, so the jumps StartGame draws depend on whether
        /// the seed was set first.
        /// </summary>
        private System.Random random = new System.Random();
        private JumpManager jumpManager;

        private StageState stageState = StageState.Created;
        /// <summary>
        /// State to return to on Resume; only meaningful while stageState is Paused.
        /// </summary>
        private StageState stateBeforePause;
        /// <summary>
        /// Set by SimulatePause: IsPaused reports true while Update keeps running the stage
        /// normally.
        /// </summary>
        private bool simulatedPause;
        /// <summary>
        /// Stage timer's TotalTime at the last SetState; the Starting and Finishing durations are
        /// measured from it.
        /// </summary>
        private long stateChangeTime;

        private float timescale = 1;
        /// <summary>
        /// Fractional leftover of the scaled frame time, carried to the next frame because the
        /// timer only advances by whole units.
        /// </summary>
        private float pendingTime;
        /// <summary>
        /// Zero until SetLaneCount is called.
        /// </summary>
        private int totalLanes;

        #endregion // Private fields

        public Stage(bool isMultiplayer)
        {
            jumpManager = new JumpManager(this, isMultiplayer);
        }

        #region Events

        public event Action<Player> OnPlayerRemoved
        {
            add { playerRemoved += value; }
            remove { playerRemoved -= value; }
        }

        public event Action<Platform> OnPlatformAdded
        {
            add { platformAdded += value; }
            remove { platformAdded -= value; }
        }

        public event Action<Platform> OnPlatformRemoved
        {
            add { platformRemoved += value; }
            remove { platformRemoved -= value; }
        }

        public event Action<Stage> OnGameFinished
        {
            add { gameFinished += value; }
            remove { gameFinished -= value; }
        }

        #endregion // Events

        #region Properties

        /// <summary>
        /// Returns the live list, so callers see additions and removals made through this class.
        /// </summary>
        public List<Player> Players
        {
            get { return players; }
        }

        public IEnumerable<Platform> Platforms
        {
            get { return platforms; }
        }

        public JumpManager JumpManager
        {
            get { return jumpManager; }
        }

        /// <summary>
        /// Clock of the stage: advanced by the frame time times the timescale, frozen while paused.
        /// </summary>
        public Timer Timer
        {
            get { return timer; }
        }

        public float Timescale
        {
            get { return timescale; }
            set { timescale = value; }
        }

        public System.Random Random
        {
            get { return random; }
        }

        public int TotalLanes
        {
            get { return totalLanes; }
        }

        public StageState StageState
        {
            get { return stageState; }
        }

        public bool IsInPlayableState
        {
            // True during both the GET READY countdown and play; false when created, paused,
            // finishing or finished.
            get { return stageState == StageState.Starting || stageState == StageState.Playing; }
        }

        public bool IsPaused
        {
            // True for a real pause and for a simulated one, but only a real pause stops Update
            // from advancing the clock.
            get { return stageState == StageState.Paused || simulatedPause; }
        }

        #endregion // Properties

        #region Setup

        public void AddSelection(PlayerSelection selection)
        {
            // Players are appended in call order, which is also the order GetPlayerById searches.
            players.Add(Player.LoadPlayer(this, selection));
        }

        public void SetLaneCount(int lanes)
        {
            totalLanes = lanes;
        }

        public void SetRandomSeed(int seed)
        {
            random = new System.Random(seed);
        }

        public Player GetPlayerById(int id)
        {
            // Linear search by selection id; returns the first match, or null when no player has
            // that id, for example after RemovePlayer.
            foreach (Player player in players)
                if (player.Selection.Id == id)
                    return player;
            return null;
        }

        public void RemovePlayer(Player player)
        {
            // The list drops the player before the jump manager hears of it by id, and listeners
            // run last, so they see the stage without that player.
            players.Remove(player);
            jumpManager.PlayerRemoved(player.Selection.Id);

            if (playerRemoved != null)
                playerRemoved(player);
        }

        public void AddPlatform(Platform platform)
        {
            platforms.Add(platform);

            if (platformAdded != null)
                platformAdded(platform);
        }

        public void RemovePlatform(Platform platform)
        {
            platforms.Remove(platform);

            if (platformRemoved != null)
                platformRemoved(platform);
        }

        #endregion // Setup

        #region Game flow

        /// <summary>
        /// Online: the stage waits (Created) until the host starts it (seed + StartGame).
        /// </summary>
        public void PrepareGame()
        {
        }

        /// <summary>
        /// Starts the stage: first jump (drawn from the stage's Random, so after any SetRandomSeed), then GET READY.
        /// </summary>
        public void StartGame()
        {
            jumpManager.Init();

            foreach (Player player in players)
                player.Reappear();

            SetState(StageState.Starting);
        }

        public void EndStage()
        {
            // Repeat calls while finishing or finished are ignored, so the FINISHING_TIME
            // countdown is not restarted.
            if (stageState == StageState.Finishing || stageState == StageState.Finished)
                return;

            SetState(StageState.Finishing);
        }

        public void Pause()
        {
            // Without this guard a second Pause would store Paused in stateBeforePause, and Resume
            // could never leave the pause.
            if (stageState == StageState.Paused)
                return;

            stateBeforePause = stageState;
            // Assigned directly rather than through SetState, so stateChangeTime is kept; since
            // the clock stands still while paused, a Starting or Finishing countdown continues
            // where it stopped.
            stageState = StageState.Paused;
        }

        /// <summary>
        /// Online: shows the pause but the stage runs on.
        /// </summary>
        public void SimulatePause()
        {
            simulatedPause = true;
        }

        public void Resume()
        {
            // Only a real pause restores the saved state; a simulated pause is cleared in every
            // case.
            if (stageState == StageState.Paused)
                stageState = stateBeforePause;

            simulatedPause = false;
        }

        private void SetState(StageState state)
        {
            stageState = state;
            // Uses the stage timer, not the global one, so timescale and pauses stretch the state
            // durations.
            stateChangeTime = timer.TotalTime;
        }

        /// <summary>
        /// Updates the stage once a frame.
        /// </summary>
        public void Update()
        {
            int elapsed = 0;
            if (stageState != StageState.Paused)
            {
                // Example: a frame interval of 17 at timescale 0.5 adds 8.5; 8 goes to the timer
                // and 0.5 is kept for the next frame.
                pendingTime += Timer.DefaultTimer.LastInterval * timescale;
                elapsed = (int)pendingTime;
                pendingTime -= elapsed;
            }
            // While paused, elapsed stays 0, so the stage clock does not move.
            timer.Advance(elapsed);

            switch (stageState)
            {
                case StageState.Starting:
                    if (timer.TimeSince(stateChangeTime) >= STARTING_TIME)
                        SetState(StageState.Playing);
                    break;
                case StageState.Playing:
                    // Jumps update before players; nothing here updates players in any other
                    // state, so they stay still outside Playing.
                    jumpManager.Update();
                    foreach (Player player in players)
                        player.Update();
                    break;
                case StageState.Finishing:
                    if (timer.TimeSince(stateChangeTime) >= FINISHING_TIME)
                    {
                        // The state is set before gameFinished is raised, so handlers see
                        // Finished, and the event fires once because Finished matches no case
                        // afterwards.
                        SetState(StageState.Finished);

                        if (gameFinished != null)
                            gameFinished(this);
                    }
                    break;
            }
        }

        #endregion // Game flow
    }
}
