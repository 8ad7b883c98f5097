// Stand-in for Farseer Physics (not served): vertices, transforms and the polygon helpers the library calls.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common {
    public class Vertices : List<Vector2> {
        public Vertices() { }
        public Vertices(IEnumerable<Vector2> vertices) : base(vertices) { }

        // Shoelace formula: positive when counter-clockwise.
        public float GetSignedArea() {
            float area = 0;
            for (int i = 0; i < Count; i++) {
                Vector2 a = this[i], b = this[(i + 1) % Count];
                area += a.X * b.Y - b.X * a.Y;
            }
            return area / 2;
        }

        public Vector2 GetCentroid() {
            float area = GetSignedArea();
            if (Count == 0) return Vector2.Zero;
            if (area == 0) {
                Vector2 sum = Vector2.Zero;
                foreach (Vector2 v in this) sum += v;
                return sum / Count;
            }
            Vector2 c = Vector2.Zero;
            for (int i = 0; i < Count; i++) {
                Vector2 a = this[i], b = this[(i + 1) % Count];
                c += (a + b) * (a.X * b.Y - b.X * a.Y);
            }
            return c / (6 * area);
        }

        public void ForceCounterClockWise() {
            if (GetSignedArea() < 0) Reverse();
        }
    }

    public struct Transform {
        public Vector2 Position;
        public float Cos, Sin;

        public Transform(Vector2 position, float angle) {
            Position = position;
            Cos = MathF.Cos(angle);
            Sin = MathF.Sin(angle);
        }
    }

    public static class MathUtils {
        // Rotates v by the transform's angle, then moves it by its position.
        public static Vector2 Multiply(ref Transform t, ref Vector2 v) {
            return new Vector2(t.Cos * v.X - t.Sin * v.Y + t.Position.X, t.Sin * v.X + t.Cos * v.Y + t.Position.Y);
        }
    }

    public static class PolygonTools {
        public static Vertices CreateEllipse(float xRadius, float yRadius, int edges) {
            var vertices = new Vertices();
            for (int i = 0; i < edges; i++) {
                float angle = MathF.PI * 2 * i / edges;
                vertices.Add(new Vector2(xRadius * MathF.Cos(angle), yRadius * MathF.Sin(angle)));
            }
            return vertices;
        }
    }
}
