// Stand-in for the Quasar engine (not served): Quasar.Global (engine globals, content, clock, math, xml and layout helpers).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Quasar.ContentPipeline;

namespace Quasar.Global {
    /// <summary>
    /// Imitates Quasar's global helpers. Engine holds the graphics device, the screen sizes and a
    /// content manager created on first use, and QuasarContentManager builds assets instead of
    /// reading them. Timer moves forward only when Advance is called with a number of milliseconds.
    /// GameMath, XDocHelper, Layout2D and the extension methods do colour and angle arithmetic,
    /// attribute parsing and the splitting of rectangles into parts.
    /// </summary>
    public static class Engine {
        static QuasarContentManager content;
        public static GraphicsDevice GraphicsDevice { get; set; }
        public static object Game { get; set; }
        public static float GUIWidth = 1280, GUIHeight = 720;
        public static float AspectRatio { get { return BackBufferSize.X / BackBufferSize.Y; } }
        public static Vector2 BackBufferSize = new Vector2(1280, 720);
        public static ContentManager ContentManager {
            get { return content ?? (content = new QuasarContentManager()); }
        }
        public static string ContentRoot {
            get { return ContentManager.RootDirectory; }
            set { ContentManager.RootDirectory = value; }
        }
        internal static Texture2D BlankTexture() {
            if (GraphicsDevice == null) return null;
            var t = new Texture2D(GraphicsDevice, 1, 1);
            t.SetData(new[] { Microsoft.Xna.Framework.Color.White });
            return t;
        }
    }

    // Content manager: XmlSource from <root>/<name>.xml, Texture2D as blank 1x1, anything else a blank object.
    public class QuasarContentManager : ContentManager {
        public QuasarContentManager() : base(new GameServiceContainer(), Path.Combine(AppContext.BaseDirectory, "Content")) { }
        /// <summary>
        /// MonoGame's ContentManager.Load reads compiled .xnb files and caches each asset by name,
        /// so repeated loads return the same object. This override instead builds a new object on
        /// every call, except sounds, which come from SoundEffectManager's store. It reads
        /// XmlSource directly from a .xml file, and it returns a null texture while Engine has no
        /// GraphicsDevice.
        /// </summary>
        public override T Load<T>(string assetName) {
            object o;
            if (typeof(T) == typeof(XmlSource))
                o = new XmlSource(File.ReadAllText(Path.Combine(RootDirectory, assetName + ".xml")));
            else if (typeof(T) == typeof(Texture2D) || typeof(T) == typeof(Texture))
                o = Engine.BlankTexture();
            else if (typeof(T) == typeof(Microsoft.Xna.Framework.Audio.SoundEffect))
                o = SoundEffectManager.SoundEffects[assetName];
            else {
                // A type that cannot be created gives null here, whereas MonoGame throws a
                // ContentLoadException for an asset it cannot load.
                try { o = Activator.CreateInstance(typeof(T), true); } catch (Exception) { o = null; }
            }
            return (T)o;
        }
    }

    public class Timer {
        public static Timer DefaultTimer { get; } = new Timer();
        public long TotalTime { get; private set; }
        public long CurrentTotalTime { get { return TotalTime; } }
        public float TotalTimeSeconds { get { return TotalTime / 1000f; } }
        public float CurrentTotalTimeSeconds { get { return TotalTime / 1000f; } }
        public int LastInterval { get; private set; }
        public float LastIntervalSeconds { get { return LastInterval / 1000f; } }
        public void Advance(int milliseconds) {
            LastInterval = milliseconds;
            TotalTime += milliseconds;
        }
        public long TimeSince(long time) { return TotalTime - time; }
    }

    public static class GameMath {
        public static System.Random Random { get; } = new System.Random();

        public static Vector3 HSVtoRGB(Vector3 hsv) {
            float h = (hsv.X - (float)Math.Floor(hsv.X)) * 6, s = hsv.Y, v = hsv.Z;
            int i = (int)h % 6;
            float f = h - (int)h, p = v * (1 - s), q = v * (1 - s * f), t = v * (1 - s * (1 - f));
            switch (i) {
                case 0: return new Vector3(v, t, p);
                case 1: return new Vector3(q, v, p);
                case 2: return new Vector3(p, v, t);
                case 3: return new Vector3(p, q, v);
                case 4: return new Vector3(t, p, v);
                default: return new Vector3(v, p, q);
            }
        }
        public static Vector3 RGBToHSV(Vector3 rgb) {
            float max = Math.Max(rgb.X, Math.Max(rgb.Y, rgb.Z)), min = Math.Min(rgb.X, Math.Min(rgb.Y, rgb.Z)), d = max - min;
            float h = 0;
            if (d > 0) {
                if (max == rgb.X) h = ((rgb.Y - rgb.Z) / d) % 6;
                else if (max == rgb.Y) h = (rgb.Z - rgb.X) / d + 2;
                else h = (rgb.X - rgb.Y) / d + 4;
                h /= 6;
                if (h < 0) h += 1;
            }
            return new Vector3(h, max > 0 ? d / max : 0, max);
        }
        public static Vector3 RGBToVector(int r, int g, int b) { return new Vector3(r / 255f, g / 255f, b / 255f); }
        public static Vector2 VectorFromAngle(float angle) { return VectorFromAngle(angle, 1); }
        public static Vector2 VectorFromAngle(float angle, float length) {
            return new Vector2((float)Math.Cos(angle) * length, (float)Math.Sin(angle) * length);
        }
        public static float VectorAngle(Vector2 v) { return (float)Math.Atan2(v.Y, v.X); }
        public static float VectorAngle(ref Vector2 v) { return (float)Math.Atan2(v.Y, v.X); }
        public static float AngleDifferenceRadians(float a, float b) {
            float d = (a - b) % MathHelper.TwoPi;
            if (d > MathHelper.Pi) d -= MathHelper.TwoPi;
            if (d < -MathHelper.Pi) d += MathHelper.TwoPi;
            return d;
        }
        public static float Damping(float current, float target, float factor) { return target + (current - target) * factor; }
        public static Vector3 Damping(Vector3 current, Vector3 target, float factor) { return target + (current - target) * factor; }
        public static float Approximate(float current, float target, float step) {
            return current < target ? Math.Min(current + step, target) : Math.Max(current - step, target);
        }
        public static Vector3 Approximate(Vector3 current, Vector3 target, float step) {
            Vector3 d = target - current;
            float l = d.Length();
            return l <= step ? target : current + d / l * step;
        }
        public static float Interpolate(float a, float b, float t) { return a + (b - a) * t; }
        public static float Clamp(float min, float max, float value) { return Math.Max(min, Math.Min(max, value)); }
        public static float Saturate(float value) { return Clamp(0, 1, value); }
        public static bool Between(float a, float b, float x) { return x >= a && x <= b; }
        public static void OrdinalFor(int n, StringBuilder sb) { OrdinalFor(n, sb, false); }
        public static void OrdinalFor(int n, StringBuilder sb, bool upper) {
            string s = (n % 100 >= 11 && n % 100 <= 13) ? "th" : (n % 10 == 1 ? "st" : n % 10 == 2 ? "nd" : n % 10 == 3 ? "rd" : "th");
            sb.Append(upper ? s.ToUpperInvariant() : s);
        }
        public static string LongToString(long value, string format) { return value.ToString(format, CultureInfo.InvariantCulture); }
        public static int ParseInt(string s) { return int.Parse(s, CultureInfo.InvariantCulture); }
        public static long ParseLong(string s) { return long.Parse(s, CultureInfo.InvariantCulture); }
    }

    public static class XDocHelper {
        public static string GetAttribute(XElement xe, string name) { return GetAttribute(xe, name, null); }
        public static string GetAttribute(XElement xe, string name, string defaultValue) {
            XAttribute a = xe.Attribute(name);
            return a == null ? defaultValue : a.Value;
        }
        public static float ParseFloatAttribute(XElement xe, string name) {
            return float.Parse(GetAttribute(xe, name), CultureInfo.InvariantCulture);
        }
        static Vector2 ParseVector2(string s) {
            string[] p = s.Split(',');
            return new Vector2(float.Parse(p[0], CultureInfo.InvariantCulture), float.Parse(p[1], CultureInfo.InvariantCulture));
        }
        public static Vector2 ParseVector2Attribute(XElement xe, string name) { return ParseVector2(GetAttribute(xe, name)); }
        public static List<Vector2> ParseVector2ListAttribute(XElement xe, string name) {
            var list = new List<Vector2>();
            foreach (string s in GetAttribute(xe, name, "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                list.Add(ParseVector2(s));
            return list;
        }
    }

    public struct LayoutData {
        public Vector2 Position, Size;
        public LayoutData(Vector2 position, Vector2 size) { Position = position; Size = size; }
    }

    public static class Layout2D {
        public static void InsideBorderLayout(LayoutData layout, float border, out LayoutData inside) {
            inside = new LayoutData(layout.Position + new Vector2(border), layout.Size - new Vector2(2 * border));
        }
        public static void HorizontalFixedFloatLayout(LayoutData layout, float fixedWidth, float gap, out LayoutData fixedPart, out LayoutData rest) {
            fixedPart = new LayoutData(layout.Position, new Vector2(fixedWidth, layout.Size.Y));
            rest = new LayoutData(layout.Position + new Vector2(fixedWidth + gap, 0), new Vector2(layout.Size.X - fixedWidth - gap, layout.Size.Y));
        }
        public static void KeepAspectRatio(LayoutData layout, float ratio, out LayoutData result) {
            Vector2 s = layout.Size.X / layout.Size.Y > ratio ? new Vector2(layout.Size.Y * ratio, layout.Size.Y) : new Vector2(layout.Size.X, layout.Size.X / ratio);
            result = new LayoutData(layout.Position + (layout.Size - s) / 2, s);
        }
        public static void VerticalRelativeSizeLayout(LayoutData layout, float relative, float gap, out LayoutData top, out LayoutData bottom) {
            float h = (layout.Size.Y - gap) * relative;
            top = new LayoutData(layout.Position, new Vector2(layout.Size.X, h));
            bottom = new LayoutData(layout.Position + new Vector2(0, h + gap), new Vector2(layout.Size.X, layout.Size.Y - h - gap));
        }
        public static void VerticalFloatFixedLayout(LayoutData layout, float fixedHeight, float gap, out LayoutData floatPart, out LayoutData fixedPart) {
            float h = layout.Size.Y - fixedHeight - gap;
            floatPart = new LayoutData(layout.Position, new Vector2(layout.Size.X, h));
            fixedPart = new LayoutData(layout.Position + new Vector2(0, h + gap), new Vector2(layout.Size.X, fixedHeight));
        }
        public static void GridLayout(LayoutData layout, int cols, int rows, float gap, int index, out LayoutData cell) {
            Vector2 s = new Vector2((layout.Size.X - gap * (cols - 1)) / cols, (layout.Size.Y - gap * (rows - 1)) / rows);
            cell = new LayoutData(layout.Position + new Vector2((index % cols) * (s.X + gap), (index / cols) * (s.Y + gap)), s);
        }
    }

    public enum AppendNumberOptions { ForceZeroDigits }

    public struct Int2 {
        public int X, Y;
        public Int2(int x, int y) { X = x; Y = y; }
        public static readonly Int2 Zero = new Int2(0, 0);
    }

    public static class GlobalExtensions {
        public static StringBuilder AppendNumber(this StringBuilder sb, int n) { return sb.Append(n.ToString(CultureInfo.InvariantCulture)); }
        public static StringBuilder AppendNumber(this StringBuilder sb, long n) { return sb.Append(n.ToString(CultureInfo.InvariantCulture)); }
        public static StringBuilder AppendNumber(this StringBuilder sb, long n, AppendNumberOptions options) { return sb.AppendNumber(n); }
        public static Vector3 ToVector3(this Vector4 v) { return new Vector3(v.X, v.Y, v.Z); }
        public static float NextFloat(this System.Random r, float min, float max) { return min + (float)r.NextDouble() * (max - min); }
        public static bool NextBool(this System.Random r) { return r.Next(2) == 0; }
    }
}

namespace Quasar.Global.Vertex {
    public struct VertexPositionColor : IVertexType {
        public Vector3 Position;
        public Microsoft.Xna.Framework.Color Color;
        public VertexPositionColor(Vector3 position, Microsoft.Xna.Framework.Color color) { Position = position; Color = color; }
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Color, VertexElementUsage.Color, 0));
        VertexDeclaration IVertexType.VertexDeclaration { get { return VertexDeclaration; } }
    }
}
