/*
 * Drives the in-game 3D camera, the distant forest backdrop that moves with it, and the camera's
 * sound cues. The constructor fixes the projection and a viewing distance, attaches the forest
 * mesh as a child on the background layer and, in single player only, starts a silent looping drum
 * track. Each DoUpdate either pins the view on the start platform while the stage is starting, or
 * damps it toward a point that frames the start and target platforms. While the stage runs slower
 * than normal time it zooms onto the target and fades the drum roll in against the jukebox music.
 */
using System;
using System.Linq;
using Quasar;
using Quasar.Global;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AvatAAAH.Logic.Stage;
using Quasar.Shaders;
using Quasar.Textures;
using Quasar.Audios;
using Quasar.GameUtils.Audio;
using Quasar.Meshes;
using Microsoft.Xna.Framework.Audio;

namespace AvatAAAH.Items.Game
{
    class GameCamera : Quasar.Elements.Camera
    {
        private Stage stage;
        /// <summary>
        /// Distance from the camera to the play plane along Z, derived from the field of view; the
        /// framing offsets below are fractions of it.
        /// </summary>
        private float distance;
        private RenderItem forestItem;
        /// <summary>
        /// Target platform seen on the last update. A change away from a non-null value triggers
        /// the swoosh, so the very first target plays no sound.
        /// </summary>
        private Platform lastNextPlatform;
        private SimpleAudio cameraSwooshSound;
        /// <summary>
        /// Created only when not multiplayer; every use below sits behind an IsMultiplayer check,
        /// and Dispose tolerates null.
        /// </summary>
        private SimpleAudio drumRollSound;
        /// <summary>
        /// Eye and look-at points are kept between frames so damping can ease from the previous
        /// values.
        /// </summary>
        private Vector3 position;
        private Vector3 targetPosition;

        public GameCamera(Stage stage)
        {
            this.stage = stage;
            float width = 16;
            // PI/16 * 0.6 is about 0.118 rad, a narrow lens passed as the vertical field of view;
            // the aspect ratio given to the projection is clamped to at least 1.5.
            float fov = (float)Math.PI / 16f * 0.6f;
            Vector2 viewportSize = new Vector2(width * Engine.AspectRatio, width);
            projection = Matrix.CreatePerspectiveFieldOfView(fov,
                Math.Max(Engine.AspectRatio, 1.5f), 0.2f, 1000.0f);

            // 16 / tan(0.118) is about 135.2. At that distance the vertical view, 2·d·tan(fov/2),
            // spans about 15.9 units, so roughly 16 units of the play plane fill the screen
            // height.
            distance = (width) / (float)Math.Tan(fov);

            forestItem = new RenderItem(MeshManager.Meshes["Forest"]);
            forestItem.Mesh.Texture = (Texture)TextureManager.LoadTexture("Models/ForestTex");
            forestItem.Diffuse = Vector3.One;
            forestItem.Ambient = new Vector3(0.5f);
            forestItem.Mesh.Shader = ShaderManager.Shaders["Forest"];
            // Placed far behind the play plane so it reads as a backdrop.
            forestItem.Transform.Translation = new Vector3(0, 0, -350);
            // Vector parameter 0 of the first material holds the fog colour that FogColor reads
            // and writes; w stays 1.
            forestItem.Mesh.FirstMaterial.AddVector4Parameter(new Vector4(0.5f, 1, 1, 1));
            addChild(forestItem);
            setLayer("Background");

            cameraSwooshSound = new SimpleAudio(SoundEffectManager.SoundEffects["CameraMove"]);
            if (!stage.JumpManager.IsMultiplayer)
            {
                drumRollSound = new SimpleAudio(SoundEffectManager.SoundEffects["SnareLoop"]);
                drumRollSound.Volume = 0;
                drumRollSound.Loop = true;
                drumRollSound.Start();
            }
        }

        public Vector3 FogColor
        {
            get { return forestItem.Mesh.FirstMaterial.GetVector4Parameter(0).ToVector3(); }
            set { forestItem.Mesh.FirstMaterial.SetVector4Parameter(0, new Vector4(value, 1)); }
        }

        protected override void DoUpdate()
        {
            if (stage.StageState == StageState.Starting)
            {
                // The eye sits above and to the right of the start platform: with d ≈ 135.2 the
                // offset is about (47.3, 20.3, 135.2). Setting position directly here means
                // damping later starts from this pose.
                position = new Vector3(stage.JumpManager.StartPlatform.Position, distance) + new Vector3(distance * 0.35f, distance * 0.15f, 0);
                targetPosition = new Vector3(stage.JumpManager.StartPlatform.Position, 0f);
                CameraTransform.Matrix = Matrix.CreateLookAt(position,
                    targetPosition,
                    Vector3.UnitY);
            }
            else
            {
                Platform start = stage.JumpManager.StartPlatform;
                Platform target = stage.JumpManager.TargetPlatform;

                if (start != null && target != null)
                {
                    // Only fires when a previous target existed, so the frame after a null target
                    // stays silent.
                    if (lastNextPlatform != null && target != lastNextPlatform)
                    {
                        // A random playback speed between 0.9 and 1.2 varies the pitch of repeated
                        // swooshes.
                        cameraSwooshSound.Speed = GameMath.Random.NextFloat(0.9f, 1.2f);
                        cameraSwooshSound.Start();
                    }

                    float y = stage.JumpManager.RopeConnectionPoint.Y;
                    // Centres the view horizontally between the two platforms and blends their
                    // heights with weight 0.4.
                    float x = (start.Position.X + target.Position.X) / 2f;
                    float z = distance;
                    float my = GameMath.Interpolate(start.Position.Y, target.Position.Y, 0.4f);

                    if (!stage.JumpManager.IsMultiplayer)
                    {
                        // In slower-than-normal time the camera moves in close on the target. z
                        // drops to 15% (about 20.3), the look-at rises 0.75 above the target, the
                        // drum fades in and the music ducks toward 0.25.
                        if (stage.Timescale < 1)
                        {
                            x = target.Position.X;
                            my = target.Position.Y + 0.75f;
                            z *= 0.15f;

                            drumRollSound.Volume = GameMath.Interpolate(drumRollSound.Volume, 1, 0.1f);
                            // Jukebox volume is left alone while paused.
                            if (!stage.IsPaused)
                                XACTJukebox.Instance.Volume = GameMath.Interpolate(XACTJukebox.Instance.Volume, 0.25f, 0.1f);
                        }
                        else
                        {
                            drumRollSound.Volume = GameMath.Interpolate(drumRollSound.Volume, 0, 0.2f);

                            if (!stage.IsPaused)
                                XACTJukebox.Instance.Volume = GameMath.Interpolate(XACTJukebox.Instance.Volume, 1, 0.1f);
                        }

                        // Pausing cuts the drum at once, overriding the fade above.
                        if (stage.IsPaused)
                        {
                            drumRollSound.Volume = 0;
                        }
                    }

                    // The eye stays above the look-at point by 15% of z, so the view tilts
                    // slightly downward. Damping with 0.95 eases both points over many frames
                    // instead of snapping.
                    position = GameMath.Damping(position,
                        new Vector3(x, my + z * 0.15f, z), 0.95f);
                    targetPosition = GameMath.Damping(targetPosition,
                        new Vector3(x, my, 0), 0.95f);
                    CameraTransform.Matrix = Matrix.CreateLookAt(position,
                        targetPosition,
                        Vector3.UnitY);
                }
                // Updated even when either platform is null, so a null target resets the swoosh
                // trigger.
                lastNextPlatform = target;
            }

            // Turns the forest by -0.005 rad per unit of this element's world X; for example, X =
            // 100 gives -0.5 rad.
            forestItem.Transform.Rotation = Quaternion.CreateFromAxisAngle(Vector3.Up,
                Transform.WorldTranslation.X * -0.005f);

            base.DoUpdate();
        }

        /// <summary>
        /// Releases both sounds and nulls them, so a second call leaves them untouched.
        /// </summary>
        public override void Dispose()
        {
            if (cameraSwooshSound != null)
            {
                cameraSwooshSound.Dispose();
                cameraSwooshSound = null;
            }
            if (drumRollSound != null)
            {
                drumRollSound.Dispose();
                drumRollSound = null;
            }
            base.Dispose();
        }
    }
}
