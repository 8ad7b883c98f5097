// Stand-in for the Quasar engine (not served): Quasar.GameUtils.Template (the game GUI template: fonts, colours,
// menu sounds, plain text items for the engine controls) and Quasar.GameUtils.Template.Controls (high-score table,
// player select, player level).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Quasar.Global;
using Quasar.GUI;
using Quasar.GUI.Controls;
using Quasar.GUI.Controls.GroupControls;
using Quasar.GameUtils.Scores;
using Quasar.GameUtils.XBLIG.Scores;
using Quasar.Input;
using Quasar.Meshes.Text;

namespace Quasar.GameUtils.Template {
    public class GameTemplate : Quasar.GUI.Template {
        static GameTemplate instance;
        public GameTemplate() { instance = this; }
        // The template last made (the game's), else a plain one.
        public static GameTemplate Instance { get { return instance ?? (instance = new GameTemplate()); } }

        public static TextFont TitleFont { get; set; } = new TextFont("Fonts/Title", 48);
        public static TextFont StandardFont { get; set; } = new TextFont("Fonts/Standard", 32);
        public static Vector3 TitleColor { get; set; } = new Vector3(1f, 0.85f, 0.3f);
        public static Vector3 DialogTitleColor { get; set; } = new Vector3(0.3f, 0.85f, 1f);
        public static GroupedAudio InteractionAudio { get; } = new GroupedAudio();
        public static GroupedAudio SelectorAudio { get; } = new GroupedAudio();

        public override RenderItem CreateItem(Control control) { return DefaultItem(control); }
        public override RenderItem CreateTitle(Layout layout) {
            return string.IsNullOrEmpty(layout.Title) ? null : new TextItem(() => layout.Title, TitleFont);
        }
        public override Vector2 GetButtonSize(Button button) { return new Vector2(400, 48); }

        // Plain items of the engine controls: buttons, selectors, button hints and labels show their text; others none.
        public static RenderItem DefaultItem(Control control) {
            Selector s = control as Selector;
            if (s != null) return new ButtonItem(s, () => s.Text + ": " + s.CurrentOptionValue);
            Button b = control as Button;
            if (b != null) return new ButtonItem(b, () => b.Text);
            ButtonInstructions bi = control as ButtonInstructions;
            if (bi != null) return new TextItem(() => bi.Text, StandardFont);
            Label l = control as Label;
            if (l != null) return new TextItem(() => l.Text, StandardFont);
            return null;
        }

        class TextItem : RenderItem {
            readonly Func<string> text;
            readonly TextMesh mesh;
            public TextItem(Func<string> text, TextFont font) {
                this.text = text;
                mesh = new TextMesh(font, new TextDrawProperties(HorizontalAlignment.Left), 64, true);
                mesh.Text = text();
                addMesh(mesh);
            }
            protected override void DoUpdate() { mesh.Text = text(); }
        }

        class ButtonItem : GroupControlElement {
            readonly Func<string> text;
            readonly TextMesh mesh;
            public ButtonItem(Button button, Func<string> text) : base(button) {
                this.text = text;
                mesh = new TextMesh(StandardFont, new TextDrawProperties(HorizontalAlignment.Left), 64, true);
                mesh.Text = text();
                addMesh(mesh);
            }
            protected override void DoUpdate() { mesh.Text = text(); }
        }
    }
}

namespace Quasar.GameUtils.Template.Controls {
    public enum PlayerLevel { SignedIn, Online }

    // The high-score table over a score manager; B raises OnCancel.
    public class ProHighscores<T> : Control where T : XBLIGHighscore, new() {
        public ProHighscores(XBLIGScoreManager<T> scoreManager, Layout layout) : base(layout) { ScoreManager = scoreManager; }
        public XBLIGScoreManager<T> ScoreManager { get; }
        public ScorePeriod Period { get; set; } = ScorePeriod.AllTime;
        // The entries to show, best first.
        public List<T> Scores { get { return ScoreManager.AggregateHighscores(Period); } }
        public event Action<ProHighscores<T>, PlayerIndex> OnCancel;
        public override bool HandleInput() {
            PlayerIndex who;
            if (OnCancel == null || !InputManager.MenuCancel(out who)) return false;
            OnCancel(this, who);
            return true;
        }
    }

    // Join screen for up to four pads: A joins, B leaves (B by a pad that has not joined cancels), Start by a joined
    // pad accepts at once; with HasTimeout the choice is accepted TimeoutMs after the last change once it is valid.
    public class PlayerSelect : Control {
        public const int TimeoutMs = 5000;
        readonly bool[] ready = new bool[4];
        bool done;

        public PlayerSelect(Layout layout) : base(layout) { TimeLeft = TimeoutMs; }
        public PlayerLevel PlayerLevel { get; set; }
        public int MinimumPlayers { get; set; } = 1;
        public bool HasTimeout { get; set; }
        public event Func<PlayerSelect, bool> OnAccept;
        public event Func<PlayerSelect, bool> OnCancel;
        // Milliseconds left before the automatic accept.
        public int TimeLeft { get; private set; }

        public List<PlayerIndex> ValidPlayers {
            get {
                var list = new List<PlayerIndex>();
                for (int i = 0; i < 4; i++) if (ready[i]) list.Add((PlayerIndex)i);
                return list;
            }
        }
        public bool IsInValidState { get { return ValidPlayers.Count >= Math.Max(1, MinimumPlayers); } }
        public bool Ready(PlayerIndex index) { return ready[(int)index]; }
        public void AddPlayer(PlayerIndex index) { Set(index, true); }

        void Set(PlayerIndex index, bool value) {
            ready[(int)index] = value;
            TimeLeft = TimeoutMs;
        }

        public override void Update() {
            if (done || !HasTimeout) return;
            if (!IsInValidState) { TimeLeft = TimeoutMs; return; }
            TimeLeft = Math.Max(0, TimeLeft - Timer.DefaultTimer.LastInterval);
            if (TimeLeft == 0) Accept();
        }

        void Accept() {
            if (Raise(OnAccept)) done = true;
            else TimeLeft = TimeoutMs;
        }

        bool Raise(Func<PlayerSelect, bool> handlers) {
            bool result = false;
            if (handlers != null)
                foreach (Func<PlayerSelect, bool> f in handlers.GetInvocationList()) result |= f(this);
            return result;
        }

        public override bool HandleInput() {
            if (done) return false;
            bool used = false;
            for (int i = 0; i < 4; i++) {
                Gamepad pad = Gamepad.Instance((PlayerIndex)i);
                if (pad.IsPressed(Buttons.A) && !ready[i]) { Set((PlayerIndex)i, true); used = true; }
                else if (pad.IsPressed(Buttons.Start) && ready[i] && IsInValidState) { Accept(); return true; }
                else if (pad.IsPressed(Buttons.B)) {
                    used = true;
                    if (ready[i]) Set((PlayerIndex)i, false);
                    else if (Raise(OnCancel)) { done = true; return true; }
                }
            }
            return used;
        }
    }
}
