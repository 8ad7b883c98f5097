// Stand-in for the Quasar engine (not served): Quasar.Elements (cameras, lights, scene files) and Quasar.Elements.Cameras.
using Microsoft.Xna.Framework;

namespace Quasar.Elements {
    public class Camera : Element {
        protected Matrix projection = Matrix.Identity;
        public Camera() { }
        public ElementTransform CameraTransform { get; } = new ElementTransform();
    }

    public class Light : Element {
        public Light() : this(Vector3.One) { }
        public Light(Vector3 diffuse) { Diffuse = diffuse; }
        public Vector3 Diffuse { get; set; }
        public Vector3 Ambient { get; set; }
        public Vector3 Specular { get; set; }
        public Vector3 Direction { get; private set; }
        public void UpdateRotationFromTranslation() {
            Direction = Transform.Translation == Vector3.Zero ? Vector3.Down : Vector3.Normalize(-Transform.Translation);
        }
    }

    // Scene files are art: a blank element named after the file.
    public static class ElementLoader {
        public static Element Load(string name) { return new Element(); }
    }
}

namespace Quasar.Elements.Cameras {
    public class LookAtCamera : Camera {
        public LookAtCamera(Vector3 position, Vector3 target) { Transform.Translation = position; Target = target; }
        public Vector3 Target { get; set; }
        public float ViewportSize { get; private set; } = 1;
        public void SetViewportSize(float size) { ViewportSize = size; }
    }

    public class Camera2D : Camera {
        public Vector2 Size { get; protected set; }
    }

    public class StaticCamera2D : Camera2D {
        public StaticCamera2D(Vector2 size) { Size = size; }
    }
}
