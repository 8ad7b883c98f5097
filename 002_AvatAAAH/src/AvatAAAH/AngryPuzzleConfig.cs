/*
 * Persists the sound volume, music volume and vibration flag, together with a score section,
 * through ConfigManager's default file. LoadConfig and SaveConfig always pass both sections to
 * ConfigManager in one call. GameSettingsConfig copies the live values from Audio and Gamepad into
 * its items in Gather. Apply pushes the stored items back into Audio and Gamepad and then has the
 * jukebox refresh its volume.
 */
using Quasar.GameUtils.Audio;
using Quasar.GameUtils.Config;
using Quasar.Input;
using AvatAAAH.Scores;

namespace AvatAAAH {
    /// <summary>
    /// The game's settings (sound and music volume, vibration, P2P scores), kept in the config file of the storage.
    /// </summary>
    static class AngryPuzzleConfig {
        private static GameSettingsConfig settingsConfig = new GameSettingsConfig();
        private static GameScoreConfig scoreConfig = new GameScoreConfig();

        /// <summary>
        /// Reads the live Gamepad flag, not the stored config item, so it reflects whatever Apply
        /// or any later change left in place.
        /// </summary>
        public static bool VibrationEnabled {
            get { return Gamepad.VibrationEnabled; }
        }

        public static void LoadConfig() {
            ConfigManager.Load(ConfigManager.DefaultFile, settingsConfig, scoreConfig);
        }

        public static void SaveConfig() {
            ConfigManager.Save(ConfigManager.DefaultFile, settingsConfig, scoreConfig);
        }

        private class GameSettingsConfig : ConfigSection {
            private const string GAME_SETTINGS = "Game_Settings";

            private const string SOUND_VOLUME = "Sound_Volume";
            private const string MUSIC_VOLUME = "Music_Volume";
            private const string VIBRATION_ENABLED = "Vibration_Enabled";

            public GameSettingsConfig()
                : base(GAME_SETTINGS) {
                // Default values for each item: full volume (1) for both sounds and music, and
                // vibration on.
                AddItem(ConfigParameter.CreateFloatParameter(SOUND_VOLUME, 1f));
                AddItem(ConfigParameter.CreateFloatParameter(MUSIC_VOLUME, 1f));
                AddItem(ConfigParameter.CreateBoolParameter(VIBRATION_ENABLED, true));
            }

            protected override void Gather() {
                GetItem<float>(SOUND_VOLUME).Value = Audio.SoundVolume;
                GetItem<float>(MUSIC_VOLUME).Value = Audio.MusicVolume;
                GetItem<bool>(VIBRATION_ENABLED).Value = Gamepad.VibrationEnabled;
            }

            public override void Apply() {
                Audio.SoundVolume = GetItem<float>(SOUND_VOLUME).Value;
                Audio.MusicVolume = GetItem<float>(MUSIC_VOLUME).Value;
                Gamepad.VibrationEnabled = GetItem<bool>(VIBRATION_ENABLED).Value;
                // Runs after both volume assignments, so the jukebox's UpdateVolume sees the new
                // values.
                XACTJukebox.Instance.UpdateVolume();
            }
        }
    }
}
