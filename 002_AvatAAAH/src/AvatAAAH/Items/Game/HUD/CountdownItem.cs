/*
 * Shows a centered "get ready" banner on the HUD only while the stage is Starting, and plays one
 * of three grouped voice clips on entering that state. Each update compares the stage state with
 * the one seen on the previous update, so the text and sound fire once per entry into Starting,
 * not every frame. A fade-and-shrink animation runs from the moment of construction.
 */
using AvatAAAH.Logic.Stage;
using Quasar;
using Quasar.Audios;
using Quasar.Global;
using Quasar.Language;
using Quasar.Meshes.Text;

namespace AvatAAAH.Items.Game.HUD
{
    class CountdownItem : RenderItem
    {
        private Stage stage;
        private TextMesh text;
        private long startTime;
        private GroupedAudio getReadySound;
        private StageState lastState;

        public CountdownItem(Stage stage)
        {
            this.stage = stage;

            text = new TextMesh(Quasar.GameUtils.Template.GameTemplate.TitleFont, new TextDrawProperties(HorizontalAlignment.Center), 16, true);

            addMesh(text);

            startTime = Timer.DefaultTimer.CurrentTotalTime;

            getReadySound = new GroupedAudio();
            getReadySound.AddAudio(SoundEffectManager.SoundEffects["Voices/GetReady1"]);
            getReadySound.AddAudio(SoundEffectManager.SoundEffects["Voices/GetReady2"]);
            getReadySound.AddAudio(SoundEffectManager.SoundEffects["Voices/GetReady3"]);

            // Seeding with Created lets a stage that is already Starting on the first update still
            // count as a fresh entry.
            lastState = StageState.Created;
        }

        protected override void DoUpdate()
        {
            if (stage.StageState == StageState.Starting && lastState != stage.StageState)
            {
                text.Text = LanguageExtender.Translate("GET_READY");
                getReadySound.Start();
            }

            Visible = stage.StageState == StageState.Starting;

            // Progress goes from 0 to 1 over 200 timer units after construction; at 100 it is 0.5,
            // giving alpha 0.75 and scale 1.5, and from 200 on it stays at alpha 1 and scale 1.
            float timeApplied = GameMath.Clamp(0, 1, Timer.DefaultTimer.TimeSince(startTime) / 200.0f);
            Alpha = timeApplied * 0.5f + 0.5f;
            Transform.Scale = new Microsoft.Xna.Framework.Vector3(1 + (1 - timeApplied));

            lastState = stage.StageState;

            base.DoUpdate();
        }

        public override void Dispose()
        {
            if (getReadySound != null)
            {
                getReadySound.Dispose();
                getReadySound = null;
            }

            base.Dispose();
        }
    }
}
