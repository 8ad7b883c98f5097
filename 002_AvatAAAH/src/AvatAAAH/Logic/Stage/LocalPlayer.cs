/*
 * Drives the player on this console from its own gamepad and mirrors its jump to an online
 * session. The constructor binds a gamepad input group to the player's PlayerIndex. Each
 * overridden step runs the base physics first and then adds the local behaviour. UpdateRope
 * releases the rope on button A or after a timeout. UpdateAir feeds the stick into the air
 * steering. LeaveRope, Fall and Land report to the JumpManager or to the online session when the
 * game is online, and each also vibrates the pad.
 */
using Microsoft.Xna.Framework;
using Quasar.GameUtils.Logic.Mode;
using Quasar.GameUtils.XBLIG.Avatar;
using Quasar.Input;
using AvatAAAH.Logic.Mode.Multiplayer;
using Quasar.Global;

namespace AvatAAAH.Logic.Stage
{
  class LocalPlayer : Player
  {
    /// <summary>
    /// Minimum gap, in stage timer units, between two air-position messages sent to the online
    /// session.
    /// </summary>
    private const long NETWORK_UPDATE_INTERVAL = 50;
    /// <summary>
    /// Time after the JumpManager's last state change after which the player is released from the
    /// rope even without pressing A.
    /// </summary>
    private const long ROPE_READY_TO_LEAVE_TIME = 18000;

    private LocalPlayerSelection playerSelection;
    private DefaultXboxGamepadGroup inputGroup;

    /// <summary>
    /// Timer time of the last air update that was sent. It starts at 0, so the first update goes
    /// out once TotalTime passes 50.
    /// </summary>
    private long lastNetworkUpdate;

    public LocalPlayerSelection PlayerSelection { get { return playerSelection; } }
    public PlayerIndex Owner { get { return playerSelection.PlayerIndex; } }

    public LocalPlayer( Stage stage, LocalPlayerSelection selection )
      : base( stage, selection )
    {
      playerSelection = selection;
      // The group is registered with the InputManager so that ButtonA and Movement read this
      // player's own pad.
      inputGroup = InputManager.Instance.CreateXboxGamepadGroup( Owner );

      InputManager.Instance.AddInputGroup( inputGroup );
    }

    protected override void UpdateRope()
    {
      // The base swing runs first, so the release below uses this frame's rope angle and speed.
      base.UpdateRope();
      if ( inputGroup.ButtonA() )
      {
        LeaveRope();
      }
      else if ( stage.Timer.TimeSince( stage.JumpManager.StateChangeTime ) >= ROPE_READY_TO_LEAVE_TIME )
      {
        // Forced release: the player jumps anyway once the rope timeout has passed since the
        // JumpManager's state change.
        LeaveRope();
      }
    }

    protected override void LeaveRope()
    {
      base.LeaveRope();

      // The cast gives null when the current persistent data is not multiplayer data, so
      // single-console play skips all network sends.
      MultiplayerPersistentGameData data = GameManager.PersistentData as MultiplayerPersistentGameData;
      if ( data != null )
      {
        if ( data.IsOnline )
        {
          data.Online.SendPlayerJumpInfo( this );
        }
      }

      // A short, light rumble for leaving the rope. The same pattern is used in ConnectRope.
      Gamepad.Instance( Owner ).vibrateFor( 0.6f, 0, 250 );
    }

    protected override void Fall()
    {
      base.Fall();

      // Falling off always counts as a Failed jump for this player's id.
      stage.JumpManager.PlayerEndedJump( Selection.Id, LandLevels.Failed );

      MultiplayerPersistentGameData data = GameManager.PersistentData as MultiplayerPersistentGameData;
      if (data != null)
      {
        if ( data.IsOnline )
        {
          data.Online.SendPlayerEndedJump( this, LandLevels.Failed );
        }
      }

      Gamepad.Instance( Owner ).vibrateFor( 1, 1, 800 );
    }

    protected override void ConnectRope()
    {
      base.ConnectRope();

      Gamepad.Instance( Owner ).vibrateFor( 0.6f, 0, 250 );
    }

    protected override void Land( Platform platform )
    {
      base.Land( platform );

      // The landing grade comes from where on the platform the player's X ended up.
      LandLevels ll = platform.LandLevel(position.X);
      stage.JumpManager.PlayerEndedJump( Selection.Id, ll );

      MultiplayerPersistentGameData data = GameManager.PersistentData as MultiplayerPersistentGameData;
      if ( data != null )
      {
        if ( data.IsOnline )
        {
          data.Online.SendPlayerEndedJump( this, ll );
        }
      }

      // Landing rumbles less strongly than a fall does.
      Gamepad.Instance( Owner ).vibrateFor( 0.5f, 1, 400 );
    }

    protected override void UpdateAir()
    {
      // The stick is read before base.UpdateAir, which uses airAdjust, so steering takes effect in
      // the same frame.
      Vector2 movement = inputGroup.Movement();
      airAdjust = movement.X;

      base.UpdateAir();

      MultiplayerPersistentGameData data = GameManager.PersistentData as MultiplayerPersistentGameData;
      if ( data != null )
      {
        // Sending is throttled. With the last send at 1000, the next one only happens when
        // TotalTime is above 1050.
        if ( data.IsOnline && Timer.DefaultTimer.TotalTime > lastNetworkUpdate + NETWORK_UPDATE_INTERVAL )
        {
          lastNetworkUpdate = Timer.DefaultTimer.TotalTime;
          data.Online.SendPlayerAirUpdate( this );
        }
      }
    }
  }
}
