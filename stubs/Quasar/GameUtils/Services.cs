// Stand-in for the Quasar engine's services (not served): tasks, storage, config files, music/volume state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Quasar.GameUtils.Tasks {
    // Posted work stands for background work: it runs on the main thread at the second TaskManager.Update() after
    // the post (once a frame, from BaseGame.MainLoop), so a frame shows the work in progress; then its callback.
    public static class TaskManager {
        private class Task { public Action<object> Work, OnFinished; public object Parameters; }
        private static readonly List<Task> pending = new List<Task>(), waiting = new List<Task>();

        public static void Post(Action<object> work, object parameters, Action<object> onFinished) {
            pending.Add(new Task { Work = work, Parameters = parameters, OnFinished = onFinished });
        }
        // Drops the posted work (tests: a game run ends with work still pending).
        public static void Clear() { pending.Clear(); waiting.Clear(); }
        public static void Update() {
            Task[] tasks = waiting.ToArray();
            waiting.Clear();
            waiting.AddRange(pending);
            pending.Clear();
            foreach (Task t in tasks) {
                if (t.Work != null) t.Work(t.Parameters);
                if (t.OnFinished != null) t.OnFinished(t.Parameters);
            }
        }
    }
}

namespace Quasar.GameUtils.Storage {
    // Settings and scores are files in one folder: env AVATAAAH_STORAGE, else ./Storage.
    public class StorageManager {
        private static readonly StorageManager instance = new StorageManager();
        public static StorageManager Instance { get { return instance; } }
        // False while a stage runs: automatic saves wait (explicit saves still write).
        public bool SaveEnabled { get; set; } = true;

        public string Folder {
            get {
                string dir = Environment.GetEnvironmentVariable("AVATAAAH_STORAGE");
                return string.IsNullOrEmpty(dir) ? Path.Combine(Directory.GetCurrentDirectory(), "Storage") : dir;
            }
        }
        public string GetPath(string fileName) { return Path.Combine(Folder, fileName); }
        public Stream OpenRead(string fileName) {
            string path = GetPath(fileName);
            return File.Exists(path) ? File.OpenRead(path) : null;
        }
        public Stream OpenWrite(string fileName) {
            Directory.CreateDirectory(Folder);
            return File.Create(GetPath(fileName));
        }
    }
}

namespace Quasar.GameUtils.Config {
    using Quasar.GameUtils.Storage;

    public abstract class ConfigParameter {
        protected ConfigParameter(string name) { Name = name; }
        public string Name { get; private set; }
        public abstract string Text { get; set; }
        public static ConfigParameter<bool> CreateBoolParameter(string name, bool value) {
            return new ConfigParameter<bool>(name, value, s => bool.Parse(s));
        }
        public static ConfigParameter<float> CreateFloatParameter(string name, float value) {
            return new ConfigParameter<float>(name, value, s => float.Parse(s, CultureInfo.InvariantCulture));
        }
    }

    public class ConfigParameter<T> : ConfigParameter {
        private readonly Func<string, T> parse;
        public ConfigParameter(string name, T value, Func<string, T> parse) : base(name) { Value = value; this.parse = parse; }
        public T Value { get; set; }
        public override string Text {
            get { return Convert.ToString(Value, CultureInfo.InvariantCulture); }
            set { Value = parse(value); }
        }
    }

    // A named group of parameters. Gather() copies the game's values in before a save; Apply() pushes them out after a load.
    public abstract class ConfigSection {
        private readonly List<ConfigParameter> items = new List<ConfigParameter>();
        protected ConfigSection(string name) { Name = name; }
        public string Name { get; private set; }
        public IEnumerable<ConfigParameter> Items { get { return items; } }
        public void AddItem(ConfigParameter item) { items.Add(item); }
        public ConfigParameter GetItem(string name) { return items.Find(i => i.Name == name); }
        public ConfigParameter<T> GetItem<T>(string name) { return (ConfigParameter<T>)GetItem(name); }
        protected internal virtual void Gather() { }
        public virtual void Apply() { }
    }

    // Saves/loads sections to a text file in storage: "[Section]" lines followed by "name=value" lines.
    public static class ConfigManager {
        public const string DefaultFile = "Config.ini";

        // Reads the values that the file has (missing file/values keep their defaults), then Apply() on each section.
        public static void Load(string fileName, params ConfigSection[] sections) {
            string path = StorageManager.Instance.GetPath(fileName);
            if (File.Exists(path)) {
                ConfigSection current = null;
                foreach (string raw in File.ReadAllLines(path)) {
                    string line = raw.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]")) {
                        string name = line.Substring(1, line.Length - 2);
                        current = Array.Find(sections, s => s.Name == name);
                        continue;
                    }
                    int eq = line.IndexOf('=');
                    if (current == null || eq < 0) continue;
                    ConfigParameter item = current.GetItem(line.Substring(0, eq));
                    if (item == null) continue;
                    try { item.Text = line.Substring(eq + 1); } catch (FormatException) { }
                }
            }
            foreach (ConfigSection s in sections) s.Apply();
        }

        // Gather() on each section, then writes them all.
        public static void Save(string fileName, params ConfigSection[] sections) {
            var lines = new List<string>();
            foreach (ConfigSection s in sections) {
                s.Gather();
                lines.Add("[" + s.Name + "]");
                foreach (ConfigParameter p in s.Items) lines.Add(p.Name + "=" + p.Text);
            }
            Directory.CreateDirectory(StorageManager.Instance.Folder);
            File.WriteAllLines(StorageManager.Instance.GetPath(fileName), lines);
        }
    }
}

namespace Quasar.GameUtils.Audio {
    // Global volumes (0..1); the audio stand-in keeps them and plays nothing.
    public static class Audio {
        public static float SoundVolume { get; set; } = 1f;
        public static float MusicVolume { get; set; } = 1f;
    }

    // Music player: keeps the song list, volume and playing state; plays nothing.
    public class XACTJukebox {
        private static readonly XACTJukebox instance = new XACTJukebox();
        public static XACTJukebox Instance { get { return instance; } }
        public float Volume { get; set; } = 1f;
        public float EffectiveVolume { get; private set; } = 1f;
        public string CurrentSonglist { get; private set; }
        public bool IsPlaying { get; private set; }

        public void UpdateVolume() { EffectiveVolume = Volume * Audio.MusicVolume; }
        public void StartSonglist(string songlist) {
            CurrentSonglist = songlist;
            IsPlaying = true;
            UpdateVolume();
        }
        public void Stop() { IsPlaying = false; }
    }
}
