using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using Quasar.FarseerGameUtils.Items;
using Quasar.GameUtils.Farseer;
using Quasar.Global;
using Xunit;

// The library Quasar.FarseerGameUtils: PhysicsSceneLoader (scene file -> bodies) and DebugFarseer (world -> line mesh).
public class FarseerGameUtilsTests {
    /// <summary>
    /// Scene files live in a Content folder next to the test binaries, and LoadXml writes its
    /// temporary files there too.
    /// </summary>
    static readonly string Root = Path.Combine(AppContext.BaseDirectory, "Content");

    /// <summary>
    /// Sets the content root before every load, so each test finds its files under Root whatever
    /// order the tests run in.
    /// </summary>
    static List<Body> Load(string name, World world) {
        Engine.ContentRoot = Root;
        return PhysicsSceneLoader.LoadPhysicsScene(name, world);
    }

    /// <summary>
    /// Wraps the elements in a &lt;Scene&gt; root and uses a fresh Guid name per call, so tests
    /// never share a file. The finally deletes the file even when loading throws, as the
    /// unreadable-file cases do.
    /// </summary>
    static List<Body> LoadXml(string elements) {
        string name = "scene-" + Guid.NewGuid().ToString("N");
        File.WriteAllText(Path.Combine(Root, name + ".xml"), "<Scene>" + elements + "</Scene>");
        try { return Load(name, new World()); } finally { File.Delete(Path.Combine(Root, name + ".xml")); }
    }

    /// <summary>
    /// Shoelace formula, signed: positive for counter-clockwise points. Example: 0,0 2,0 2,2 0,2
    /// gives (0 + 4 + 4 + 0) / 2 = 4.
    /// </summary>
    static float Area(IList<Vector2> p) {
        float a = 0;
        for (int i = 0; i < p.Count; i++) a += p[i].X * p[(i + 1) % p.Count].Y - p[(i + 1) % p.Count].X * p[i].Y;
        return a / 2;
    }

    /// <summary>
    /// By default op maps (x, y) to (x, y, 0).
    /// </summary>
    static DebugFarseerMesh Draw(World world, Func<Vector2, Vector3> op = null) {
        var mesh = new DebugFarseerMesh(world, op ?? (v => new Vector3(v, 0)));
        mesh.updateMesh();
        return mesh;
    }

    [Fact]
    public void LoadsEveryElementOfASceneFileIntoABody() {
        var world = new World();
        var bodies = Load("PhysicsScene", world);
        // Bodies come back in file order, with each element's name as UserData.
        Assert.Equal(new object[] { "Ground", "Rock", "Crate", "Ball" }, bodies.Select(b => b.UserData));
        Assert.Equal(world.BodyList, bodies);
        Assert.Equal(new[] { ShapeType.Edge, ShapeType.Edge, ShapeType.Edge }, bodies[0].FixtureList.Select(f => f.ShapeType));
        Assert.True(bodies[1].FixtureList.Count > 1);
        Assert.All(bodies.Skip(1).SelectMany(b => b.FixtureList), f => Assert.Equal(ShapeType.Polygon, f.ShapeType));
        Assert.Single(bodies[2].FixtureList);
        Assert.Single(bodies[3].FixtureList);
    }

    [Fact]
    public void DebugFarseerDrawsEveryOutlineOfTheWorld() {
        var world = new World();
        var bodies = Load("PhysicsScene", world);
        var item = new DebugFarseer(world);
        item.Update();
        int rockLines = bodies[1].FixtureList.Sum(f => ((PolygonShape)f.Shape).Vertices.Count);
        // 3 ground edges, one line per vertex of each rock piece, 4 for the crate box and 12 for
        // the ball's 12-gon.
        Assert.Equal(3 + rockLines + 4 + 12, ((DebugFarseerMesh)item.Mesh).PrimitiveCount);
    }

    /// <summary>
    /// Points are taken in pairs, one edge per pair. An odd count gives no edges at all, not just
    /// the pairs that fit.
    /// </summary>
    [Theory]
    [InlineData("0,0 1,0 2,0", 0)]
    [InlineData("0,0 1,0 1,0 2,1 2,1 3,1", 3)]
    public void LineListGetsEdgesOnlyForAnEvenPointCount(string points, int edges) {
        var body = Assert.Single(LoadXml("<Line name='l' points='" + points + "' />"));
        Assert.Equal(edges, body.FixtureList.Count);
    }

    [Fact]
    public void ChainedEdgesKnowTheirNeighboursOuterVertices() {
        var e = LoadXml("<Line name='l' points='0,0 1,0 1,0 2,1 2,1 3,1' />")[0].FixtureList.Select(f => (EdgeShape)f.Shape).ToList();
        Assert.Equal((new Vector2(1, 0), new Vector2(2, 1)), (e[1].Vertex1, e[1].Vertex2));
        Assert.Equal((false, true, new Vector2(2, 1)), (e[0].HasVertex0, e[0].HasVertex3, e[0].Vertex3));
        Assert.Equal((true, true, new Vector2(0, 0), new Vector2(3, 1)), (e[1].HasVertex0, e[1].HasVertex3, e[1].Vertex0, e[1].Vertex3));
        Assert.Equal((true, false, new Vector2(1, 0)), (e[2].HasVertex0, e[2].HasVertex3, e[2].Vertex0));
    }

    [Theory]
    [InlineData(" isTrigger='True'", 0)]
    [InlineData(" isTrigger='False'", 1)]
    [InlineData("", 1)]
    public void TriggerElementMakesNoBody(string attribute, int bodies) {
        Assert.Equal(bodies, LoadXml("<Box name='b' width='1' height='1' position='0,0'" + attribute + " />").Count);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("<Box name='a' width='1' height='1' position='0,0'")]
    [InlineData("<Box name='a' width='1' height='1' position='0,0' /><Box name='b' isTrigger='maybe' />")]
    [InlineData("<Box name='a' width='1' height='1' position='0,0' /><Circle name='b' radius='x' position='0,0' /><Box name='c' width='1' height='1' position='0,0' />")]
    public void UnreadableFileIsReported(string elements) {
        Assert.Throws<Microsoft.Xna.Framework.Content.ContentLoadException>(() => elements == null ? Load("no-such-scene", new World()) : LoadXml(elements));
    }

    [Theory]
    [InlineData("0,0 4,0 4,4 2,2 0,4")]
    [InlineData("0,4 2,2 4,4 4,0 0,0")]
    [InlineData("0,0 6,0 6,1 1,1 1,5 0,5")]
    [InlineData("0,0 3,2 6,0 5,3 6,6 3,4 0,6 1,3")]
    [InlineData("0,0 2,0 2,2 0,2")]
    public void PolygonIsCoveredByConvexPieces(string points) {
        var polygon = points.Split(' ').Select(p => p.Split(',')).Select(p => new Vector2(int.Parse(p[0]), int.Parse(p[1]))).ToList();
        var pieces = LoadXml("<Polygon name='p' points='" + points + "' />")[0].FixtureList.Select(f => ((PolygonShape)f.Shape).Vertices).ToList();
        // The pieces' areas must add up to the polygon's area for either winding; the second case
        // is the first one reversed.
        Assert.Equal(Math.Abs(Area(polygon)), pieces.Sum(p => Area(p)), 3);
        foreach (var p in pieces) {
            Assert.True(p.Count >= 3);
            // Pieces reuse the polygon's own vertices and add no new points.
            Assert.All(p, v => Assert.Contains(v, polygon));
            for (int i = 0; i < p.Count; i++) {
                Vector2 a = p[i], b = p[(i + 1) % p.Count], c = p[(i + 2) % p.Count];
                // A non-negative cross product of consecutive edges means every turn is left or
                // straight, so each piece is convex and counter-clockwise.
                Assert.True((b.X - a.X) * (c.Y - b.Y) - (b.Y - a.Y) * (c.X - b.X) >= 0, "piece not convex");
            }
        }
    }

    [Fact]
    public void CircleIsA12GonAndBoxARectangleAroundPosition() {
        var bodies = LoadXml("<Circle name='c' radius='2' position='5,-1' /><Box name='b' width='4' height='2' position='5,-1' />");
        var circle = ((PolygonShape)Assert.Single(bodies[0].FixtureList).Shape).Vertices;
        Assert.Equal(12, circle.Count);
        Assert.All(circle, v => Assert.Equal(2, Vector2.Distance(v, new Vector2(5, -1)), 3));
        var box = ((PolygonShape)Assert.Single(bodies[1].FixtureList).Shape).Vertices;
        Assert.Equal(4, box.Count);
        // A 4 by 2 box centred on 5,-1 spans x 3..7 and y -2..0.
        Assert.Equal((3f, 7f, -2f, 0f), (box.Min(v => v.X), box.Max(v => v.X), box.Min(v => v.Y), box.Max(v => v.Y)));
    }

    [Theory]
    [InlineData(ShapeType.Circle, 16)]
    [InlineData(ShapeType.Polygon, 4)]
    [InlineData(ShapeType.Edge, 1)]
    [InlineData(ShapeType.Loop, 5)]
    public void DebugMeshDrawsEachShapeOutline(ShapeType type, int lines) {
        var world = new World();
        BodyFactory.CreateBody(world).CreateFixture(type == ShapeType.Circle ? new CircleShape(1, 1)
            : type == ShapeType.Polygon ? new PolygonShape(PolygonTools.CreateEllipse(1, 1, 4), 1)
            : type == ShapeType.Edge ? new EdgeShape(Vector2.Zero, Vector2.One)
            : new LoopShape(PolygonTools.CreateEllipse(1, 1, 5)));
        Assert.Equal(lines, Draw(world).PrimitiveCount);
    }

    [Fact]
    public void DebugMeshMovesByBodyTransformAndTransformFunction() {
        var world = new World();
        var body = BodyFactory.CreateBody(world);
        body.Position = new Vector2(10, 0);
        // Rotating by π/2 turns local (1,0) into (0,1). Adding the position gives world (10,1),
        // which op maps to (10,0,1).
        body.Rotation = MathF.PI / 2;
        FixtureFactory.CreateEdge(new Vector2(1, 0), new Vector2(2, 0), body);
        var v = Draw(world, p => new Vector3(p.X, 0, p.Y)).Vertices;
        Assert.True(Vector3.Distance(new Vector3(10, 0, 1), v[0].Position) < 1e-4f);
        Assert.True(Vector3.Distance(new Vector3(10, 0, 2), v[1].Position) < 1e-4f);
    }

    [Fact]
    public void DisabledBodyIsDimmed() {
        var world = new World();
        for (int i = 0; i < 2; i++) FixtureFactory.CreateEdge(Vector2.Zero, Vector2.One, BodyFactory.CreateBody(world));
        world.BodyList[1].Enabled = false;
        var v = Draw(world).Vertices;
        Assert.Equal(255, v[0].Color.A);
        // The disabled body's vertices, v[2] and v[3], are drawn at about half alpha with every
        // channel at most 128.
        Assert.InRange(v[2].Color.A, 126, 129);
        Assert.True(Math.Max(v[2].Color.R, Math.Max(v[2].Color.G, v[2].Color.B)) <= 128);
    }

    [Fact]
    public void DebugMeshStopsAt4096VerticesAndDrawsNothingWithoutWorld() {
        var world = new World();
        for (int i = 0; i < 300; i++) BodyFactory.CreateBody(world).CreateFixture(new CircleShape(1, 1));
        // 300 circles at 16 lines each would need 9600 vertices. The cap of 4096 vertices, 2 per
        // line, gives 2048 lines.
        Assert.Equal(2048, Draw(world).PrimitiveCount);
        Assert.Equal(0, Draw(null).PrimitiveCount);
        // Setting World to null after construction also draws nothing.
        var item = new DebugFarseer(world) { World = null };
        item.Update();
        Assert.Equal(0, ((DebugFarseerMesh)item.Mesh).PrimitiveCount);
    }
}
