// Stand-in for the Quasar engine (not served): Quasar.GameUtils.XBLIG.Game (XNAGame, SimpleXNAGame: the MonoGame host)
// and the text screen (the renderer stand-in's output: the text each frame shows, printed when it changes).
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Quasar.Global;
using Quasar.GameUtils.Game;
using Quasar.Input;

namespace Quasar.GameUtils.XBLIG.Game {
    // Gathers the text of the rendered scenes (current section, then extra sections; dialogs included) and writes it
    // to Console.Out as one block, headed "--- frame N ---", whenever it differs from the last block.
    public class TextScreen {
        public string Last { get; private set; } = "";
        public List<string> Collect(BaseGame game) {
            var lines = new List<string>();
            foreach (Scene s in game.ActiveScenes()) s.CollectText(lines);
            return lines;
        }
        public void Print(BaseGame game, int frame) {
            string block = string.Join(Environment.NewLine, Collect(game));
            if (block == Last) return;
            Last = block;
            Console.Out.WriteLine("--- frame " + frame + " ---");
            if (block.Length > 0) Console.Out.WriteLine(block);
            Console.Out.Flush();
        }
    }

    // Hosts a BaseGame in a MonoGame window at a fixed 60 frames a second. Each frame: gamepad commands, the clock
    // (+16/17 ms, 60 frames = 1 s), BaseGame.MainLoop, the scenes' Update, the text screen, then the section switch.
    // Run(game) reads the commands from standard input; tests use Start(game, reader) and Step(frames).
    public class XNAGame : IDisposable {
        readonly HostGame host;
        BaseGame game;
        bool stepping, disposedGame;

        public XNAGame(int width, int height) {
            host = new HostGame(this, width, height);
        }

        public BaseGame BaseGame { get { return game; } }
        public GamepadCommands Commands { get; private set; }
        public TextScreen TextScreen { get; } = new TextScreen();
        // The last screen block (the lines of the frame, newline-separated).
        public string Screen { get { return TextScreen.Last; } }
        public int FrameCount { get; private set; }
        // The game has ended (FinishGame or end of the commands) and was disposed.
        public bool IsFinished { get; private set; }

        // Runs the game until it ends; commands come from standard input.
        public void Run(BaseGame baseGame) {
            game = baseGame;
            Commands = new GamepadCommands(Console.In, true);
            host.Run();
            Shutdown();
        }

        // Starts the game without running MonoGame's loop (window and device are made); frames run with Step.
        // commands null: no end of input, lines are fed with Commands.Add.
        public void Start(BaseGame baseGame, TextReader commands) {
            game = baseGame;
            stepping = true;
            Commands = new GamepadCommands(commands, false);
            host.RunOneFrame();
        }

        // Runs up to `frames` frames (stops early when the game ends); no waiting.
        public void Step(int frames) {
            for (int i = 0; i < frames && !IsFinished; i++) Frame();
        }

        // Steps until the screen contains `text` or `maxFrames` have run; true when found.
        public bool StepUntil(string text, int maxFrames) {
            for (int i = 0; i < maxFrames && !IsFinished; i++) {
                if (Screen.Contains(text)) return true;
                Frame();
            }
            return Screen.Contains(text);
        }

        internal void OnInitialize() {
            Engine.GraphicsDevice = host.GraphicsDevice;
            Engine.BackBufferSize = new Vector2(host.GraphicsDevice.PresentationParameters.BackBufferWidth, host.GraphicsDevice.PresentationParameters.BackBufferHeight);
            Engine.Game = game;
            InputManager.Reset();
            game.Start();
        }

        void Frame() {
            Commands.Update();
            if (!game.IsFinished) {
                FrameCount++;
                Timer.DefaultTimer.Advance(FrameCount % 3 == 0 ? 16 : 17);
                game.MainLoop();
                foreach (Scene s in game.ActiveScenes()) if (s.Enabled) s.Update();
                TextScreen.Print(game, FrameCount);
                game.SwitchSection();
            }
            if (Commands.Ended) game.FinishGame();
            if (game.IsFinished) {
                Shutdown();
                if (!stepping) host.Exit();
            }
        }

        // The game ends through its own Dispose (it saves scores and settings).
        void Shutdown() {
            IsFinished = true;
            if (disposedGame || game == null) return;
            disposedGame = true;
            game.Dispose();
        }

        public void Dispose() {
            Shutdown();
            host.Dispose();
        }

        class HostGame : Microsoft.Xna.Framework.Game {
            readonly XNAGame owner;
            readonly GraphicsDeviceManager graphics;
            public HostGame(XNAGame owner, int width, int height) {
                this.owner = owner;
                graphics = new GraphicsDeviceManager(this) { PreferredBackBufferWidth = width, PreferredBackBufferHeight = height };
                IsFixedTimeStep = true;
                TargetElapsedTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
            }
            protected override void Initialize() {
                base.Initialize();
                owner.OnInitialize();
            }
            protected override void Update(GameTime gameTime) {
                if (!owner.stepping && !owner.IsFinished) owner.Frame();
                base.Update(gameTime);
            }
            protected override void Draw(GameTime gameTime) {
                GraphicsDevice.Clear(Color.Black);
                base.Draw(gameTime);
            }
            protected override void OnExiting(object sender, ExitingEventArgs args) {
                owner.Shutdown();
                base.OnExiting(sender, args);
            }
        }
    }

    public class SimpleXNAGame : XNAGame {
        public SimpleXNAGame(int width, int height, bool a, bool b, bool c, bool d, bool e) : base(width, height) { }
    }
}
