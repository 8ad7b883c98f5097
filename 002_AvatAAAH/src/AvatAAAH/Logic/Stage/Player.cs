/*
 * Runs one jumper's state machine and physics: reappear, walk to the platform edge, throw a rope,
 * swing, fly, then land, splat or fall. Update is called each frame and switches on the current
 * state. The transition methods change state and fire the events. LocalPlayer and NetworkPlayer
 * override the protected virtual steps. All timing and geometry come from the shared Stage,
 * meaning its Timer and its JumpManager's start and target platforms, rope values, gravity, wind
 * and fall height. Y points up: gravity subtracts from it, and falling is detected by Y dropping
 * to FallHeight.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Quasar.Global;
using Quasar.Input;
using Quasar.GameUtils.Logic.Mode;
using Quasar.GameUtils.XBLIG.Avatar;

namespace AvatAAAH.Logic.Stage
{
  class Player
  {
    public enum PlayerStates { LaunchingRope, OnRope, Air, Falling, Landed, Splat, Reappearing, WalkingToBorder, ReachedBorder }

    /// <summary>
    /// Players start out Reappearing until Reappear or WalkToBorder moves them on.
    /// </summary>
    protected PlayerStates state = PlayerStates.Reappearing;
    /// <summary>
    /// Private events with explicit accessors. Outsiders can subscribe, but only this class raises
    /// them.
    /// </summary>
    private event Action onFall;
    private PlayerStageData stageData = new PlayerStageData();
    private event Action onAppear;
    private event Action onLaunchRope;
    private event Action onLeaveRope;

    protected Stage stage;
    private PlayerSelection selection;
    private long fallTime;
    private long leaveRopeTime;
    protected float airAdjust;

    /// <summary>
    /// The position before the current physics step. CheckLanding uses it to find where the path
    /// crossed the platform level.
    /// </summary>
    private Vector2 lastPosition;
    protected Vector2 position;
    protected Vector2 speed, effectiveSpeed;
    protected Vector2 acceleration;

    /// <summary>
    /// Time accumulated in the Reappearing state, counted with Timer.LastInterval.
    /// </summary>
    private int reappearTime;
    private int launchRopeTime;
    private long ropeStartTime;
    private Vector2 ropeOriginPosition;
    private float ropeAngle, ropeAngleSpeed;
    private float ropeLength;

    public PlayerStates State { get { return state; } }
    public event Action OnFall
    {
      add { onFall += value; }
      remove { onFall -= value; }
    }
    public event Action OnAppear
    {
      add { onAppear += value; }
      remove { onAppear -= value; }
    }
    public event Action OnLaunchRope
    {
      add { onLaunchRope += value; }
      remove { onLaunchRope -= value; }
    }
    public event Action OnLeaveRope
    {
      add { onLeaveRope += value; }
      remove { onLeaveRope -= value; }
    }
    public PlayerStageData StageData { get { return stageData; } }
    public Stage Stage { get { return stage; } }
    public PlayerSelection Selection { get { return selection; } }
    public long FallTime { get { return fallTime; } }
    public long LeaveRopeTime { get { return leaveRopeTime; } }
    public float AirAdjust { get { return airAdjust; } }

    public Player( Stage stage, PlayerSelection selection )
    {
      this.stage = stage;
      this.selection = selection;
    }

    public Vector2 Position { get { return position; } }
    public Vector2 Speed { get { return speed; } }
    public Vector2 EffectiveSpeed { get { return effectiveSpeed; } }
    public Vector2 Acceleration { get { return acceleration; } }
    public int LaunchRopeTime { get { return launchRopeTime; } }
    public Vector2 RopeOriginPosition { get { return ropeOriginPosition; } }

    public void StartRope( float length )
    {
      
    }

    /// <summary>
    /// Puts the player back on the start platform and restarts the reappear timer.
    /// </summary>
    public void Reappear()
    {
      position = stage.JumpManager.StartPlatform.Position;
      reappearTime = 0;
      state = PlayerStates.Reappearing;

      if ( onAppear != null )
        onAppear();
    }

    /// <summary>
    /// Falling, Landed and ReachedBorder are idle states. Only outside calls move the player out of
    /// them.
    /// </summary>
    public void Update()
    {
      switch ( state )
      {
        case PlayerStates.Reappearing:
          reappearTime += stage.Timer.LastInterval;
          if ( reappearTime >= GameGlobals.PlayerReappearTime )
            reappearTime = 0;
          else
            break;
          break;
        case PlayerStates.WalkingToBorder:
          // Steps X toward the start platform's jump point at the approach speed. The exact
          // equality check below relies on Approximate reaching the target.
          position.X = GameMath.Approximate( position.X, stage.JumpManager.StartPlatform.JumpPoint, GameGlobals.PlayerApproachBorderSpeed );
          if ( position.X == stage.JumpManager.StartPlatform.JumpPoint )
            ReachedBorder();
          break;
        case PlayerStates.LaunchingRope:
          launchRopeTime += stage.Timer.LastInterval;
          // Once the launch time is used up, the rope attaches and the timer is reset for the next
          // throw.
          if ( launchRopeTime >= GameGlobals.PlayerLaunchRopeTime )
          {
            launchRopeTime = 0;
            ConnectRope();
          }
          else
            break;
          break;
        case PlayerStates.OnRope:
          UpdateRope();
          break;
        case PlayerStates.Air:
          // Acceleration is rebuilt from zero every air frame, so steering, gravity and wind never
          // pile up across frames.
          acceleration = Vector2.Zero;

          UpdateAir();

          break;

        case PlayerStates.Falling:
        case PlayerStates.Landed:
        case PlayerStates.ReachedBorder:
          break;

        case PlayerStates.Splat:
          // A splatted player just drops under the splat gravity until CheckSplat sees it reach
          // FallHeight.
          acceleration = new Vector2( 0, -GameGlobals.SplatGravity );
          lastPosition = position;
          speed += acceleration * stage.Timer.LastIntervalSeconds;
          position += speed * stage.Timer.LastIntervalSeconds;

          CheckSplat();
          
          break;
      }
    }

    /// <summary>
    /// Pendulum motion around ropeOriginPosition, where the angle -PiOver2 means hanging straight
    /// down.
    /// </summary>
    protected virtual void UpdateRope()
    {
      ropeAngle += ropeAngleSpeed * stage.Timer.LastIntervalSeconds;
      // Each update pushes the angular speed toward the hanging angle by 0.03 times the angular
      // offset, so the swing oscillates around straight down. This push is not scaled by the frame
      // interval.
      ropeAngleSpeed += GameMath.AngleDifferenceRadians( -MathHelper.PiOver2, ropeAngle ) * 0.03f;

      // Position is derived from the angle every frame, so the rope length stays fixed.
      position = ropeOriginPosition + GameMath.VectorFromAngle( ropeAngle, ropeLength );
    }

    protected virtual void UpdateAir()
    {
      // Steering, gravity and wind are all added to the acceleration that was zeroed in Update.
      acceleration.X += airAdjust * GameGlobals.PlayerAirCorrectionSpeed;
      acceleration += new Vector2( 0, -stage.JumpManager.GravityFactor );
      acceleration += new Vector2( stage.JumpManager.WindFactor, 0 );

      lastPosition = position;
      speed += acceleration * stage.Timer.LastIntervalSeconds;

      float timeSinceLeaveRope = stage.Timer.TimeSince( leaveRopeTime );
      // Horizontal speed is damped over time since leaving the rope, clamped to between 0.2 and 1.
      // For example, at 400 units the factor is 1 - 400/1600 = 0.75. From 1280 units on it stays
      // at 0.2. Vertical speed is never scaled.
      effectiveSpeed = speed * new Vector2( GameMath.Clamp( 0.2f, 1, 1 - timeSinceLeaveRope / 1600 ), 1 );
      position += effectiveSpeed * stage.Timer.LastIntervalSeconds;

      CheckLanding();
    }

    /// <summary>
    /// A player who had fallen is first put back on the start platform, then starts walking to the
    /// edge.
    /// </summary>
    public void WalkToBorder()
    {
      if ( state == PlayerStates.Falling )
        Reappear();

      state = PlayerStates.WalkingToBorder;
    }

    /// <summary>
    /// Tells the JumpManager that this id can jump now, then waits in ReachedBorder.
    /// </summary>
    private void ReachedBorder()
    {
      stage.JumpManager.PlayerReadyToJump( Selection.Id );
      state = PlayerStates.ReachedBorder;
    }
    
    public void LaunchRope()
    {
      launchRopeTime = 0;

      ropeOriginPosition = stage.JumpManager.RopeConnectionPoint;
      ropeLength = stage.JumpManager.RopeLength;
      // The swing starts at the hanging angle shifted by the JumpManager's RopeSinOffset.
      ropeAngle = -MathHelper.PiOver2 + stage.JumpManager.RopeSinOffset;

      state = Player.PlayerStates.LaunchingRope;

      if ( onLaunchRope != null )
        onLaunchRope();
    }
    
    protected virtual void ConnectRope()
    {
      ropeStartTime = stage.Timer.TotalTime;
      // The swing starts with a fixed negative angular speed.
      ropeAngleSpeed = -0.75f;

      state = PlayerStates.OnRope;
    }

    protected virtual void LeaveRope()
    {
      // Release speed is tangent to the swing: the direction perpendicular to the rope (angle +
      // PiOver2) times angular speed times rope length, that is speed equals omega times r.
      Vector2 addedSpeed =
      GameMath.VectorFromAngle( ropeAngle + MathHelper.PiOver2 ) *
      ropeAngleSpeed * ropeLength;
      // Adds a small fixed upward kick on top of the tangential speed.
      addedSpeed = addedSpeed + new Vector2( 0, 1 );

      speed = addedSpeed;

      // Stored so that UpdateAir can damp horizontal speed based on time since release.
      leaveRopeTime = stage.Timer.TotalTime;

      state = PlayerStates.Air;

      if ( onLeaveRope != null )
        onLeaveRope();
    }

    private void CheckLanding()
    {
      // Reaching the fall height ends the jump, whatever the X position is.
      if ( position.Y <= stage.JumpManager.FallHeight )
      {
        Fall();
        return;
      }

      // Landing only counts if this step's vertical path spans the target platform's Y.
      if ( GameMath.Between( Math.Min( lastPosition.Y, position.Y ), Math.Max( lastPosition.Y, position.Y ), stage.JumpManager.TargetPlatform.Position.Y ) )
      { // check for collision
        // This is the fraction of the step back from position toward lastPosition. For example,
        // with lastY 10, Y 4 and the platform at 6, it is (6-4)/(10-4) = 1/3, and the Lerp below
        // gives Y 4 + 6/3 = 6.
        float crossingFraction = ( stage.JumpManager.TargetPlatform.Position.Y - position.Y ) / ( lastPosition.Y - position.Y );
        
        float xAtLevel = GameMath.Interpolate( position.X, lastPosition.X, crossingFraction );

        if ( GameMath.Between( stage.JumpManager.TargetPlatform.Left, stage.JumpManager.TargetPlatform.Right, xAtLevel ) )
        {
          // Moves the player back onto the exact crossing point before landing.
          position = Vector2.Lerp( position, lastPosition, crossingFraction );

          Land( stage.JumpManager.TargetPlatform );
          return;
        }
      }

      // Below the platform top but within its X span means the player hit the platform from the
      // side or below instead of landing.
      if ( position.Y < stage.JumpManager.TargetPlatform.Position.Y )
      { // check for splat
        if ( GameMath.Between( stage.JumpManager.TargetPlatform.Left, stage.JumpManager.TargetPlatform.Right, position.X ) )
        {
          Splat();
        }
      }
    }

    protected virtual void Land( Platform platform )
    {
      state = PlayerStates.Landed;
      speed = Vector2.Zero;
    }

    private void Splat()
    {
      state = PlayerStates.Splat;
      speed.X = 0;
      // Pins the player to the platform's left edge with no horizontal speed, so the splat drops
      // straight down.
      position.X = stage.JumpManager.TargetPlatform.Left;
    }

    private void CheckSplat()
    {
      if ( position.Y <= stage.JumpManager.FallHeight )
        Fall();
    }

    /// <summary>
    /// Records the fall time and notifies subscribers. Subclasses add reporting after this runs.
    /// </summary>
    protected virtual void Fall()
    {
      state = PlayerStates.Falling;
      fallTime = stage.Timer.TotalTime;

      if ( onFall != null )
        onFall();
    }

    /// <summary>
    /// Builds the Player subclass that matches the selection type. A Dummy selection matches no
    /// case and returns null.
    /// </summary>
    public static Player LoadPlayer( Stage stage, PlayerSelection ps )
    {
      Player player = null;

      switch ( ps.Type )
      {
        case PlayerSelection.PlayerType.Local:
          LocalPlayerSelection lps = (LocalPlayerSelection)ps;
          player = new LocalPlayer( stage, lps );
          break;
        case PlayerSelection.PlayerType.Network:
          NetworkPlayerSelection nps = (NetworkPlayerSelection)ps;
          player = new NetworkPlayer( stage, nps );
          break;
      }

      return player;
    }
  }

}
