// Stand-in for the Quasar engine (not served): Quasar.GUI (layouts of controls with focus, callbacks and dialogs,
// templates that make the visual items, the layout scene). The input handling is real; the visuals are text items.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Quasar.Global;
using Quasar.GUI.Controls;
using Quasar.GUI.Controls.GroupControls;
using Quasar.Input;
using Quasar.Language;

namespace Quasar.GUI {
    public enum DialogOptions { Ok, OK = Ok, OK_Cancel, OkCancel = OK_Cancel }
    public enum DialogResult { OK, LeftButton = OK, Cancel }

    public abstract class Control {
        protected Control(Layout layout) { Layout = layout; }
        public Layout Layout { get; }
        public string Id { get; protected internal set; }
        public virtual string ControlType { get { return GetType().Name; } }
        // The group holding this control (null for top-level controls).
        public Group Group { get; internal set; }
        public event Action<Control> OnRemoved;
        // Every frame from Layout.Update (also while a dialog is open).
        public virtual void Update() { }
        // From Layout.Update when no dialog is open: read the menu input; true = the input was used
        // (then B does not reach the layout's OnCancel).
        public virtual bool HandleInput() { return false; }
        public virtual IList<Control> Children { get { return Array.Empty<Control>(); } }
        internal void RaiseRemoved() { if (OnRemoved != null) OnRemoved(this); }
    }

    public class Layout {
        readonly List<Control> controls = new List<Control>();
        Dialog dialog;

        class Dialog {
            public string Title, Text;
            public DialogOptions Options;
            public long ShownAt;
            public int Delay;
            public Action<DialogResult, PlayerIndex> Callback;
        }

        public Layout(string name, string title, string templateKey) {
            Name = name; Title = title; TemplateKey = templateKey;
        }
        public string Name { get; }
        public string Title { get; set; }
        public string TemplateKey { get; }
        public Template Template { get { return TemplateManager.Templates.GetTemplate(TemplateKey); } }
        public IList<Control> Controls { get { return controls; } }

        public event Func<Layout, PlayerIndex, bool> OnCancel;
        // For LayoutScene: a control entered / left the layout.
        public event Action<Control> ControlAdded, ControlRemoved;

        // Every control in display order (a group, then its children).
        public List<Control> AllControls() {
            var list = new List<Control>();
            foreach (Control c in controls) { list.Add(c); list.AddRange(c.Children); }
            return list;
        }
        public bool Contains(Control c) { return controls.Contains(c) || (c.Group != null && controls.Contains(c.Group)); }

        // The group that has the focus: the first group of the layout.
        public Group ActiveGroup { get { return controls.OfType<Group>().FirstOrDefault(); } }

        public void AddControl(Control c) {
            controls.Add(c);
            RaiseAdded(c);
            foreach (Control child in c.Children) RaiseAdded(child);
        }
        internal void RaiseAdded(Control c) { if (ControlAdded != null) ControlAdded(c); }

        public Button AddButton(Group group, string id, string text, Action<Button, PlayerIndex> onInteraction) {
            var b = new Button(this, id, text);
            if (onInteraction != null) b.OnInteraction += onInteraction;
            group.Add(b);
            return b;
        }
        public Selector AddSelector(Group group, string id, string text) { return AddSelector(group, id, text, false); }
        // cyclic: Left/Right wrap around the options.
        public Selector AddSelector(Group group, string id, string text, bool cyclic) {
            var s = new Selector(this, id, text, cyclic);
            group.Add(s);
            return s;
        }

        // Path "Group/Id" or "Id"; the first match.
        public Control GetControl(string path) {
            string[] parts = path.Split('/');
            IList<Control> list = controls;
            Control found = null;
            foreach (string p in parts) {
                found = list.FirstOrDefault(c => c.Id == p);
                if (found == null) return null;
                list = found.Children;
            }
            return found;
        }

        public void Remove(string path) {
            Control c = GetControl(path);
            if (c != null) Remove(c);
        }
        public void Remove(Control c) {
            bool inLayout = Contains(c);
            if (c.Group != null) c.Group.RemoveChild(c); else controls.Remove(c);
            c.RaiseRemoved();
            if (inLayout && ControlRemoved != null) ControlRemoved(c);
        }

        public bool IsDialogShown { get { return dialog != null; } }

        public void ShowDialog(string title, string text, DialogOptions options, Action<DialogResult, PlayerIndex> callback) {
            ShowDialog(title, text, options, 0, callback);
        }
        // delay: milliseconds during which the dialog ignores the buttons.
        public void ShowDialog(string title, string text, DialogOptions options, int delay, Action<DialogResult, PlayerIndex> callback) {
            dialog = new Dialog { Title = title, Text = text, Options = options, Delay = delay, Callback = callback, ShownAt = Timer.DefaultTimer.TotalTime };
        }
        public void ShowMessage(string title, string text) { ShowDialog(title, text, DialogOptions.Ok, null); }

        void CloseDialog(DialogResult result, PlayerIndex who) {
            Dialog d = dialog;
            dialog = null;
            if (d.Callback != null) d.Callback(result, who);
        }

        // The dialog as screen lines: title, text, choices.
        public void CollectDialogText(List<string> lines) {
            if (dialog == null) return;
            lines.Add("== " + dialog.Title + " ==");
            if (!string.IsNullOrEmpty(dialog.Text)) lines.Add(dialog.Text);
            string choices = "A " + "OK".Translate();
            if (dialog.Options == DialogOptions.OK_Cancel) choices += "   B " + "CANCEL".Translate();
            lines.Add(choices);
        }

        // Input handling, once a frame: an open dialog takes the input first (A = OK, B = Cancel); else Up/Down move the
        // focus of the active group, A presses the focused button, Left/Right change a selector, B goes to the group's
        // OnCancel and, if none handled it, to the layout's OnCancel.
        public void Update() {
            foreach (Control c in AllControls()) c.Update();
            PlayerIndex who;
            if (dialog != null) {
                if (Timer.DefaultTimer.TotalTime - dialog.ShownAt < dialog.Delay) return;
                if (InputManager.MenuInteract(out who)) CloseDialog(DialogResult.OK, who);
                else if (InputManager.MenuCancel(out who)) CloseDialog(DialogResult.Cancel, who);
                return;
            }
            bool used = false;
            foreach (Control c in controls.ToArray())
                if (Contains(c) && c.HandleInput()) used = true;
            if (!used && dialog == null && InputManager.MenuCancel(out who)) Cancel(who);
        }

        bool Cancel(PlayerIndex who) {
            bool handled = false;
            if (OnCancel != null)
                foreach (Func<Layout, PlayerIndex, bool> f in OnCancel.GetInvocationList())
                    handled |= f(this, who);
            return handled;
        }
    }

    // The look of the GUI: makes the visual item of each control and of the layout title.
    public class Template {
        public virtual RenderItem CreateItem(Control control) { return null; }
        public virtual RenderItem CreateTitle(Layout layout) { return null; }
        public virtual Vector2 GetButtonSize(Button button) { return new Vector2(400, 48); }
    }

    public class TemplateCollection {
        readonly Dictionary<string, Template> templates = new Dictionary<string, Template>();
        public void AddTemplate(string key, Template template) { templates[key ?? ""] = template; }
        // The template of that key, else the game template.
        public Template GetTemplate(string key) {
            Template t;
            return key != null && templates.TryGetValue(key, out t) ? t : Quasar.GameUtils.Template.GameTemplate.Instance;
        }
    }

    public static class TemplateManager {
        public static TemplateCollection Templates { get; } = new TemplateCollection();
    }

    // A scene showing a layout: the title item and one item per control, made by the layout's template and kept in sync.
    public class LayoutScene : Scene {
        readonly Layout layout;
        readonly RenderItem root = new RenderItem();
        readonly Dictionary<Control, RenderItem> items = new Dictionary<Control, RenderItem>();

        public LayoutScene(Layout layout) {
            this.layout = layout;
            Add(root);
            RenderItem title = layout.Template.CreateTitle(layout);
            if (title != null) root.addChild(title);
            foreach (Control c in layout.AllControls()) AddItem(c);
            layout.ControlAdded += AddItem;
            layout.ControlRemoved += RemoveItem;
        }

        void AddItem(Control c) {
            if (items.ContainsKey(c)) return;
            RenderItem item = layout.Template.CreateItem(c) ?? Quasar.GameUtils.Template.GameTemplate.DefaultItem(c);
            if (item == null) return;
            items[c] = item;
            root.addChild(item);
        }

        void RemoveItem(Control c) {
            RenderItem item;
            foreach (Control child in c.Children) RemoveItem(child);
            if (!items.TryGetValue(c, out item)) return;
            items.Remove(c);
            if (item.Parent != null) item.Parent.removeChild(item);
            item.Dispose();
        }

        public override void CollectText(List<string> lines) {
            if (!Enabled) return;
            base.CollectText(lines);
            layout.CollectDialogText(lines);
        }

        public override void Dispose() {
            layout.ControlAdded -= AddItem;
            layout.ControlRemoved -= RemoveItem;
            foreach (RenderItem item in items.Values) item.Dispose();
            items.Clear();
            base.Dispose();
        }
    }
}

namespace Quasar.GUI.Controls {
    // A list of buttons with one focused.
    public class Group : Control {
        readonly List<Control> children = new List<Control>();
        Control active;

        public Group(Layout layout) : base(layout) { }
        public void SetId(string id) { Id = id; }
        public override IList<Control> Children { get { return children; } }
        public event Func<Group, PlayerIndex, bool> OnCancel;

        public Control ActiveControl {
            get { return active ?? children.FirstOrDefault(); }
            set { active = value; }
        }

        internal void Add(Control c) {
            c.Group = this;
            children.Add(c);
            if (Layout.Controls.Contains(this)) Layout.RaiseAdded(c);
        }
        internal void RemoveChild(Control c) {
            int i = children.IndexOf(c);
            if (i < 0) return;
            children.RemoveAt(i);
            if (active == c) active = children.Count == 0 ? null : children[Math.Min(i, children.Count - 1)];
            c.Group = null;
        }

        void MoveFocus(int step) {
            if (children.Count == 0) return;
            int i = children.IndexOf(ActiveControl);
            active = children[((i + step) % children.Count + children.Count) % children.Count];
        }

        public override bool HandleInput() {
            if (Layout.ActiveGroup != this) return false;
            PlayerIndex who;
            if (InputManager.MenuPressed(Buttons.DPadUp, out who)) { MoveFocus(-1); return true; }
            if (InputManager.MenuPressed(Buttons.DPadDown, out who)) { MoveFocus(1); return true; }
            Selector selector = ActiveControl as Selector;
            if (selector != null) {
                if (InputManager.MenuPressed(Buttons.DPadLeft, out who)) { selector.Change(-1); return true; }
                if (InputManager.MenuPressed(Buttons.DPadRight, out who)) { selector.Change(1); return true; }
            }
            Button button = ActiveControl as Button;
            if (button != null && InputManager.MenuInteract(out who)) { button.Interact(who); return true; }
            if (InputManager.MenuCancel(out who) && OnCancel != null) {
                bool handled = false;
                foreach (Func<Group, PlayerIndex, bool> f in OnCancel.GetInvocationList())
                    handled |= f(this, who);
                return handled;
            }
            return false;
        }
    }

    // The button hints bar ("A OK   B BACK").
    public class ButtonInstructions : Control {
        public ButtonInstructions(Layout layout) : base(layout) { }
        public List<KeyValuePair<InputManager.MenuInputCodes, string>> Instructions { get; } = new List<KeyValuePair<InputManager.MenuInputCodes, string>>();
        public void AddInstructions(InputManager.MenuInputCodes code, string text) {
            Instructions.Add(new KeyValuePair<InputManager.MenuInputCodes, string>(code, text));
        }
        public string Text {
            get { return string.Join("   ", Instructions.Select(i => InputManager.ButtonName(i.Key) + " " + i.Value)); }
        }
    }

    // A line of text (the engine's own sections use it).
    public class Label : Control {
        public Label(Layout layout, string text) : base(layout) { Text = text; }
        public string Text { get; set; }
    }
}

namespace Quasar.GUI.Controls.GroupControls {
    public class Button : Control {
        public Button(Layout layout, string id, string text) : base(layout) { Id = id; Text = text; }
        public string Text { get; set; }
        public Vector2 Size { get { return Layout.Template.GetButtonSize(this); } }
        public bool Focused { get { return Group != null && Group.ActiveControl == this; } }
        public event Action<Button, PlayerIndex> OnInteraction;
        public void Interact(PlayerIndex who) { if (OnInteraction != null) OnInteraction(this, who); }
    }

    // A button with options changed by Left/Right.
    public class Selector : Button {
        readonly List<KeyValuePair<int, string>> options = new List<KeyValuePair<int, string>>();
        int index;
        public Selector(Layout layout, string id, string text, bool cyclic) : base(layout, id, text) { Cyclic = cyclic; }
        public bool Cyclic { get; }
        public event Action<Selector, int, string> OnChange;
        public void addOption(int value, string text) { options.Add(new KeyValuePair<int, string>(value, text)); }
        // The value of the current option.
        public int CurrentOption {
            get { return options.Count == 0 ? 0 : options[index].Key; }
            set {
                int i = options.FindIndex(o => o.Key == value);
                if (i >= 0) index = i;
            }
        }
        public string CurrentOptionValue { get { return options.Count == 0 ? "" : options[index].Value; } }
        public void Change(int step) {
            if (options.Count == 0) return;
            int i = index + step;
            if (Cyclic) i = (i % options.Count + options.Count) % options.Count;
            else i = Math.Max(0, Math.Min(options.Count - 1, i));
            if (i == index) return;
            index = i;
            if (OnChange != null) OnChange(this, CurrentOption, CurrentOptionValue);
        }
    }

    // The visual item of a button; on the text screen its lines get "> " while the button has the focus.
    public class GroupControlElement : RenderItem {
        readonly Button owner;
        protected GroupControlElement(Button button) { owner = button; }
        public override void CollectText(List<string> lines) {
            if (!owner.Focused) { base.CollectText(lines); return; }
            var mine = new List<string>();
            base.CollectText(mine);
            foreach (string l in mine) lines.Add("> " + l);
        }
    }
}

// Namespaces named by the game's using directives that host nothing.
