// Stand-in for the Quasar engine (not served): root namespace Quasar (scene graph, items, scenes, materials, textures, sound lookup).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Quasar.Elements;
using Quasar.Global;
using Quasar.Meshes;
using Quasar.Meshes.Text;

namespace Quasar {
    // Position/rotation/scale of an element (not named Transform: Farseer's Transform is used next to `using Quasar;`).
    public class ElementTransform {
        /// <summary>
        /// Imitates Quasar's scene classes as a parent-child tree of elements. A Scene calls Update
        /// and CollectText on its elements, and each element passes the call on to its children.
        /// RenderItems report their visible text meshes and icon rows as lines of text. Material
        /// keeps texture and parameter lists that grow on demand. The texture and sound stores
        /// create a blank object the first time a name is looked up and keep it for later lookups.
        /// </summary>
        internal Element Owner;
        public Vector3 Translation;
        public Quaternion Rotation = Quaternion.Identity;
        public Vector3 Scale = Vector3.One;
        public Matrix Matrix { get; set; } = Matrix.Identity;
        public Vector3 WorldTranslation {
            get {
                Element p = Owner == null ? null : Owner.Parent;
                return p == null ? Translation : p.Transform.WorldTranslation + Translation;
            }
        }
    }

    // Name-indexed store handing out blank objects on first use.
    public class NamedStore<T> {
        readonly Dictionary<string, T> items = new Dictionary<string, T>();
        readonly Func<string, T> create;
        public NamedStore(Func<string, T> create) { this.create = create; }
        public T this[string name] {
            get {
                T t;
                if (!items.TryGetValue(name, out t) || t == null) {
                    t = create(name);
                    if (t != null) items[name] = t;
                }
                return t;
            }
            set { items[name] = value; }
        }
    }

    public class Element : IDisposable {
        public ElementTransform transform;
        readonly List<Element> children = new List<Element>();
        public Element() { transform = new ElementTransform { Owner = this }; }
        public ElementTransform Transform { get { return transform; } }
        public Element Parent { get; private set; }
        public string Layer { get; private set; }
        public bool Active { get; set; } = true;
        public void addChild(Element e) {
            if (e.Parent != null) e.Parent.removeChild(e);
            e.Parent = this;
            children.Add(e);
        }
        public void removeChild(Element e) {
            if (children.Remove(e)) e.Parent = null;
        }
        public void setLayer(string layer) { Layer = layer; }
        public void Update() {
            if (!Active) return;
            DoUpdate();
            foreach (Element c in children.ToArray()) c.Update();
        }
        protected virtual void DoUpdate() { }
        public virtual void CollectText(List<string> lines) {
            foreach (Element c in children.ToArray()) c.CollectText(lines);
        }
        public virtual void Dispose() { }
    }

    public class RenderItem : Element {
        readonly List<Mesh> meshes = new List<Mesh>();
        readonly List<object> behaviors = new List<object>();
        public RenderItem() { }
        public RenderItem(Mesh mesh) { addMesh(mesh); }
        public void addMesh(Mesh mesh) { meshes.Add(mesh); }
        public void addBehavior(object behavior) { behaviors.Add(behavior); }
        public Mesh Mesh { get { return meshes.Count > 0 ? meshes[0] : null; } }
        public bool Visible { get; set; } = true;
        public float Alpha { get; set; } = 1;
        public Vector3 Diffuse { get; set; } = Vector3.One;
        public Vector3 Ambient { get; set; }
        // Text screen: the non-empty text of the visible text meshes, one line each, then the children; a row of
        // icons (RectangleListMesh, e.g. the HUD hearts) shows as its texture's name and count ("Heart x3").
        public override void CollectText(List<string> lines) {
            if (!Visible || Alpha <= 0.01f) return;
            foreach (Mesh m in meshes) {
                if (!m.Visible || m.Alpha <= 0.01f) continue;
                string s = m is TextMesh ? ((TextMesh)m).Text : m is TextBoxMesh ? ((TextBoxMesh)m).Text : null;
                RectangleListMesh r = m as RectangleListMesh;
                if (r != null && r.Rectangles.Count > 0 && r.Texture != null) s = r.Texture.Name + " x" + r.Rectangles.Count;
                if (!string.IsNullOrWhiteSpace(s)) lines.Add(s);
            }
            base.CollectText(lines);
        }
    }

    public class Scene : IDisposable {
        readonly List<Element> elements = new List<Element>();
        readonly List<Light> lights = new List<Light>();
        public Scene() { }
        public Quasar.Elements.Camera Camera { get; set; }
        public bool Enabled { get; set; } = true;
        public void Add(Element e) { if (e != null) elements.Add(e); }
        public void Remove(Element e) { elements.Remove(e); }
        public void addLight(Light light) { lights.Add(light); }
        public virtual void Update() {
            if (!Enabled) return;
            if (Camera != null && !elements.Contains(Camera)) Camera.Update();
            foreach (Element e in elements.ToArray()) e.Update();
        }
        public virtual void Render() { }
        public virtual void CollectText(List<string> lines) {
            if (!Enabled) return;
            foreach (Element e in elements.ToArray()) e.CollectText(lines);
        }
        // The scene's elements go with it.
        public virtual void Dispose() { foreach (Element e in elements.ToArray()) e.Dispose(); }
    }

    public class Material {
        public enum Priority { Surface, SemiTransparent }
        List<float> floats = new List<float>();
        List<Vector4> vectors = new List<Vector4>();
        public Material() { }
        public Priority RenderPriority { get; set; } = Priority.Surface;
        public bool ForcedAlpha { get; private set; }
        public void SetForcedAlpha(bool forced) { ForcedAlpha = forced; }
        public List<Texture2D> Textures { get; private set; } = new List<Texture2D>();
        public void SetTexture(int index, Texture2D texture) {
            while (Textures.Count <= index) Textures.Add(null);
            Textures[index] = texture;
        }
        public void AddFloatParameter(float value) { floats.Add(value); }
        public void SetFloatParameter(int index, float value) {
            while (floats.Count <= index) floats.Add(0);
            floats[index] = value;
        }
        public float GetFloatParameter(int index) { return index < floats.Count ? floats[index] : 0; }
        public void AddVector4Parameter(Vector4 value) { vectors.Add(value); }
        public void SetVector4Parameter(int index, Vector4 value) {
            while (vectors.Count <= index) vectors.Add(Vector4.Zero);
            vectors[index] = value;
        }
        public Vector4 GetVector4Parameter(int index) { return index < vectors.Count ? vectors[index] : Vector4.Zero; }
        public Vector3 Diffuse { get; set; } = Vector3.One;
        public Vector3 Specular { get; set; }
        public float Shininess { get; set; }
        public Vector3 Ambient { get; set; }
        public float Alpha { get; set; } = 1;
        public Material Clone() {
            var m = (Material)MemberwiseClone();
            m.floats = new List<float>(floats); m.vectors = new List<Vector4>(vectors); m.Textures = new List<Texture2D>(Textures);
            return m;
        }
    }

    public static class TextureManager {
        public static NamedStore<Texture2D> Textures { get; } = new NamedStore<Texture2D>(n => { Texture2D t = Engine.BlankTexture(); if (t != null) t.Name = n; return t; });
        public static Texture2D LoadTexture(string name) { return Textures[name]; }
    }

    // Sound effects by name: blank placeholders, never played (built without touching an audio device).
    public static class SoundEffectManager {
        public static NamedStore<SoundEffect> SoundEffects { get; } = new NamedStore<SoundEffect>(n => Blank());
        static SoundEffect Blank() {
            var s = (SoundEffect)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(SoundEffect));
            GC.SuppressFinalize(s);
            return s;
        }
    }

    public class GroupedAudio : IDisposable {
        public List<SoundEffect> Sounds { get; } = new List<SoundEffect>();
        public bool AllowRepetition { get; set; } = true;
        public int StartCount { get; private set; }
        public void AddAudio(SoundEffect sound) { Sounds.Add(sound); }
        public void Start() { StartCount++; }
        public void Dispose() { }
    }
}
