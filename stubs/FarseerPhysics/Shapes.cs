// Stand-in for Farseer Physics (not served): the collision shapes the library creates and draws.
using System;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision.Shapes {
    public enum ShapeType { Circle, Edge, Polygon, Loop }

    public abstract class Shape {
        public ShapeType ShapeType { get; protected set; }
        public float Density;
        // Filled by ComputeProperties: area, centroid and mass (density * area).
        public float Area, Mass;
        public Vector2 Centroid;

        public abstract void ComputeProperties();
    }

    public class CircleShape : Shape {
        public float Radius;
        public Vector2 Position;

        public CircleShape(float radius, float density) {
            ShapeType = ShapeType.Circle;
            Radius = radius;
            Density = density;
            ComputeProperties();
        }

        public override void ComputeProperties() {
            Area = MathF.PI * Radius * Radius;
            Centroid = Position;
            Mass = Density * Area;
        }
    }

    public class EdgeShape : Shape {
        public Vector2 Vertex0, Vertex1, Vertex2, Vertex3;
        public bool HasVertex0, HasVertex3;

        public EdgeShape(Vector2 start, Vector2 end) {
            ShapeType = ShapeType.Edge;
            Vertex1 = start;
            Vertex2 = end;
            ComputeProperties();
        }

        public override void ComputeProperties() {
            Area = Mass = 0;
            Centroid = (Vertex1 + Vertex2) / 2;
        }
    }

    public class PolygonShape : Shape {
        public Vertices Vertices;

        public PolygonShape(Vertices vertices, float density) {
            ShapeType = ShapeType.Polygon;
            // The vertices are copied without the library's checks. Farseer's PolygonShape asserts
            // a count between 3 and Settings.MaxPolygonVertices and computes edge normals; this
            // stub does neither.
            Vertices = new Vertices(vertices);
            Density = density;
            ComputeProperties();
        }

        public override void ComputeProperties() {
            Area = Math.Abs(Vertices.GetSignedArea());
            Centroid = Vertices.GetCentroid();
            Mass = Density * Area;
        }
    }

    public class LoopShape : Shape {
        public Vertices Vertices;

        public LoopShape(Vertices vertices) {
            ShapeType = ShapeType.Loop;
            Vertices = new Vertices(vertices);
            ComputeProperties();
        }

        public override void ComputeProperties() {
            Area = Mass = 0;
            Centroid = Vertices.GetCentroid();
        }
    }
}
