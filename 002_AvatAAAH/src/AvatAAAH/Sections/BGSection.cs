using Quasar.GameUtils.Sections;
using Quasar.Render;
using Quasar.Scenes;
using Quasar.Shaders;
using AvatAAAH.Scenes;

namespace AvatAAAH.Sections {
    // Extra section showing the BGScene (the idling avatar) behind every menu. One instance for the whole game:
    // AvatarJumpGame.LoadSection removes it before each section change and adds it back for menu sections.
    class BGSection : GameSection {
        public const int SectionId = 40;

        private static BGSection instance;

        public static bool HasInstance { get { return instance != null; } }

        public static GameSection Instance {
            get {
                if (instance == null) {
                    instance = new BGSection();
                }
                return instance;
            }
        }

        private BGSection() : base(SectionId) {
        }

        protected override void initScenes() {
            AddScene(BGScene.Instance, true);
        }

        protected override void initRenderProcesses() {
            RenderPass2D aaPass = AvatarJumpGame.AntialiasPass;
            aaPass.addSource(BGScene.Instance);
            AddExtraRenderProcess(new RenderProcess(aaPass));
            mainRenderPass = new RenderPass2D(false);
            mainRenderPass.MustClearColor = false;
            mainRenderPass.MustClearDepth = false;
            mainRenderPass.addSource(new PostprocessScene(aaPass.RenderTarget, ShaderManager.Shaders["XboxGamma"]));
        }

        public override void MainLoop() {
            //The stage section clears the shared antialias pass: put the scene back
            RenderPass2D aaPass = AvatarJumpGame.AntialiasPass;
            if (!aaPass.Sources.Contains(BGScene.Instance)) {
                aaPass.addSource(BGScene.Instance);
            }
            base.MainLoop();
        }
    }
}
