/*
 * Points the engine's content root at a Content folder beside the executable. It then fills a new
 * Farseer world from the "Scene" asset and prints each body's user data with its fixture count and
 * shape types. Finally it runs one DebugFarseer update on that same world and reports how many
 * lines the mesh holds.
 */
using System;
using System.IO;
using System.Linq;
using FarseerPhysics.Dynamics;
using Quasar.FarseerGameUtils.Items;
using Quasar.GameUtils.Farseer;
using Quasar.Global;

// Loads Content/Scene.xml into a Farseer world, lists its bodies, then debug-draws the world once.
public static class Program {
    public static void Main() {
        Engine.ContentRoot = Path.Combine(AppContext.BaseDirectory, "Content");
        var world = new World();
        foreach (Body body in PhysicsSceneLoader.LoadPhysicsScene("Scene", world))
            Console.WriteLine(body.UserData + ": " + body.FixtureList.Count + " fixture(s) ["
                + string.Join(", ", body.FixtureList.Select(f => f.ShapeType)) + "]");

        var debug = new DebugFarseer(world);
        debug.Update();
        Console.WriteLine("Debug mesh: " + ((DebugFarseerMesh)debug.Mesh).PrimitiveCount + " lines");
    }
}
