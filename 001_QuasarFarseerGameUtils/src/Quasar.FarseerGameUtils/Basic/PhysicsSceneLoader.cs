/*
 * Reads an XML scene asset through the engine content manager and turns each non-trigger child
 * element of the root into a Farseer body in the given world, returning those bodies in document
 * order. The element name picks one of four private helpers, which attach fixtures from attributes
 * parsed by XDocHelper. Any failure along the way surfaces as a single ContentLoadException naming
 * the file.
 */
using System;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Common.Decomposition;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;
using System.Xml.Linq;
using Quasar.ContentPipeline;
using Quasar.Global;

namespace Quasar.GameUtils.Farseer {
    /// <summary>
    /// Can read scene files stored in a weird xml dialect.
    /// </summary>
    public static class PhysicsSceneLoader {
        /// <summary>
        /// Loads a level file.
        /// </summary>
        public static List<Body> LoadPhysicsScene(string filename, World world) {
            List<Body> bodies;
            bodies = new List<Body>();

            // Any exception, whether a missing asset, malformed XML or a bad attribute value, is
            // rewrapped below, so callers only need to handle ContentLoadException.
            try {
                XmlSource source = Engine.ContentManager.Load<XmlSource>(filename);
                XDocument doc = XDocument.Parse(source.XmlCode);
                foreach (XElement xe in doc.Root.Elements()) {
                    // A missing isTrigger attribute defaults to "False", so plain elements become
                    // bodies, while trigger elements are skipped and get no body.
                    bool isTrigger = bool.Parse(XDocHelper.GetAttribute(xe, "isTrigger", "False"));

                    if (!isTrigger) {
                        var body = BodyFactory.CreateBody(world);
                        // The element's name attribute is stored as the body's UserData so game
                        // code can identify it.
                        body.UserData = XDocHelper.GetAttribute(xe, "name");
                        // An element with an unrecognised name still yields a body, but one with
                        // no fixtures.
                        switch (xe.Name.LocalName) {
                            case "Line":
                                CreateLineGeom(xe, body);
                                break;
                            case "Polygon":
                                CreatePolygonGeom(xe, body);
                                break;
                            case "Box":
                                CreateBoxGeom(xe, body);
                                break;
                            case "Circle":
                                CreateCircleGeom(xe, body);
                                break;
                        }
                        bodies.Add(body);
                    }
                }
            } catch (Exception e) {
                throw new ContentLoadException("Could not load the physics scene " + filename + ".", e);
            }
            return bodies;
        }

        #region geometry-creating methods

        /// <summary>
        /// The points attribute is read as consecutive start/end pairs, one edge fixture per pair;
        /// six points p0..p5 give edges (p0,p1), (p2,p3) and (p4,p5).
        /// </summary>
        private static void CreateLineGeom(XElement xe, Body body) {
            List<Vector2> vectors = XDocHelper.ParseVector2ListAttribute(xe, "points");
            // An odd number of points creates no edges at all.
            if (vectors.Count % 2 != 0) return;
            int lines = vectors.Count / 2;
            for (int i = 0; i < lines; i++) {
                Vector2 start = vectors[i * 2];
                Vector2 end = vectors[i * 2 + 1];
                var fix = FixtureFactory.CreateEdge(start, end, body);
                // Neighbouring pairs become ghost vertices: for the middle edge above, Vertex0 is
                // p0 and Vertex3 is p5, which lets Farseer smooth contacts across the joins.
                if (i > 0) {
                    ((EdgeShape) fix.Shape).HasVertex0 = true;
                    ((EdgeShape) fix.Shape).Vertex0 = vectors[(i - 1) * 2];
                }
                if (i < lines - 1) {
                    ((EdgeShape) fix.Shape).HasVertex3 = true;
                    ((EdgeShape) fix.Shape).Vertex3 = vectors[(i + 1) * 2 + 1];
                }
                fix.Shape.ComputeProperties();
            }
        }

        private static void CreatePolygonGeom(XElement xe, Body body) {
            var vectors = XDocHelper.ParseVector2ListAttribute(xe, "points");
            Vertices vertices = new Vertices(vectors);
            // Winding is forced to counter-clockwise before decomposition, so the convex pieces
            // all share one orientation.
            vertices.ForceCounterClockWise();
            List<Vertices> triangulatedVerticesList = BayazitDecomposer.ConvexPartition(vertices);
            var fix = FixtureFactory.CreateCompoundPolygon(triangulatedVerticesList, 1, body);
        }

        private static void CreateBoxGeom(XElement xe, Body body) {
            float width = XDocHelper.ParseFloatAttribute(xe, "width");
            float height = XDocHelper.ParseFloatAttribute(xe, "height");
            Vector2 pos = XDocHelper.ParseVector2Attribute(xe, "position");
            var fix = FixtureFactory.CreateRectangle(width, height, 1, pos, body);
        }
        private static void CreateCircleGeom(XElement xe, Body body) {
            Vector2 pos = XDocHelper.ParseVector2Attribute(xe, "position");
            float radius = XDocHelper.ParseFloatAttribute(xe, "radius");
            // The circle is built as a 12-sided polygon of density 1, then shifted from the origin
            // to the element's position.
            Vertices circle = PolygonTools.CreateEllipse(radius, radius, 12);
            for (int i = 0; i < circle.Count; i ++ ) {
                circle[i] += pos;
            }
            PolygonShape shape = new PolygonShape(circle, 1);
            body.CreateFixture(shape);
        }
        #endregion
    }
}
