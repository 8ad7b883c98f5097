// Stand-in for the Quasar engine (not served): Quasar.Scenes and Quasar.Render(.Passes, .Sorters).
// Passes and processes keep their sources and (when a GraphicsDevice exists) real render targets; nothing is drawn.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Quasar.Global;
using Quasar.Meshes;
using Quasar.Render;
using Quasar.Shaders;

namespace Quasar.Scenes {
    public class Scene2D : Scene {
        public Scene2D() { }
    }

    public class PostprocessScene : Scene {
        public class PostProcessItem {
            public Material Material { get; } = new Material();
            public Vector3 Diffuse { get; set; } = Vector3.One;
        }
        public PostProcessItem PostProcess { get; } = new PostProcessItem();
        public PostprocessScene(Texture2D texture) : this(texture, null) { }
        public PostprocessScene(Texture2D texture, QuasarShader shader) { }
    }
}

namespace Quasar.Render {
    public class RenderPass2D {
        public List<object> Sources { get; } = new List<object>();
        public RenderPass2D(bool renderToTarget) { if (renderToTarget) RenderTarget = CreateRenderTarget(); }
        public RenderPass2D(Vector2 size) { RenderTarget = CreateRenderTarget(size); }
        public static RenderTarget2D CreateRenderTarget() { return CreateRenderTarget(Engine.BackBufferSize); }
        public static RenderTarget2D CreateRenderTarget(Vector2 size) {
            if (Engine.GraphicsDevice == null) return null;
            // Never finalized: MonoGame's RenderTarget2D finalizer waits for the main thread, which deadlocks
            // GC.WaitForPendingFinalizers() on the main thread (StageSection.Dispose).
            var rt = new RenderTarget2D(Engine.GraphicsDevice, (int)size.X, (int)size.Y);
            System.GC.SuppressFinalize(rt);
            return rt;
        }
        public bool MustClearColor { get; set; } = true;
        public bool MustClearDepth { get; set; } = true;
        public Color BackgroundColor { get; set; } = Color.Black;
        public RenderTarget2D RenderTarget { get; internal set; }
        public void addSource(Scene scene) { Sources.Add(scene); }
        public void addSource(SceneRenderData source) { Sources.Add(source); }
        public void addSource(Scene scene, Quasar.Render.Sorters.SimpleSorter sorter) { Sources.Add(scene); }
        public void Clear() { Sources.Clear(); }
    }

    public class RenderProcess {
        public RenderProcess(RenderPass2D pass) { FinalRenderPass = pass; }
        public RenderProcess(RenderTarget2D target) { FinalRenderPass = new RenderPass2D(false) { RenderTarget = target }; }
        public RenderPass2D FinalRenderPass { get; protected set; }
        public void addSource(Scene scene) { FinalRenderPass.addSource(scene); }
    }

    public class BlurRenderProcess : RenderProcess {
        public BlurRenderProcess(RenderTarget2D source) : base(new RenderPass2D(false)) { }
        public QuasarShader Shader { get; set; }
        public float Blur { get; set; }
        public RenderTarget2D RenderTarget { get; private set; }
        public void SetRenderTarget(RenderTarget2D target, bool ownsTarget) { RenderTarget = target; }
    }

    public class SceneRenderData {
        public SceneRenderData(Scene scene) { }
        public bool ClearDepth { get; set; }
        public void SetRenderLayer(string layer) { }
        public void SetIgnoreLayer(string layer) { }
    }
}

namespace Quasar.Render.Passes {
    public class AntialiasRenderPass : RenderPass2D {
        public AntialiasRenderPass() : base(true) { }
        public AntialiasRenderPass(Vector2 size, int samples) : base(size) { }
    }
}

namespace Quasar.Render.Sorters {
    public class SimpleSorter {
        public static SimpleSorter Instance { get; } = new SimpleSorter();
    }
}
