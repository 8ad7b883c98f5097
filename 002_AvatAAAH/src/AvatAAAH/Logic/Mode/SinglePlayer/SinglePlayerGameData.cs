/*
 * Holds one round of single-player rules: lives, score, a combo multiplier and extra lives.
 * PrepareNextStage sets stage parameters for one local player. DoLoadStage subscribes to the new
 * stage's finish and jump events. A failed jump costs a life and resets the combo, then either
 * ends the stage or repeats the jump. A successful jump scores, may grant lives, and either
 * prepares the next jump or ends the stage after the last jump of the last world. FinishStage
 * records the score together with the world and jump reached.
 */
using Quasar.GameUtils.Logic.Mode;
using AvatAAAH.Logic.Stage;
using Microsoft.Xna.Framework;
using Quasar.Input;
using Quasar.GameUtils.Logic;
using Quasar.Global;
using AvatAAAH.Scores;
using Quasar.GameUtils.Template;
using AvatAAAH.Template;
using Quasar.GameUtils.Game;
using Quasar.GameUtils.Audio;

namespace AvatAAAH.Logic.Mode.SinglePlayer {
  class SinglePlayerGameData : BaseGameData<AvatAAAH.Logic.Stage.Stage> {
    SingleScoreManager scoreManager = new SingleScoreManager();
    /// <summary>
    /// The multiplier applied to each landing score. It starts at 1, rises after each Perfect
    /// landing and resets on other landings.
    /// </summary>
    int scoreCombo = 1;

    protected SinglePlayerPersistentGameData persistentData;
    int lives = GameGlobals.SinglePlayerLives;
    int extraLivesObtained = 0;
    /// <summary>
    /// The score that must be exceeded for the next extra life. It is recomputed from the count of
    /// extra lives already obtained.
    /// </summary>
    int nextLiveScore = GameGlobals.SinglePlayerNextLiveScore(0);
    public int ScoreCombo {
      get {
        return scoreCombo;
      }
    }

    public long Score {
      get {
        return scoreManager.Score;
      }
    }

    public int Lives {
      get {
        return lives;
      }
    }

    public SinglePlayerGameData(SinglePlayerPersistentGameData persistentData)
      : base(persistentData, AvatAAAH.Logic.Stage.StageLoader.Instance) {
      this.persistentData = persistentData;
    }

    public override void PrepareNextStage() {
      StageParameters stageParameters = new StageParameters(false);
      // The player index serves both as the input index and, cast to short, as the selection id.
      stageParameters.AddSelection(new LocalPlayerSelection(persistentData.Setup.PlayerIndex, (short)persistentData.Setup.PlayerIndex, 0));
      StageLoader.Instance.StageParameters = stageParameters;
    }

    protected override IStage DoLoadStage() {
      // The handlers are attached to each stage as it loads.
      AvatAAAH.Logic.Stage.Stage result = base.DoLoadStage() as AvatAAAH.Logic.Stage.Stage;

      result.OnGameFinished += stage_OnGameFinished;
      result.JumpManager.OnSuccessfulJump += JumpManager_OnSuccessfulJump;
      result.JumpManager.OnFailedJump += JumpManager_OnFailedJump;

      return result;
    }

    void JumpManager_OnFailedJump() {
      lives--;
      scoreCombo = 1;

      // At zero or fewer lives the stage ends. Otherwise the same jump is set up again.
      if (lives <= 0) {
        EndStage();
      } else {
        Stage.JumpManager.PrepareRepeatJump();
      }
    }

    void JumpManager_OnSuccessfulJump() {
      Logic.Stage.Player player = Stage.Players[0];

      LandLevels land = Stage.JumpManager.GetPlayerLandLevel(player.Selection.Id);
      // Example: with combo 3, a Perfect landing scores LandScore(Perfect) * 3 and then raises the
      // combo to 4. A Good landing scores at ×3 and keeps the combo. Any other level resets it to
      // 1 before scoring.
      if (land != LandLevels.Good && land != LandLevels.Perfect) {
        scoreCombo = 1;
      }
      int score = GameGlobals.LandScore(land) * scoreCombo;
      scoreManager.AddScore(score);

      // This is a loop, so one large gain can pass several thresholds. The score must be strictly
      // above a threshold, and lives stop at MaxExtraLives.
      while (extraLivesObtained < GameGlobals.MaxExtraLives && scoreManager.Score > nextLiveScore) {
        lives++;
        nextLiveScore = GameGlobals.SinglePlayerNextLiveScore(++extraLivesObtained);
      }

      if (land == LandLevels.Perfect) {
        scoreCombo++;
      }

      // After the last jump of the last world, the stage ends instead of preparing a next jump.
      if (Stage.JumpManager.CurrentWorld == GameGlobals.SinglePlayerWorldCount - 1 &&
          Stage.JumpManager.JumpIndex == GameGlobals.JumpsPerWorld - 1) {
        this.EndStage();
        return;
      }


      Stage.JumpManager.PrepareNextJump(true);
    }

    void stage_OnGameFinished(AvatAAAH.Logic.Stage.Stage obj) {
      FinishStage();
    }

    void EndStage() {
      Stage.EndStage();
    }

    public override void StartGame() {
      base.StartGame();
      if (Stage != null && Stage.StageState == StageState.Created) {
        Stage.StartGame();
      }

    }

    public override void Update() {
      base.Update();
    }

    public override void FinishStage() {
      base.FinishStage();

      // World and jump are stored 1-based.
      GameScoreManager.Instance.SetNewScore(persistentData.Setup.PlayerIndex, Stage.JumpManager.CurrentWorld + 1, 
        Stage.JumpManager.JumpIndex + 1, scoreManager.Score);
    }
  }
}
