// Stand-in for Farseer Physics (not served): convex partition of a simple polygon, by ear clipping
// (a convex polygon stays one piece, any other becomes triangles).
using System.Collections.Generic;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common.Decomposition {
    public static class BayazitDecomposer {
        /// <summary>
        /// Unlike Farseer's Bayazit decomposer, which cuts a concave outline along diagonals into
        /// convex pieces of several vertices, this stub gives back either the whole convex outline
        /// or only triangles.
        /// </summary>
        public static List<Vertices> ConvexPartition(Vertices vertices) {
            var poly = new Vertices(vertices);
            poly.ForceCounterClockWise();
            var pieces = new List<Vertices>();
            if (IsConvex(poly)) {
                pieces.Add(poly);
                return pieces;
            }
            var idx = new List<int>();
            for (int i = 0; i < poly.Count; i++) idx.Add(i);
            while (idx.Count > 3) {
                bool clipped = false;
                for (int i = 0; i < idx.Count && !clipped; i++) {
                    Vector2 a = poly[idx[(i + idx.Count - 1) % idx.Count]], b = poly[idx[i]], c = poly[idx[(i + 1) % idx.Count]];
                    float turn = Cross(b - a, c - b);
                    if (turn == 0) {
                        idx.RemoveAt(i);
                        clipped = true;
                    } else if (turn > 0 && !ContainsOther(poly, idx, a, b, c)) {
                        pieces.Add(new Vertices { a, b, c });
                        idx.RemoveAt(i);
                        clipped = true;
                    }
                }
                if (!clipped) break;
            }
            if (idx.Count == 3) {
                var last = new Vertices { poly[idx[0]], poly[idx[1]], poly[idx[2]] };
                if (last.GetSignedArea() > 0) pieces.Add(last);
            }
            return pieces;
        }

        private static float Cross(Vector2 u, Vector2 v) {
            return u.X * v.Y - u.Y * v.X;
        }

        private static bool IsConvex(Vertices p) {
            for (int i = 0; i < p.Count; i++)
                if (Cross(p[(i + 1) % p.Count] - p[i], p[(i + 2) % p.Count] - p[(i + 1) % p.Count]) < 0) return false;
            return true;
        }

        // Whether a remaining vertex other than the ear's own lies inside or on the triangle a, b, c.
        private static bool ContainsOther(Vertices poly, List<int> idx, Vector2 a, Vector2 b, Vector2 c) {
            for (int j = 0; j < idx.Count; j++) {
                Vector2 p = poly[idx[j]];
                if (p == a || p == b || p == c) continue;
                if (Cross(b - a, p - a) >= 0 && Cross(c - b, p - b) >= 0 && Cross(a - c, p - c) >= 0) return true;
            }
            return false;
        }
    }
}
