/*
 * Shows a "hurry up" warning and plays a voice line while a local player is still on the rope near
 * the end of a stage's jump phase. Each update first hides the text. It then shows it again only
 * if the stage is Jumping, at most 5000 stage-timer units remain before the forced jump, and some
 * LocalPlayer is OnRope.
 */
using Quasar;
using Quasar.Meshes.Text;
using Microsoft.Xna.Framework;
using AvatAAAH.Logic;
using AvatAAAH.Logic.Stage;
using Quasar.GameUtils.Template;
using Quasar.Language;
using Microsoft.Xna.Framework.Audio;
using Quasar.Global;

namespace AvatAAAH.Items.Game.HUD {
    class HurryUpItem : RenderItem {
        private TextMesh warning;
        private Stage stage;
        private GroupedAudio hurryVoice;

        public HurryUpItem(Stage stage) {
            this.stage = stage;
            warning = new TextMesh(GameTemplate.TitleFont, new TextDrawProperties(HorizontalAlignment.Center), 64,
                true);
            addMesh(warning);
            Visible = false;
            // Both voice clips are added to one GroupedAudio, and Start is called on the group.
            hurryVoice = new GroupedAudio();
            hurryVoice.AddAudio(SoundEffectManager.SoundEffects["Voices/HurryUp1"]);
            hurryVoice.AddAudio(SoundEffectManager.SoundEffects["Voices/HurryUp2"]);
        }

        protected override void DoUpdate() {
            // The visibility from the previous update is kept so the voice starts only on the
            // update where the warning goes from hidden to shown, and not on every frame it stays
            // up.
            bool wasVisible = Visible;
            Visible = false;
            if (stage.JumpManager.JumpState == JumpManager.JumpStates.Jumping) {
                // Time left is GameGlobals.ForcedJumpTime minus the time since the jump state last
                // changed. It goes negative once that time has passed, and a negative value still
                // passes the check below.
                int timeUntil = GameGlobals.ForcedJumpTime - (int)stage.Timer.TimeSince(stage.JumpManager.StateChangeTime);
                if (timeUntil <= 5000) {
                    bool onRope = false;
                    // Network players are skipped, so only players on this machine trigger the
                    // warning.
                    foreach (Player player in stage.Players) {
                        if (player is LocalPlayer && player.State == Player.PlayerStates.OnRope) {
                            onRope = true;
                            break;
                        }
                    }
                    if (onRope) {
                        warning.StringBuilder.Length = 0;
                        warning.StringBuilder.Append(
                            LanguageManager.Strings.HURRY_UP.Translate());
                        Visible = true;
                        if (!wasVisible) hurryVoice.Start();
                    }
                }
            }
            base.DoUpdate();
        }

        public override void Dispose() {
            // Nulling the field makes a second Dispose call do nothing here.
            if (hurryVoice != null) {
                hurryVoice.Dispose();
                hurryVoice = null;
            }
            base.Dispose();
        }
    }
}
