/*
 * Draws every fixture in a Farseer world as coloured line segments for debugging. DebugFarseer is
 * a render item that owns one DebugFarseerMesh and asks it to rebuild its vertices on every
 * update. The mesh walks bodies and fixtures, maps local points to world space with each body's
 * transform, and passes them through a configurable 2D-to-3D mapping. Its fixed 4096-vertex buffer
 * caps output at 2048 lines, and a null world draws nothing.
 */
using System;
using FarseerPhysics.Dynamics;
using Quasar;
using Quasar.Meshes.Generic;
using Quasar.Shaders;
using FarseerPhysics.Common;
using FarseerPhysics.Collision.Shapes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Quasar.Global;
using Quasar.Particles.Emitters;
using Quasar.Meshes;
using VertexPositionColor = Quasar.Global.Vertex.VertexPositionColor;

namespace Quasar.FarseerGameUtils.Items {   
    /// <summary>
    /// Both constructors register the mesh via addMesh, and the World setter forwards to the mesh
    /// so the drawn world can be swapped or cleared.
    /// </summary>
    public class DebugFarseer : RenderItem {
        private DebugFarseerMesh debug;
        public DebugFarseer(World world) {
            debug = new DebugFarseerMesh(world);
            addMesh(debug);
        }
        public World World {
            set {
                debug.World = value;
            }
        }
        public DebugFarseer(World world, Func<Vector2, Vector3> transformOp) {
            debug = new DebugFarseerMesh(world, transformOp);
            addMesh(debug);
        }
          
        /// <summary>
        /// The line list is regenerated before each base update, so it follows bodies as they move.
        /// </summary>
        protected override void DoUpdate() {
            debug.updateMesh();
            base.DoUpdate();
        }
    }
    public class DebugFarseerMesh : UserVertexMesh<VertexPositionColor> {
        private World world;

        /// <summary>
        /// Maps each world-space physics point to a render position; by default it keeps x and y
        /// and sets z to 0.
        /// </summary>
        private Func<Vector2, Vector3> transformOp;
        private static Vector3 StandardTransform(Vector2 v) {
            return new Vector3(v, 0);
        }
        public DebugFarseerMesh(World world)
            : this(world, StandardTransform) { }
        public World World {
            set {
                world = value;
            }
        }
        public DebugFarseerMesh(World world, Func<Vector2, Vector3> transformOp) {
            this.transformOp = transformOp;
            this.world = world;
            
            // Vertices are consumed in pairs, with each pair written below forming one independent
            // line.
            PrimitiveType = PrimitiveType.LineList;
            
            Materials.Add(new Material());
            FirstMaterial.SetForcedAlpha(true);
            FirstMaterial.RenderPriority = Material.Priority.Surface;

            shader = ShaderManager.Shaders["VertexColor"];
            
            // The buffer holds 4096 vertices, the same limit the loops in updateMesh check
            // against.
            initMesh(4096);
        }
        public void updateMesh() {
            // With no world, zero primitives are submitted so no stale lines remain visible.
            if (world == null) {
                PrimitiveCount = 0;
                PrepareRender();
                return;
            }
            int index = 0;
            int total = world.BodyList.Count;
            // n counts processed bodies, and n/total becomes the hue component, spreading bodies
            // around the colour wheel; with four bodies, the third gets 2/4 = 0.5.
            int n = 0;
            foreach (Body b in world.BodyList) {
                Transform t;
                // The body transform turns each fixture's local vertices into world coordinates.
                b.GetTransform(out t);
                foreach (Fixture f in b.FixtureList) {
                    switch (f.ShapeType) {
                        case ShapeType.Polygon:
                            PolygonShape shape = f.Shape as PolygonShape;
                            // Inside the switch, continue moves on to the next fixture, so a
                            // degenerate polygon draws nothing.
                            if (shape.Vertices.Count <= 1) continue;
                            for (int i = 0; i < shape.Vertices.Count; i++) {
                                Vector2 v1 = shape.Vertices[i];
                                v1 = MathUtils.Multiply(ref t, ref v1);
                                // The modulo closes the outline: for a triangle, the last segment
                                // runs from vertex 2 back to vertex 0.
                                Vector2 v2 = shape.Vertices[(i + 1) % shape.Vertices.Count];
                                v2 = MathUtils.Multiply(ref t, ref v2);
                                // Disabled bodies get half saturation, half value and half alpha,
                                // so they look faded next to enabled ones.
                                Vector4 color =
                                    new Vector4(
                                        GameMath.HSVtoRGB(new Vector3((float) n/total,
                                            f.Body.Enabled ? 1 : 0.5f, f.Body.Enabled ? 1 : 0.5f)),
                                        f.Body.Enabled ? 1 : 0.5f);
                                verticesBuffer[index] = new VertexPositionColor(transformOp(v1), new Color(color));
                                verticesBuffer[index + 1] = new VertexPositionColor(transformOp(v2), new Color(color));
                                index += 2;
                                // Writing stops as soon as the buffer is full, so no index goes
                                // past 4096.
                                if (index >= 4096)
                                    break;
                            }
                            break;
                        case ShapeType.Circle:
                            CircleShape circle = f.Shape as CircleShape;
                            // Sixteen steps of PI/8 make a full turn, approximating the circle
                            // with 16 segments around the body's transform origin.
                            for (int i = 0; i < 16; i++) {
                                Vector2 v1 = GameMath.VectorFromAngle((float) Math.PI/8*i, circle.Radius);
                                v1 = MathUtils.Multiply(ref t, ref v1);
                                Vector2 v2 = GameMath.VectorFromAngle((float) Math.PI/8*(i + 1), circle.Radius);
                                v2 = MathUtils.Multiply(ref t, ref v2);

                                Vector4 color =
                                    new Vector4(
                                        GameMath.HSVtoRGB(new Vector3((float) n/total,
                                            f.Body.Enabled ? 1 : 0.5f, f.Body.Enabled ? 1 : 0.5f)),
                                        f.Body.Enabled ? 1 : 0.5f);
                                verticesBuffer[index] = new VertexPositionColor(transformOp(v1), new Color(color));
                                verticesBuffer[index + 1] = new VertexPositionColor(transformOp(v2), new Color(color));
                                index += 2;
                                if (index >= 4096)
                                    break;
                            }
                            break;
                        case ShapeType.Edge:

                            // An edge fixture contributes a single line between its two main
                            // vertices.
                            EdgeShape edge = f.Shape as EdgeShape;
                            Vector2 e1 = edge.Vertex1;
                            e1 = MathUtils.Multiply(ref t, ref e1);
                            Vector2 e2 = edge.Vertex2;
                            e2 = MathUtils.Multiply(ref t, ref e2);

                            Vector4 ecolor =
                                new Vector4(
                                    GameMath.HSVtoRGB(new Vector3((float) n/total,
                                        f.Body.Enabled ? 1 : 0.5f, f.Body.Enabled ? 1 : 0.5f)),
                                    f.Body.Enabled ? 1 : 0.5f);
                            verticesBuffer[index] = new VertexPositionColor(transformOp(e1), new Color(ecolor));
                            verticesBuffer[index + 1] = new VertexPositionColor(transformOp(e2), new Color(ecolor));
                            index += 2;
                            if (index >= 4096)
                                break;
                            break;
                        case ShapeType.Loop:
                            LoopShape shapel = f.Shape as LoopShape;
                            if (shapel.Vertices.Count <= 1) continue;
                            for (int i = 0; i < shapel.Vertices.Count; i++) {
                                Vector2 v1 = shapel.Vertices[i];
                                v1 = MathUtils.Multiply(ref t, ref v1);
                                Vector2 v2 = shapel.Vertices[(i + 1) % shapel.Vertices.Count];
                                v2 = MathUtils.Multiply(ref t, ref v2);
                                Vector4 color =
                                    new Vector4(
                                        GameMath.HSVtoRGB(new Vector3((float) n/total,
                                            f.Body.Enabled ? 1 : 0.5f, f.Body.Enabled ? 1 : 0.5f)),
                                        f.Body.Enabled ? 1 : 0.5f);
                                verticesBuffer[index] = new VertexPositionColor(transformOp(v1), new Color(color));
                                verticesBuffer[index + 1] = new VertexPositionColor(transformOp(v2), new Color(color));
                                index += 2;
                                if (index >= 4096)
                                    break;
                            }
                            break;
                    }
                    // The full-buffer check is repeated at the fixture and body levels so that the
                    // inner break stops all of the loops.
                    if (index >= 4096)
                        break;
                }
                if (index >= 4096)
                    break;
                // n only advances after a body's fixtures have all been drawn, so every fixture of
                // a body shares one colour.
                n++;
            }
            // Each line uses two vertices, so the number of written vertices divided by two gives
            // the line count.
            PrimitiveCount = index/2;
            PrepareRender();
        }
    }
}
