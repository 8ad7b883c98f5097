// Stand-in for the Quasar engine (not served): meshes (Quasar.Meshes, .Generic, .Text, Quasar.Models, Quasar.Items._2D, Quasar.Textures).
// Meshes keep their state (texture, colours, alpha, offset, text) and draw nothing.
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Quasar.Global;
using Quasar.Meshes.Text;
using Quasar.Shaders;

namespace Quasar.Meshes {
    public class Mesh {
        public List<Quasar.Material> Materials { get; private set; } = new List<Quasar.Material>();
        public Quasar.Material FirstMaterial {
            get {
                if (Materials.Count == 0) Materials.Add(new Quasar.Material());
                return Materials[0];
            }
        }
        public QuasarShader Shader { get; set; }
        public Texture Texture { get; set; }
        public Vector3 Diffuse { get { return FirstMaterial.Diffuse; } set { FirstMaterial.Diffuse = value; } }
        public Vector3 Ambient { get { return FirstMaterial.Ambient; } set { FirstMaterial.Ambient = value; } }
        public float Alpha { get { return FirstMaterial.Alpha; } set { FirstMaterial.Alpha = value; } }
        public Vector2 Offset { get; set; }
        public bool Visible { get; set; } = true;
        public virtual Mesh Clone() {
            var m = (Mesh)MemberwiseClone();
            m.Materials = new List<Quasar.Material>();
            foreach (Quasar.Material mat in Materials) m.Materials.Add(mat.Clone());
            return m;
        }
    }

    public static class MeshManager {
        public static NamedStore<Mesh> Meshes { get; } = new NamedStore<Mesh>(n => new Mesh());
    }

    public class BorderedRectangle : Mesh {
        public BorderedRectangle(Texture2D texture, Vector2 size, float[] borders) { Texture = texture; Size = size; }
        public Vector2 Size { get; set; }
    }

    public class Sized2DRectangleMesh : Mesh {
        public Sized2DRectangleMesh(Vector2 size, Texture2D texture) { Size = size; Texture = texture; }
        public Sized2DRectangleMesh(Vector2 size, Vector3 color) { Size = size; Diffuse = color; }
        public Sized2DRectangleMesh(LayoutData layout, Texture2D texture) { Size = layout.Size; Offset = layout.Position; Texture = texture; }
        public bool UseXZCoords { get; set; }
        public Vector2 Size { get; set; }
        public void SetTile(int x, int y, int tilesPerRow) { }
    }

    public class RectangleListMesh : Mesh {
        public struct RectangleData {
            public Vector3 Position { get; set; }
            public Vector2 Size { get; set; }
        }
        public List<RectangleData> Rectangles { get; }
        public RectangleListMesh(int capacity) { Rectangles = new List<RectangleData>(capacity); }
        public void ClearRectangles() { Rectangles.Clear(); }
        public void AddRectangle(ref RectangleData data) { Rectangles.Add(data); }
        public void UpdateData() { }
    }

    public class RectangleList3DMesh : Mesh {
        public struct RectangleData {
            public Vector4 Diffuse { get; set; }
            public Vector3 Position { get; set; }
            public Quaternion Rotation { get; set; }
            public Vector2 Size { get; set; }
        }
        public List<RectangleData> Rectangles { get; }
        public RectangleList3DMesh(int capacity, Texture2D texture) { Rectangles = new List<RectangleData>(capacity); Texture = texture; }
        public void ClearRectangles() { Rectangles.Clear(); }
        public void AddRectangle(ref RectangleData data) { Rectangles.Add(data); }
        public void UpdateData() { }
    }
}

namespace Quasar.Meshes.Generic {
    public class UserVertexMesh<T> : Mesh where T : struct, IVertexType {
        protected T[] verticesBuffer;
        protected QuasarShader shader;
        public PrimitiveType PrimitiveType { get; set; }
        public int PrimitiveCount { get; set; }
        protected void initMesh(int maxVertices) { verticesBuffer = new T[maxVertices]; }
        public void PrepareRender() { }
        public T[] Vertices { get { return verticesBuffer; } }
    }
}

namespace Quasar.Meshes.Text {
    // A font by name (GameTemplate.TitleFont/StandardFont); only its line height is read by callers.
    public class TextFont {
        public class Info { public float LineHeight { get; set; } }
        public TextFont(string name, float lineHeight) { FontInfo = new Info { LineHeight = lineHeight }; }
        public Info FontInfo { get; }
    }

    public enum HorizontalAlignment { Left, Right, Center, LEFT = Left, RIGHT = Right, CENTERED = Center }
    public enum VerticalAlignment { Center, Bottom, CENTER = Center, DOWN = Bottom }

    public class TextDrawProperties {
        public float Scale = 1;
        public Vector2 Offset;
        public TextDrawProperties(HorizontalAlignment alignment) { }
        public TextDrawProperties(float scale, HorizontalAlignment alignment) { Scale = scale; }
        public TextDrawProperties(float scale, Vector2 offset, HorizontalAlignment alignment) { Scale = scale; Offset = offset; }
        public TextDrawProperties(Vector2 offset, HorizontalAlignment alignment) { Offset = offset; }
    }

    public class TextBoxDrawProperties {
        public TextBoxDrawProperties(HorizontalAlignment alignment, LayoutData layout, float scale, VerticalAlignment vertical) { }
        public TextBoxDrawProperties(HorizontalAlignment alignment, Vector2 size, float scale, VerticalAlignment vertical, Vector2 offset)
            : this(alignment, new LayoutData(offset, size), scale, vertical) { }
    }

    // Text kept in a StringBuilder (the game writes to it directly); Text reads/writes the same builder.
    public class TextMesh : Mesh {
        public StringBuilder StringBuilder { get; private set; }
        public float Scale { get; set; }
        public TextMesh(object font, TextDrawProperties properties) : this(font, properties, 64, false) { }
        public TextMesh(object font, TextDrawProperties properties, int capacity, bool dynamic) {
            Scale = properties == null ? 1 : properties.Scale;
            if (properties != null) Offset = properties.Offset;
            StringBuilder = new StringBuilder(capacity);
        }
        public string Text {
            get { return StringBuilder.ToString(); }
            set { StringBuilder.Clear().Append(value); }
        }
        public override Mesh Clone() {
            var m = (TextMesh)base.Clone();
            m.StringBuilder = new StringBuilder(Text);
            return m;
        }
    }

    public class TextBoxMesh : Mesh {
        public StringBuilder StringBuilder { get; private set; }
        public TextBoxMesh(object font, TextBoxDrawProperties properties, int capacity) : this(font, properties, capacity, false) { }
        public TextBoxMesh(object font, TextBoxDrawProperties properties, int capacity, bool dynamic) {
            StringBuilder = new StringBuilder(capacity);
        }
        public string Text {
            get { return StringBuilder.ToString(); }
            set { StringBuilder.Clear().Append(value); }
        }
        public override Mesh Clone() {
            var m = (TextBoxMesh)base.Clone();
            m.StringBuilder = new StringBuilder(Text);
            return m;
        }
    }
}

namespace Quasar.Models {
    public class XMesh : Quasar.Meshes.Mesh {
        public XMesh(string modelName) { }
    }
}

namespace Quasar.Items._2D {
    public class Rectangle : RenderItem {
        public Rectangle(Vector2 size, Vector3 color) : base(new Quasar.Meshes.Sized2DRectangleMesh(size, color)) { }
    }
}

namespace Quasar.Textures {
    public static class CubeTextureManager {
        public static NamedStore<TextureCube> Textures { get; } = new NamedStore<TextureCube>(n =>
            Engine.GraphicsDevice == null ? null : new TextureCube(Engine.GraphicsDevice, 1, false, SurfaceFormat.Color));
    }
}
