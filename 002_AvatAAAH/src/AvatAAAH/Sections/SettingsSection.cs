/*
 * Settings screen with three selectors: sound volume, music volume and vibration on or off. Volume
 * changes take effect immediately through the Audio setters. The vibration choice is only written
 * to Gamepad.VibrationEnabled, and the config saved, in Apply. Every cancel route, and any
 * interaction on a selector, goes through GoBack, which applies the settings and then returns to
 * the main menu.
 */
using System.Linq;
using Quasar;
using Quasar.GUI;
using Quasar.GameUtils.Player;
using Quasar.Input;
using Quasar.GameUtils.Logic.Mode;
using Quasar.GameUtils.Sections;
using AvatAAAH.Logic.Mode;
using Quasar.GameUtils.Template;
using Quasar.GUI.Controls.GroupControls;
using Quasar.GUI.Controls;
using Microsoft.Xna.Framework;
using Quasar.GameUtils.Game;
using Quasar.Language;
using Microsoft.Xna.Framework.Input;
using Quasar.GameUtils.Audio;
using AvatAAAH.Template;

namespace AvatAAAH.Sections {
    class SettingsSection : GUISection {
        /// <summary>
        /// These selectors are kept as fields so that Apply can read the chosen option when the
        /// screen closes.
        /// </summary>
        Selector audioSelector;
        Selector musicSelector;
        Selector vibrationSelector;

        public SettingsSection() : base(ExtendedGameState.Settings, new Layout("", LanguageManager.Texts["SETTINGS_TITLE"], ExtendedGameTemplate.Template)) {
            Group mainGroup = new Group(Layout);
            mainGroup.SetId("MainMenuGroup");
            audioSelector = Layout.AddSelector(mainGroup, "Audio", "AUDIO_VOLUME".Translate());
            musicSelector = Layout.AddSelector(mainGroup, "Music", "MUSIC_VOLUME_CAPS".Translate());
            vibrationSelector = Layout.AddSelector(mainGroup, "Vibration", "VIBRATION_CAPS".Translate(), true);
            mainGroup.OnCancel += OnCancel;
            Layout.AddControl(mainGroup);
            // Runs after the group is added to the layout, so the selectors exist before they are
            // filled with options.
            FillVolumes();
            FillVibration();
            Layout.OnCancel += OnCancel;
            ButtonInstructions bi = new ButtonInstructions(Layout);
            bi.AddInstructions(InputManager.MenuInputCodes.Select, "OK".Translate());
            bi.AddInstructions(InputManager.MenuInputCodes.Back, "BACK".Translate());
            Layout.AddControl(bi);
        }

        /// <summary>
        /// Saves the settings before switching to the Graphics section, so the choices made here
        /// are kept.
        /// </summary>
        void OnGraphicsClick(Button arg1, Microsoft.Xna.Framework.PlayerIndex arg2) {
            Apply();
            BaseGame.Instance.NextGameSectionId = ExtendedGameState.Graphics;
        }

        /// <summary>
        /// Option 0 is off and 1 is on. The starting choice comes from
        /// AngryPuzzleConfig.VibrationEnabled, and an interaction on the selector leaves the
        /// screen.
        /// </summary>
        private void FillVibration() {
            vibrationSelector.OnInteraction += OnCancel;
            vibrationSelector.OnChange += OnVibrationChange;
            vibrationSelector.addOption(0, LanguageManager.Texts["OFF"]);
            vibrationSelector.addOption(1, LanguageManager.Texts["ON"]);
            vibrationSelector.CurrentOption = AngryPuzzleConfig.VibrationEnabled ? 1 : 0;
        }

        /// <summary>
        /// When "on" is picked and exactly one player index is registered, that player's gamepad
        /// gives a short 0.4-strength rumble as a preview.
        /// </summary>
        void OnVibrationChange(Selector selectorChanged, int selection, string value) {
            if (selection == 1 && Quasar.Input.InputManager.PlayerIndices.Count == 1) {
                Quasar.Input.Gamepad.Instance(Quasar.Input.InputManager.PlayerIndices[0]).vibrateFor(0.4f, 0.4f, 333);
            }
        }

        /// <summary>
        /// Builds 11 options, 0 to 10, each labelled in steps of ten percent; option 7 reads "70%".
        /// </summary>
        private void FillVolumes() {
            audioSelector.OnInteraction += OnCancel;
            musicSelector.OnInteraction += OnCancel;
            for (int i = 0; i <= 10; i++) {
                audioSelector.addOption(i, (i * 10).ToString() + "%");
                musicSelector.addOption(i, (i * 10).ToString() + "%");
            }
            // Converts the stored 0–1 volume to an option index, so 0.7 becomes 7. The change
            // handlers are attached only after these starting values are set.
            audioSelector.CurrentOption = (int)System.Math.Round(Audio.SoundVolume * 10f);
            musicSelector.CurrentOption = (int)System.Math.Round(Audio.MusicVolume * 10f);
            audioSelector.OnChange += SetAudioVolume;
            musicSelector.OnChange += SetMusicVolume;
        }

        /// <summary>
        /// Maps the option back to a volume, so option 7 gives 0.7.
        /// </summary>
        private void SetAudioVolume(Selector selectorChanged, int selection, string value) {
            Audio.SoundVolume = selection * 0.1f;
        }

        /// <summary>
        /// Besides storing the value, the jukebox is told to update its volume.
        /// </summary>
        private void SetMusicVolume(Selector selectorChanged, int selection, string value) {
            Audio.MusicVolume = selection * 0.1f;
            XACTJukebox.Instance.UpdateVolume();
        }

        /// <summary>
        /// The three OnCancel overloads match the button, group and layout event signatures, and
        /// each one leads to GoBack.
        /// </summary>
        private void OnCancel(Button buttonPressed, PlayerIndex whoPressed) {
            GoBack();
        }

        bool OnCancel(Group g, Microsoft.Xna.Framework.PlayerIndex whoPressed) {
            GoBack();
            return true;
        }

        bool OnCancel(Layout layout, Microsoft.Xna.Framework.PlayerIndex whoPressed) {
            GoBack();
            return true;
        }

        void Apply() {
            Gamepad.VibrationEnabled = vibrationSelector.CurrentOption == 1;
            AngryPuzzleConfig.SaveConfig();
        }

        /// <summary>
        /// Apply runs first, so the vibration choice is saved before the main menu opens.
        /// </summary>
        void GoBack() {
            Apply();
            BaseGame.Instance.NextGameSectionId = (int)GameState.MainMenu;
        }

        public override void MainLoop() {
            Player.SetPresence(GamerPresenceMode.AtMenu);
            base.MainLoop();
        }
    }
}
