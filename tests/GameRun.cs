using System;
using System.IO;
using Quasar.GameUtils.Logic.Mode;
using Quasar.GameUtils.XBLIG.Game;
using Quasar.GameUtils.XBLIG.Network;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AvatAAAH.Tests {
    // Starts the game as Program.Main does, on its own storage folder, and steps its frames with gamepad commands.
    sealed class GameRun : IDisposable {
        public readonly SimpleXNAGame Host;
        public readonly string Storage;

        public GameRun(string storage = null) {
            Storage = storage ?? Directory.CreateTempSubdirectory("avataaah").FullName;
            // Set before the host is made, so that the config and score files of this run land in
            // Storage; the settings and high score tests read them there.
            Environment.SetEnvironmentVariable("AVATAAAH_STORAGE", Storage);
            // Every run starts as a trial. Tests that need a bought game flip this after the
            // constructor.
            XBLIGPlatformInterface.SetPurchasedForTests(false);
            GameManager.Clear(); // no round left over from an earlier run in this process
            Host = new SimpleXNAGame(1280, 720, true, true, true, false, false);
            XBLIGPlatformInterface.Init(Host);
            XBLIGNetworkInterface.Init(Host);
            Host.Start(new AvatarJumpGame(), null);
        }

        // Feeds the commands (one a line) and runs the given frames; returns the screen.
        public string Do(string commands, int frames = 30) {
            // Commands are queued and run one a frame, and a "Wait n" holds the rest for n frames.
            // The frames given should cover the waits: "Wait 40\nB" needs 41.
            Host.Commands.Add(commands);
            Host.Step(frames);
            return Host.Screen;
        }

        /// <summary>
        /// Returns false on a timeout instead of failing, so callers assert on it.
        /// </summary>
        public bool Until(string text, int maxFrames = 600) { return Host.StepUntil(text, maxFrames); }

        // From the title through the press-start screen to the main menu.
        public GameRun ToMainMenu() {
            Until("PRESS START");
            Do("Start");
            Until("MAIN MENU");
            return this;
        }

        public void Dispose() {
            Host.Dispose();
            Quasar.GameUtils.Logic.Mode.GameManager.Clear(); // leaves its network session
            Quasar.GameUtils.Tasks.TaskManager.Clear();
        }
    }
}
