// Stand-in for Farseer Physics (not served): the body and fixture factories the library calls.
using System.Collections.Generic;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Factories {
    public static class BodyFactory {
        public static Body CreateBody(World world) {
            return new Body(world);
        }
    }

    public static class FixtureFactory {
        public static Fixture CreateEdge(Vector2 start, Vector2 end, Body body) {
            return body.CreateFixture(new EdgeShape(start, end));
        }

        public static List<Fixture> CreateCompoundPolygon(List<Vertices> list, float density, Body body) {
            var fixtures = new List<Fixture>();
            foreach (Vertices v in list)
                fixtures.Add(body.CreateFixture(new PolygonShape(v, density)));
            return fixtures;
        }

        // A width x height box centred on offset, counter-clockwise.
        public static Fixture CreateRectangle(float width, float height, float density, Vector2 offset, Body body) {
            float x = width / 2, y = height / 2;
            var box = new Vertices { new Vector2(-x, -y), new Vector2(x, -y), new Vector2(x, y), new Vector2(-x, y) };
            for (int i = 0; i < box.Count; i++)
                box[i] += offset;
            return body.CreateFixture(new PolygonShape(box, density));
        }
    }
}
