// Stand-in for Farseer Physics (not served): bodies and fixtures of a world, as the library calls them.
using System.Collections.Generic;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics {
    public class World {
        public List<Body> BodyList = new List<Body>();
    }

    public class Body {
        public World World;
        public object UserData;
        public bool Enabled = true;
        public Vector2 Position;
        public float Rotation;
        public List<Fixture> FixtureList = new List<Fixture>();

        public Body(World world) {
            World = world;
            world.BodyList.Add(this);
        }

        public void GetTransform(out Transform transform) {
            transform = new Transform(Position, Rotation);
        }

        /// <summary>
        /// The fixture keeps the caller's shape object itself, whereas Farseer's Fixture stores its
        /// own clone of the shape.
        /// </summary>
        public Fixture CreateFixture(Shape shape) {
            var fixture = new Fixture(this, shape);
            FixtureList.Add(fixture);
            return fixture;
        }
    }

    public class Fixture {
        public Body Body;
        public Shape Shape;
        public ShapeType ShapeType { get { return Shape.ShapeType; } }

        public Fixture(Body body, Shape shape) {
            Body = body;
            Shape = shape;
        }
    }
}
