// Stand-in for the Quasar engine (not served): Quasar.GameUtils.Game (the game and its sections manager),
// Quasar.GameUtils.Sections (sections, the engine's own screens) and Quasar.GameUtils.OtherGames.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Quasar.Global;
using Quasar.GameUtils.Game;
using Quasar.GameUtils.Sections;
using Quasar.GUI;
using Quasar.GUI.Controls;
using Quasar.Input;
using Quasar.Language;
using Quasar.Render;

namespace Quasar.GameUtils.Game {
    // Engine section ids (the game's own ids start at 11).
    public enum GameState { MainMenu = 0, Title = 1, Start = 2, FirstMenu = 3 }

    // The game: loads config/template/assets, runs the current section and the extra sections, switches sections at the
    // end of a frame when NextGameSection or NextGameSectionId was set (the last write wins).
    public abstract class BaseGame : IDisposable {
        readonly List<GameSection> extraSections = new List<GameSection>();
        GameSection nextSection;
        int nextSectionId = -1;

        protected BaseGame(string containerName, bool useStorage) {
            ContainerName = containerName;
            Instance = this;
        }
        public static BaseGame Instance { get; private set; }
        public string ContainerName { get; }
        public GameSection CurrentGameSection { get; private set; }
        public IList<GameSection> ExtraSections { get { return extraSections; } }
        // FinishGame was called: the host disposes the game and ends at the end of the frame.
        public bool IsFinished { get; private set; }

        public GameSection NextGameSection {
            get { return nextSection; }
            set { nextSection = value; nextSectionId = -1; }
        }
        public int NextGameSectionId {
            get { return nextSectionId; }
            set { nextSectionId = value; nextSection = null; }
        }

        public virtual void LoadConfig() { }
        protected virtual void LoadTemplate() { }
        protected virtual void PreloadThings() { }
        public virtual void InitGame() { }
        protected virtual bool IsSignInSafe(PlayerIndex playerIndex, int state) { return true; }
        protected virtual bool IsMenuState(int state) { return true; }
        // Assets are blank placeholders handed out on demand: nothing to preload.
        protected void preloadAssetDir(string dir, bool a = true, bool b = true, bool flush = false) { }

        public virtual GameSection GetSection(int sectionId) {
            switch (sectionId) {
                case (int)GameState.Title: return new GameSplashScreenSection();
                case (int)GameState.Start: return new PressStartSection();
            }
            return null;
        }

        public virtual void MainLoop() {
            Quasar.GameUtils.Tasks.TaskManager.Update();
            if (CurrentGameSection != null) CurrentGameSection.MainLoop();
            foreach (GameSection s in extraSections.ToArray()) s.MainLoop();
        }

        // Makes the section current; initSection: InitSection, initScenes, initRenderProcesses.
        protected virtual void LoadSection(GameSection section, bool initSection) {
            CurrentGameSection = section;
            if (initSection) section.Load();
        }

        public void AddExtraSection(GameSection section) {
            if (section == null || extraSections.Contains(section)) return;
            extraSections.Add(section);
            if (!section.IsLoaded) section.Load();
        }
        public void RemoveExtraSection(GameSection section) { extraSections.Remove(section); }

        public void GoToMainScreen() { NextGameSectionId = (int)GameState.MainMenu; }
        public void FinishGame() { IsFinished = true; }

        public virtual void Dispose() {
            if (CurrentGameSection != null) CurrentGameSection.Dispose();
            CurrentGameSection = null;
        }

        // Host entry points.
        internal void Start() {
            LoadConfig();
            LoadTemplate();
            PreloadThings();
            InitGame();
            NextGameSectionId = (int)GameState.Title;
            SwitchSection();
        }

        // The pending switch: old section disposed, the new one loaded (a section already built by a loader,
        // i.e. one that has scenes, is not initialised again).
        internal void SwitchSection() {
            if (nextSection == null && nextSectionId < 0) return;
            GameSection next = nextSection ?? GetSection(nextSectionId);
            int id = nextSectionId;
            nextSection = null;
            nextSectionId = -1;
            if (next == null) { Console.Error.WriteLine("BaseGame: no section for id " + id); return; }
            if (CurrentGameSection != null && CurrentGameSection != next) CurrentGameSection.Dispose();
            LoadSection(next, !next.IsLoaded);
        }

        // Every scene of the current and the extra sections.
        public List<Scene> ActiveScenes() {
            var list = new List<Scene>();
            if (CurrentGameSection != null) list.AddRange(CurrentGameSection.Scenes);
            foreach (GameSection s in extraSections) list.AddRange(s.Scenes);
            return list;
        }
    }
}

namespace Quasar.GameUtils.Sections {
    // A screen: scenes and render processes.
    public abstract class GameSection : IDisposable {
        readonly List<Scene> scenes = new List<Scene>();
        readonly List<RenderProcess> renderProcesses = new List<RenderProcess>();
        bool loaded;
        protected RenderPass2D mainRenderPass;

        protected GameSection(int id) { Id = id; }
        public int Id { get; }
        public IList<Scene> Scenes { get { return scenes; } }
        public Scene MainScene { get; private set; }
        public RenderPass2D MainRenderPass { get { return mainRenderPass; } }
        // Initialised by the engine, or built beforehand (it has scenes).
        public bool IsLoaded { get { return loaded || scenes.Count > 0; } }

        public void AddScene(Scene scene, bool mainScene) {
            scenes.Add(scene);
            if (mainScene) MainScene = scene;
        }
        public void AddExtraRenderProcess(RenderProcess process) { renderProcesses.Add(process); }

        public virtual void InitSection() { }
        protected virtual void initScenes() { }
        protected virtual void initRenderProcesses() { }
        public virtual void MainLoop() { }
        // The scenes are the section's to dispose (they are only let go here).
        public virtual void Dispose() {
            scenes.Clear();
            renderProcesses.Clear();
        }

        internal void Load() {
            loaded = true;
            InitSection();
            initScenes();
            initRenderProcesses();
        }
    }

    // A section showing a Layout; its MainLoop handles the layout's input.
    public abstract class GUISection : GameSection {
        protected GUISection(int id, Layout layout) : base(id) { Layout = layout; }
        public Layout Layout { get; }
        protected override void initScenes() { AddScene(new LayoutScene(Layout), true); }
        public override void MainLoop() { Layout.Update(); }
    }

    // An engine screen of text: a title, lines from the texts (KEY_1, KEY_2, ... while defined) and button hints.
    public abstract class TextSection : GUISection {
        protected TextSection(int id, string title, string templateKey) : base(id, new Layout("", title, templateKey)) { }
        protected void AddLines(string keyPrefix) {
            for (int i = 1; LanguageManager.Texts.Contains(keyPrefix + i); i++) AddLine((keyPrefix + i).Translate());
        }
        protected void AddLine(string text) { Layout.AddControl(new Label(Layout, text)); }
        protected void AddInstructions(InputManager.MenuInputCodes code, string key) {
            var bi = new ButtonInstructions(Layout);
            bi.AddInstructions(code, key.Translate());
            Layout.AddControl(bi);
        }
    }

    // Shows its title and text lines; B returns to the given section.
    public class CreditsSection : TextSection {
        public CreditsSection(int returnId, string templateKey) : base(-1, "CREDITS".Translate(), templateKey) {
            AddLines("CREDITS_TEXT_");
            AddInstructions(InputManager.MenuInputCodes.Back, "BACK");
            Layout.OnCancel += (l, p) => { BaseGame.Instance.NextGameSectionId = returnId; return true; };
        }
    }

    public class HowToPlaySection : TextSection {
        public HowToPlaySection(int returnId, string templateKey) : base(-1, "HOW_TO_PLAY".Translate(), templateKey) {
            AddLines("HOW_TO_PLAY_TEXT_");
            AddInstructions(InputManager.MenuInputCodes.Back, "BACK");
            Layout.OnCancel += (l, p) => { BaseGame.Instance.NextGameSectionId = returnId; return true; };
        }
    }

    // The first section (GameState.Title): the game's title for 2 s or until A/Start, then GameState.Start.
    public class GameSplashScreenSection : TextSection {
        long start = -1;
        public GameSplashScreenSection() : base((int)GameState.Title, "GAME_TITLE".Translate(), null) { }
        public override void MainLoop() {
            if (start < 0) start = Timer.DefaultTimer.TotalTime;
            if (Timer.DefaultTimer.TotalTime - start >= 2000 || AnyPressed(Buttons.A) || AnyPressed(Buttons.Start))
                BaseGame.Instance.NextGameSectionId = (int)GameState.Start;
        }
        internal static bool AnyPressed(Buttons b) { PlayerIndex p; return AnyPressed(b, out p); }
        internal static bool AnyPressed(Buttons b, out PlayerIndex who) {
            for (who = PlayerIndex.One; who <= PlayerIndex.Four; who++)
                if (Gamepad.Instance(who).IsPressed(b)) return true;
            who = PlayerIndex.One;
            return false;
        }
    }

    // GameState.Start: "PRESS START"; Start or A by any pad makes that pad the player and goes to the main menu.
    public class PressStartSection : TextSection {
        public PressStartSection() : base((int)GameState.Start, "GAME_TITLE".Translate(), null) { AddLine("PRESS_START".Translate()); }
        public override void MainLoop() {
            PlayerIndex who;
            if (GameSplashScreenSection.AnyPressed(Buttons.Start, out who) || GameSplashScreenSection.AnyPressed(Buttons.A, out who)) {
                InputManager.SetIndex(who);
                BaseGame.Instance.NextGameSectionId = (int)GameState.MainMenu;
            }
        }
    }

    // An error screen: the message; A or B goes to the main menu.
    public class ExceptionSection : TextSection {
        public ExceptionSection(Exception exception) : base(-1, "ERROR".Translate(), null) {
            Exception = exception;
            Console.Error.WriteLine(exception);
            AddLine(exception.Message);
            AddInstructions(InputManager.MenuInputCodes.OK, "OK");
        }
        public Exception Exception { get; }
        public override void MainLoop() {
            if (InputManager.MenuInteract() || InputManager.MenuCancel()) BaseGame.Instance.GoToMainScreen();
        }
    }
}

namespace Quasar.GameUtils.OtherGames {
    // The maker's other games: the title, the named game and text lines; B returns to the given section.
    public class OtherGamesSection : TextSection {
        public OtherGamesSection(int returnId, RenderPass2D renderPass, string gameName) : base(-1, "OTHER_GAMES".Translate(), null) {
            AddLine(gameName);
            AddLines("OTHER_GAMES_TEXT_");
            AddInstructions(InputManager.MenuInputCodes.Back, "BACK");
            Layout.OnCancel += (l, p) => { BaseGame.Instance.NextGameSectionId = returnId; return true; };
        }
    }
}
