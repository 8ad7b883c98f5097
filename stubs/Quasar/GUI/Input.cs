// Stand-in for the Quasar engine (not served): Quasar.Input (menu input, per-player gamepads, the gamepad command reader)
// and Quasar.Language (texts). The gamepads are virtual: GamepadCommands drives them from text commands (DESIGN.md).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Quasar.Global;

namespace Quasar.Input {
    // One virtual pad per player: what is held and what was pressed this frame.
    public class Gamepad {
        static readonly Gamepad[] pads = { new Gamepad(PlayerIndex.One), new Gamepad(PlayerIndex.Two), new Gamepad(PlayerIndex.Three), new Gamepad(PlayerIndex.Four) };
        internal readonly HashSet<Buttons> pressed = new HashSet<Buttons>();
        Gamepad(PlayerIndex index) { PlayerIndex = index; }
        public static Gamepad Instance(PlayerIndex index) { return pads[(int)index]; }
        public static bool VibrationEnabled { get; set; } = true;
        public PlayerIndex PlayerIndex { get; }
        public bool Connected { get { return true; } }
        public Vector2 LeftStick { get; internal set; }
        public bool IsPressed(Buttons b) { return pressed.Contains(b); }
        public void vibrateFor(float left, float right, int milliseconds) { }
        internal static void ClearAll() {
            foreach (Gamepad p in pads) { p.pressed.Clear(); p.LeftStick = Vector2.Zero; }
        }
    }

    // A player's gameplay input.
    public class DefaultXboxGamepadGroup {
        public DefaultXboxGamepadGroup(PlayerIndex index) { PlayerIndex = index; }
        public PlayerIndex PlayerIndex { get; }
        public bool ButtonA() { return Gamepad.Instance(PlayerIndex).IsPressed(Buttons.A); }
        public Vector2 Movement() { return Gamepad.Instance(PlayerIndex).LeftStick; }
    }

    public class InputManager {
        public enum MenuInputCodes {
            A, Accept = A, MenuAccept = A, MI_CONFIRM = A, OK = A, Ok = A, Select = A,
            B, Back = B, MenuBack = B, MI_CANCEL = B, Exit = B,
            MI_ATTACK, MenuInfo, FriendRequest, MenuStart
        }
        static readonly PlayerIndex[] all = { PlayerIndex.One, PlayerIndex.Two, PlayerIndex.Three, PlayerIndex.Four };
        static PlayerIndex? forced;
        readonly List<DefaultXboxGamepadGroup> groups = new List<DefaultXboxGamepadGroup>();

        public static InputManager Instance { get; } = new InputManager();
        // The players that drive the menus; empty = every pad.
        public static List<PlayerIndex> PlayerIndices { get; } = new List<PlayerIndex>();

        public DefaultXboxGamepadGroup CreateXboxGamepadGroup(PlayerIndex index) { return new DefaultXboxGamepadGroup(index); }
        public void AddInputGroup(DefaultXboxGamepadGroup group) { groups.Add(group); }

        public static void SetIndex(PlayerIndex index) { PlayerIndices.Clear(); PlayerIndices.Add(index); }
        public static void SetIndices(IEnumerable<PlayerIndex> indices) { PlayerIndices.Clear(); PlayerIndices.AddRange(indices); }
        public static void ClearIndices() { PlayerIndices.Clear(); }
        public static void SetForcedPlayerIndex(PlayerIndex index) { forced = index; }
        public static void ClearForcedPlayerIndex() { forced = null; }
        internal static void Reset() { PlayerIndices.Clear(); forced = null; Instance.groups.Clear(); Gamepad.ClearAll(); }

        // Pads that may drive the menus now: the forced one, else the set indices, else all four.
        public static IList<PlayerIndex> MenuPlayers {
            get {
                if (forced.HasValue) return new[] { forced.Value };
                return PlayerIndices.Count > 0 ? (IList<PlayerIndex>)PlayerIndices.ToArray() : all;
            }
        }

        public static Buttons ButtonOf(MenuInputCodes code) {
            switch (code) {
                case MenuInputCodes.A: return Buttons.A;
                case MenuInputCodes.B: return Buttons.B;
                case MenuInputCodes.MenuInfo: return Buttons.Y;
                case MenuInputCodes.MenuStart: return Buttons.Start;
                default: return Buttons.X;
            }
        }
        public static string ButtonName(MenuInputCodes code) {
            Buttons b = ButtonOf(code);
            return b == Buttons.Start ? "START" : b.ToString().ToUpperInvariant();
        }

        // Pressed this frame by a menu player; who = the first such player.
        public static bool MenuPressed(Buttons button, out PlayerIndex who) {
            foreach (PlayerIndex p in MenuPlayers)
                if (Gamepad.Instance(p).IsPressed(button)) { who = p; return true; }
            who = PlayerIndex.One;
            return false;
        }
        public static bool MenuPressed(MenuInputCodes code, out PlayerIndex who) { return MenuPressed(ButtonOf(code), out who); }

        public static bool MenuInteract() { PlayerIndex p; return MenuInteract(out p); }
        public static bool MenuInteract(out PlayerIndex who) { return MenuPressed(Buttons.A, out who); }
        public static bool MenuCancel() { PlayerIndex p; return MenuCancel(out p); }
        public static bool MenuCancel(out PlayerIndex who) { return MenuPressed(Buttons.B, out who); }
        public static bool MenuStart(PlayerIndex index) { return Gamepad.Instance(index).IsPressed(Buttons.Start); }
    }

    // The gamepad device stand-in: one command a line (DESIGN.md), for player one unless prefixed "P2 ".."P4 ":
    // A B X Y Start Back Up Down Left Right (pressed for one frame) | Hold <button> <frames> | Stick <x> <y> <frames>
    // | Wait <frames> | Invite. A command starts when the previous one has finished. Blank lines and '#' lines are skipped.
    public class GamepadCommands {
        // Raised by the Invite command (player one unless prefixed); the sign-in/network stand-in turns it into invite-accepted.
        public static event Action<PlayerIndex> OnInvite;

        readonly TextReader reader;
        readonly ConcurrentQueue<string> queue = new ConcurrentQueue<string>();
        readonly bool background;
        volatile bool readerDone;
        string kind;
        PlayerIndex player;
        Buttons button;
        Vector2 stick;
        int frame, frames;

        // readInBackground: read the reader on a background thread (stdin), so the game loop never blocks;
        // otherwise lines are read when needed (a StringReader in tests). A null reader never ends: lines come from Add.
        public GamepadCommands(TextReader reader, bool readInBackground) {
            this.reader = reader;
            if (reader == null || !readInBackground) return;
            var t = new Thread(() => {
                try {
                    string line;
                    while ((line = reader.ReadLine()) != null) queue.Enqueue(line);
                } catch (Exception) { }
                readerDone = true;
            });
            t.IsBackground = true;
            t.Start();
            background = true;
        }

        // True once the input has ended and the last command has finished.
        public bool Ended { get; private set; }

        // Appends command lines (tests may keep feeding a running game).
        public void Add(string lines) {
            foreach (string l in lines.Split('\n')) queue.Enqueue(l);
        }

        bool NextLine(out string line) {
            if (queue.TryDequeue(out line)) return true;
            if (reader != null && !background && !readerDone) {
                line = reader.ReadLine();
                if (line != null) return true;
                readerDone = true;
            }
            line = null;
            return false;
        }

        // Called once at the start of every frame: sets the pads' state for this frame.
        public void Update() {
            Gamepad.ClearAll();
            if (Ended) return;
            while (kind == null) {
                string line;
                if (!NextLine(out line)) {
                    if (reader != null && readerDone && queue.IsEmpty) Ended = true;
                    return;
                }
                Parse(line);
            }
            Gamepad pad = Gamepad.Instance(player);
            switch (kind) {
                case "press":
                    if (frame == 0) pad.pressed.Add(button);
                    break;
                case "stick": pad.LeftStick = stick; break;
                case "invite": if (OnInvite != null) OnInvite(player); break;
            }
            if (++frame >= frames) kind = null;
        }

        void Parse(string line) {
            string[] w = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#")) return;
            int i = 0;
            player = PlayerIndex.One;
            if (w[0].Length == 2 && (w[0][0] == 'P' || w[0][0] == 'p') && w[0][1] >= '1' && w[0][1] <= '4') {
                player = (PlayerIndex)(w[0][1] - '1');
                i = 1;
            }
            frame = 0;
            frames = 1;
            try {
                string cmd = w[i].ToLowerInvariant();
                switch (cmd) {
                    case "hold": button = ParseButton(w[i + 1]); frames = Frames(w[i + 2]); kind = "press"; break;
                    case "stick":
                        stick = new Vector2(float.Parse(w[i + 1], CultureInfo.InvariantCulture), float.Parse(w[i + 2], CultureInfo.InvariantCulture));
                        frames = Frames(w[i + 3]); kind = "stick"; break;
                    case "wait": frames = int.Parse(w[i + 1], CultureInfo.InvariantCulture); kind = frames > 0 ? "wait" : null; break;
                    case "invite": kind = "invite"; break;
                    default: button = ParseButton(w[i]); kind = "press"; break;
                }
            } catch (Exception) {
                kind = null;
                Console.Error.WriteLine("gamepad: unknown command: " + line);
            }
        }

        static int Frames(string s) { return Math.Max(1, int.Parse(s, CultureInfo.InvariantCulture)); }

        static Buttons ParseButton(string s) {
            switch (s.ToLowerInvariant()) {
                case "a": return Buttons.A;
                case "b": return Buttons.B;
                case "x": return Buttons.X;
                case "y": return Buttons.Y;
                case "start": return Buttons.Start;
                case "back": return Buttons.Back;
                case "up": return Buttons.DPadUp;
                case "down": return Buttons.DPadDown;
                case "left": return Buttons.DPadLeft;
                case "right": return Buttons.DPadRight;
            }
            throw new FormatException(s);
        }
    }
}

namespace Quasar.Language {
    // Texts by key from Content/Texts.txt next to the executable (one KEY=Text a line); an unknown key reads as itself.
    public class TextTable {
        readonly Dictionary<string, string> texts = new Dictionary<string, string>();
        internal void Load(string path) {
            texts.Clear();
            if (!File.Exists(path)) return;
            foreach (string raw in File.ReadAllLines(path)) {
                string line = raw.TrimEnd('\r');
                int eq = line.IndexOf('=');
                if (eq <= 0 || line.StartsWith("#")) continue;
                texts[line.Substring(0, eq).Trim()] = line.Substring(eq + 1);
            }
        }
        public bool Contains(string key) { return key != null && texts.ContainsKey(key); }
        public string this[string key] {
            get {
                string s;
                if (key == null) return "";
                return texts.TryGetValue(key, out s) ? s : key;
            }
        }
    }

    public static class LanguageManager {
        static TextTable texts;
        public static class Strings {
            public const string HURRY_UP = "HURRY_UP";
            public const string TOTAL_SCORE = "TOTAL_SCORE";
            public const string WORLD_RANKING = "WORLD_RANKING";
        }
        public static string TextsFile { get; set; } = Path.Combine(AppContext.BaseDirectory, "Content", "Texts.txt");
        public static TextTable Texts {
            get {
                if (texts == null) { texts = new TextTable(); texts.Load(TextsFile); }
                return texts;
            }
        }
    }

    public static class LanguageExtender {
        public static string Translate(this string key) { return LanguageManager.Texts[key]; }
    }
}
