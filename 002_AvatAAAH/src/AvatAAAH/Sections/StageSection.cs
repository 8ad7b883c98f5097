/*
 * Runs a stage on screen, covering its scenes, render chain, pause menu, trial limits, online
 * start and cancel, and a slow-motion effect near landings. The constructor turns saving off,
 * hooks the stage-finished event and the online events, builds the pause layout and, in trial
 * mode, hooks successful jumps. Each MainLoop updates the slowdown. While paused it drives the
 * pause menu; otherwise it watches for unplugged pads, Start presses and the platform guide.
 * ForceExit and Finish pick the next section. Dispose undoes the constructor's subscriptions and
 * settings. InitScenes must run before InitRenderProcesses, which reads the three scenes.
 */
using System;
using System.Linq;
using Quasar;
using Quasar.GameUtils.Game;
using Quasar.GUI;
using Microsoft.Xna.Framework.Graphics;
using Quasar.Render;
using Quasar.Render.Passes;
using Quasar.Render.Sorters;
using Quasar.Meshes.Text;
using Quasar.Global;
using AvatAAAH.Logic;
using Quasar.Language;
using AvatAAAH.Logic.Mode.Multiplayer;
using AvatAAAH.Logic.Mode;
using AvatAAAH.Scenes;
using Quasar.GameUtils.Storage;
using Quasar.Input;
using Quasar.Scenes;
using Quasar.GUI.Controls;
using Quasar.GUI.Controls.GroupControls;
using Microsoft.Xna.Framework;
using AvatAAAH.Scores;
using Quasar.GameUtils.Sections;
using Quasar.GameUtils.Logic.Mode;
using Quasar.GameUtils.Logic;
using Quasar.GameUtils.Template;
using Quasar.GameUtils.Audio;
using AvatAAAH.Template;

namespace AvatAAAH.Sections {
  class StageSection : GameSection {
    Scenes.StageScene stageScene = null;
    Scenes.HUDScene HUDScene = null;
    Scene layoutScene = null;

    AvatAAAH.Logic.Stage.Stage stage;

    Layout pauseLayout;
    Scenes.FinalScene finalPP;

    Group pauseGroup;

    RenderPass2D sceneRenderPass;

    /// <summary>
    /// Set by a trial-limit pause. While it is set, Resume refuses to resume if the guide is
    /// visible, and MainLoop keeps re-showing the trial dialog.
    /// </summary>
    bool trialCausedPause = false;
    /// <summary>
    /// Set when the pause came from the guide opening. MainLoop resumes by itself once the guide
    /// closes.
    /// </summary>
    bool guideCausedPause = false;

    /// <summary>
    /// Kept across frames and updated by CheckSlowdown. While true, the stage runs at timescale
    /// 0.05.
    /// </summary>
    bool slowdown = false;

    public StageSection(AvatAAAH.Logic.Stage.Stage stage) :
        base(ExtendedGameState.Playing) {
      // Saving stays off for the life of the section, and Dispose turns it back on.
      StorageManager.Instance.SaveEnabled = false;

      GameManager.CurrentGame.OnStageFinished += OnStageFinished;

      this.stage = stage;
      MultiplayerPersistentGameData persistentData = GameManager.PersistentData as MultiplayerPersistentGameData;

      if (persistentData != null && persistentData.IsOnline) {
        persistentData.Online.OnBeginStage += OnBeginStage;
        persistentData.Online.OnCancelStage += OnCancelStage;
      }

      pauseLayout = new Layout("Pause", "PAUSE_TITLE".Translate(), ExtendedGameTemplate.Template);
      pauseGroup = new Group(pauseLayout);
      pauseGroup.SetId("MainMenuGroup");

      pauseGroup.OnCancel += delegate { Resume(); return true; };

      Button resumeButton = pauseLayout.AddButton(pauseGroup, "Resume", "RESUME_GAME".Translate(), delegate { Resume(); });
      pauseLayout.AddButton(pauseGroup, "Exit", "EXIT".Translate(), OnExit);

      pauseLayout.AddControl(pauseGroup);

      pauseGroup.ActiveControl = resumeButton;

      ButtonInstructions instructions = new ButtonInstructions(pauseLayout);
      instructions.AddInstructions(InputManager.MenuInputCodes.Select, "OK".Translate());
      instructions.AddInstructions(InputManager.MenuInputCodes.Exit, "BACK".Translate());

      pauseLayout.AddControl(instructions);

      // Cancelling either the pause group or the whole layout resumes play.
      pauseLayout.OnCancel += OnResume;

      // Hooked only when the game is a trial at construction. The handler checks IsTrial again, so
      // a purchase made mid-stage stops the effect.
      if (PlatformInterface.Instance.IsTrial) {
        stage.JumpManager.OnSuccessfulJump += stage_OnSuccessfulJump;
      }
    }

    void stage_OnSuccessfulJump() {
      if (!PlatformInterface.Instance.IsTrial)
        return;

      // In multiplayer, any successful jump after index 5 triggers the limit. In single player,
      // jump index 4 in world 4 or later triggers it. The stage pauses even when the dialog can't
      // show yet, and MainLoop shows it later.
      if (stage.JumpManager.IsMultiplayer) {
        if (stage.JumpManager.JumpIndex > 5) { //It's Multiplayer (never gets here in single player)
          trialCausedPause = true;

          if (!PlatformInterface.Instance.IsGuideVisible && !pauseLayout.IsDialogShown) {
            ShowTrialDialog();
          }
          stage.Pause();
        }
      } else {
        if (stage.JumpManager.CurrentWorld >= 4 && stage.JumpManager.JumpIndex == 4) {
          trialCausedPause = true;

          if (!PlatformInterface.Instance.IsGuideVisible && !pauseLayout.IsDialogShown) {
            ShowTrialDialog();
          }
          stage.Pause();
        }
      }
    }

    void OnBeginStage() {
      MultiplayerPersistentGameData persistentData = GameManager.PersistentData as MultiplayerPersistentGameData;
      // Applies the seed supplied by the online session before starting the stage.
      stage.SetRandomSeed(persistentData.Online.RandSeed);
      stage.StartGame();
    }

    void OnCancelStage() {
      BaseGame.Instance.NextGameSection = new MultiplayerLobbySection();
    }

    private void ShowTrialDialog() {
      pauseLayout.ShowDialog(
        LanguageManager.Texts["TRIAL_ENDED_TITLE"],
        LanguageManager.Texts["TRIAL_ENDED"],
        DialogOptions.OkCancel, 500, OnTrialModeDialog
      );
    }

    /// <summary>
    /// OK tries a purchase for the player who pressed. Any other result leaves the stage.
    /// </summary>
    private void OnTrialModeDialog(DialogResult result, Microsoft.Xna.Framework.PlayerIndex whoPressed) {
      if (result == DialogResult.OK) {
        PlatformInterface.Instance.TryBuy(whoPressed, pauseLayout);
      } else {
        ForceExit();
      }
    }

    private void Resume() {
      // While the guide is open, a trial pause stays in force.
      if (trialCausedPause && PlatformInterface.Instance.IsGuideVisible)
        return; //If guide is open then it would pause the stage again

      trialCausedPause = false;

      // Drops the menu-input restriction set when a player pressed Start.
      InputManager.ClearForcedPlayerIndex();
      stage.Resume();
    }

    private void Retry() {
      BaseGame.Instance.NextGameSectionId = ExtendedGameState.Loading;
    }

    bool OnResume(Layout layout, Microsoft.Xna.Framework.PlayerIndex whoPressed) { Resume(); return true; }

    public override void InitSection() {
      base.InitSection();
    }

    /// <summary>
    /// Must be called before InitRenderProcesses, because the render chain reads stageScene,
    /// HUDScene and layoutScene.
    /// </summary>
    public void InitScenes() {
      stageScene = new StageScene(stage);
      AddScene(stageScene, true);

      HUDScene = new HUDScene(stage);
      AddScene(HUDScene, false);

      layoutScene = new LayoutScene(pauseLayout);
      AddScene(layoutScene, false);
    }

    public void InitRenderProcesses() {
      initRenderProcesses();
    }

    protected override void initScenes() { }
    /// <summary>
    /// The Background layer of the stage scene renders to its own target, is blurred with
    /// ForestBlur at 0.75, and then the antialias pass draws the blurred image first. After it
    /// comes the rest of the stage scene with its depth cleared. FinalScene takes that result with
    /// the stage camera. The main pass then draws the final image, the HUD and the pause layout, in
    /// that order.
    /// </summary>
    protected override void initRenderProcesses() {
      //With Antialias
      RenderPass2D backgroundRenderPass = new RenderPass2D(Engine.BackBufferSize);
      backgroundRenderPass.MustClearDepth = true;
      SceneRenderData backgroundSource = new SceneRenderData(stageScene);
      backgroundSource.SetRenderLayer("Background");
      backgroundRenderPass.addSource(backgroundSource);

      AddExtraRenderProcess(new RenderProcess(backgroundRenderPass));

      BlurRenderProcess blurPass = new BlurRenderProcess(backgroundRenderPass.RenderTarget);
      blurPass.Shader = Quasar.Shaders.ShaderManager.Shaders["ForestBlur"];
      blurPass.SetRenderTarget(RenderPass2D.CreateRenderTarget(), true);
      blurPass.Blur = 0.75f;
      AddExtraRenderProcess(blurPass);

      sceneRenderPass = new AntialiasRenderPass();
      SceneRenderData forestSource = new SceneRenderData(stageScene);
      forestSource.SetIgnoreLayer("Background");
      forestSource.ClearDepth = true;
      sceneRenderPass.addSource(new PostprocessScene(blurPass.RenderTarget));
      sceneRenderPass.addSource(forestSource);

      AddExtraRenderProcess(new RenderProcess(sceneRenderPass));

      finalPP = new FinalScene(stageScene.Camera,
          sceneRenderPass.RenderTarget, stage);
      AddScene(finalPP, false);

      mainRenderPass = new RenderPass2D(false);

      MainRenderPass.addSource(finalPP, SimpleSorter.Instance);
      MainRenderPass.addSource(HUDScene, SimpleSorter.Instance);
      MainRenderPass.addSource(layoutScene, SimpleSorter.Instance);
    }

    void OnExit(Button buttonPressed, Microsoft.Xna.Framework.PlayerIndex whoPressed) {
      pauseLayout.ShowDialog("EXIT".Translate(), "EXIT_STAGE_PROMPT".Translate(), DialogOptions.OkCancel, OnExitConfirm);
    }

    void OnExitConfirm(DialogResult result, Microsoft.Xna.Framework.PlayerIndex whoPressed) {
      if (result == DialogResult.OK) {
        ForceExit();
      }
    }

    /// <summary>
    /// Finishes the stage through the current game first, then chooses where to go next without a
    /// retry.
    /// </summary>
    private void ForceExit() {
      InputManager.ClearForcedPlayerIndex();
      GameManager.CurrentGame.FinishStage();
      Finish(false);
    }

    /// <summary>
    /// Music stops only when data is non-null. The results section is chosen by game mode either
    /// way.
    /// </summary>
    private void OnStageFinished(GameData data) {
      if (data != null) {
        XACTJukebox.Instance.Stop();
      }


      if (GameManager.GameMode == GameMode.SinglePlayer) {
        BaseGame.Instance.NextGameSection = new SinglePlayerResultsSection();
      } else {
        BaseGame.Instance.NextGameSection = new MultiplayerResultsSection();
      }
    }

    /// <summary>
    /// retry reloads through the Loading state. Otherwise an online session is disposed and the
    /// game goes to multiplayer type select, while offline play returns to the main screen.
    /// </summary>
    private void Finish(bool retry) {
      if (retry) {
        BaseGame.Instance.NextGameSectionId = ExtendedGameState.Loading;
      } else {
        MultiplayerPersistentGameData persistentData = GameManager.PersistentData as MultiplayerPersistentGameData;

        if (persistentData != null && persistentData.IsOnline) {
          persistentData.DisposeOnline();
          BaseGame.Instance.NextGameSection = new MultiplayerTypeSelectSection();
        } else {
          BaseGame.Instance.GoToMainScreen();
        }
      }
    }

    private void CheckSlowdown() {
      // Solves ay·t² + vy·t + deltaY = 0 and takes the larger root as the time until the player
      // reaches the target platform's height. Example: deltaY 0.05, vy −1, ay −1 gives roots
      // 0.0477 and −1.0477, so 0.0477 ≤ 0.0575 and the X check runs. A negative discriminant gives
      // NaN, every comparison fails, and the flag is left unchanged.
      if (!stage.JumpManager.IsMultiplayer && stage.Players.Count > 0) { //Only for single-player, and if there is a player
        Logic.Stage.Player p = stage.Players[0];

        if (p.State == Logic.Stage.Player.PlayerStates.Air) { //The player is in the air
          float ty = stage.JumpManager.TargetPlatform.Position.Y;
          float deltaY = p.Position.Y - ty;
          float vy = p.EffectiveSpeed.Y;
          float ay = p.Acceleration.Y;

          if (ay != 0f) {
            float timeGoingUp = (-vy - (float)Math.Sqrt(vy * vy - 4f * ay * deltaY)) / (2 * ay);
            float timeGoingDown = (-vy + (float)Math.Sqrt(vy * vy - 4f * ay * deltaY)) / (2 * ay);
            timeGoingUp = Math.Max(timeGoingUp, timeGoingDown);
            if (timeGoingUp <= 0.0575f) {
              float landingX = p.Position.X + p.EffectiveSpeed.X * timeGoingUp + p.Acceleration.X * timeGoingUp * timeGoingUp;
              float deltaX = Math.Abs(landingX - stage.JumpManager.TargetPlatform.Position.X);
              // Slowdown starts only when the predicted landing X is within 0.21 of the platform's
              // X. Once on, it stays on until one of the resets below.
              if (deltaX <= 0.21000001f) {
                slowdown = true;
              }
            }
          }

          // Whenever the player's Y is below the target platform's Y, the slowdown is cleared.
          if (deltaY < 0f) { //If it is still going up not slowdown occurs
            slowdown = false;
          }
        } else {
          slowdown = false; //not in the air => no slowdown
        }
      }

      // Applied every frame. In multiplayer the flag is never set, so the timescale stays 1.
      stage.Timescale = slowdown ? 0.05f : 1f;
    }

    public override void MainLoop() {
      CheckSlowdown();

      if (stage.IsPaused) {
        // The music plays at half volume while paused, and Dispose restores full volume.
        XACTJukebox.Instance.Volume = 0.5f;

        if (guideCausedPause && !PlatformInterface.Instance.IsGuideVisible) {
          guideCausedPause = false;
          Resume();
        } else {
          pauseLayout.Update();
        }

        if (trialCausedPause && PlatformInterface.Instance.IsTrial &&
            !pauseLayout.IsDialogShown) {
          ShowTrialDialog();
        }
      } else {
        // An unplugged pad or a Start press from any local player pauses the game. Start also
        // limits menu input to that player. Both clear guideCausedPause, so these pauses are not
        // resumed automatically.
        foreach (Logic.Stage.Player p in stage.Players) {
          Logic.Stage.LocalPlayer lp = p as Logic.Stage.LocalPlayer;
          if (lp != null) {
            if (!Quasar.Input.Gamepad.Instance(lp.Owner).Connected) {
              guideCausedPause = false;
              Pause();
            }

            if (InputManager.MenuStart(lp.Owner)) {
              guideCausedPause = false;
              InputManager.SetForcedPlayerIndex(lp.Owner);
              Pause();
            }
          }
        }

        if (PlatformInterface.Instance.IsGuideVisible) {
          guideCausedPause = true;
          Pause();
        }
      }

      // The pause layout scene is enabled only while the stage is paused.
      layoutScene.Enabled = stage.IsPaused;
    }

    private void Pause() {
      MultiplayerPersistentGameData persistentData = GameManager.PersistentData as MultiplayerPersistentGameData;
      // Online games call SimulatePause instead of Pause.
      if (persistentData != null && persistentData.IsOnline) {
        stage.SimulatePause();
      } else {
        stage.Pause();
      }
    }

    /// <summary>
    /// Reverses the constructor: it re-enables saving, restores the volume and unsubscribes the
    /// events. It then disposes the scenes, clears the shared antialias pass and forces a
    /// collection on both sides of waiting for finalizers.
    /// </summary>
    public override void Dispose() {
      StorageManager.Instance.SaveEnabled = true;
      XACTJukebox.Instance.Volume = 1;

      if (GameManager.CurrentGame != null) {
        GameManager.CurrentGame.OnStageFinished -= OnStageFinished;
      }

      MultiplayerPersistentGameData persistentData = GameManager.PersistentData as MultiplayerPersistentGameData;
      if (persistentData != null && persistentData.IsOnline) {
        persistentData.Online.OnBeginStage -= OnBeginStage;
        persistentData.Online.OnCancelStage -= OnCancelStage;
      }

      if (stageScene != null) { stageScene.Dispose(); }
      stageScene = null;

      if (HUDScene != null) { HUDScene.Dispose(); }  
      AvatarJumpGame.AntialiasPass.Clear();
      HUDScene = null;

      stage = null;
      base.Dispose();
      GC.Collect();
      GC.WaitForPendingFinalizers();
      GC.Collect();

    }
  }
}
