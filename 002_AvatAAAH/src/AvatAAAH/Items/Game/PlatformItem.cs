/*
 * Builds the 3D view of one stage platform: a width-scaled, randomly rotated textured platform
 * mesh plus two marker meshes, "good" and "perfect", that are visible only while this platform is
 * the jump target and not also the start platform. The constructor subscribes to the stage jump
 * manager's end-of-jump event, and Dispose removes that subscription. When a jump ends, the
 * handler stretches the marker that matches the landing quality to ten times its height. DoUpdate
 * then eases that height back to its rest value a little each frame.
 */
using System;
using AvatAAAH.Logic;
using AvatAAAH.Logic.Stage;
using Quasar;
using Quasar.Global;
using Quasar.Meshes;
using Quasar.Models;
using Quasar.Shaders;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Quasar.Textures;

namespace AvatAAAH.Items.Game
{
    internal class PlatformItem : Element
    {
        /// <summary>
        /// Rest heights (Y scale) that DoUpdate eases the markers back to. GOOD_MARKER_SCALE is
        /// also subtracted from the platform width to limit both markers' horizontal size.
        /// </summary>
        private const float PERFECT_MARKER_SCALE = 0.6f;
        private const float GOOD_MARKER_SCALE = 0.3f;

        private Platform platform;
        public Platform Platform { get { return platform; } }

        /// <summary>
        /// Kept as fields because the jump event handler and DoUpdate rescale them after
        /// construction.
        /// </summary>
        RenderItem perfectItem;
        RenderItem goodItem;

        public PlatformItem(Platform platform, int lane)
        {
            this.platform = platform;

            XMesh mesh = new XMesh("Platform");
            mesh.Shader = ShaderManager.Shaders["BaseNormalMap"];
            mesh.Texture = TextureManager.LoadTexture("Models/PlatformTex");
            mesh.FirstMaterial.Textures.Add(TextureManager.LoadTexture("Models/PlatformNormal"));

            mesh.FirstMaterial.Diffuse = Vector3.One;
            mesh.FirstMaterial.Specular = new Vector3(0.1f);
            mesh.FirstMaterial.Shininess = 10f;
            // Derived from mesh.Diffuse at this point, before the multiplayer tint below, so
            // single-player platforms keep this ambient.
            mesh.FirstMaterial.Ambient = mesh.Diffuse - new Vector3(0.2f);

			// With more than one player, the platform is tinted halfway from its lane color to
			// white, and ambient becomes 80% of that. For example, lane color (1,0,0) gives
			// diffuse (1,0.5,0.5) and ambient (0.8,0.4,0.4).
			if (platform.Stage.Players.Count > 1)
			{
            	mesh.Diffuse = Vector3.Lerp(GameGlobals.LaneColor(lane), Vector3.One, 0.5f);
            	mesh.Ambient = mesh.Diffuse * 0.8f;
            }
            RenderItem platformItem = new RenderItem(mesh);

            // Uniform scale by the platform width, plus an arbitrary yaw between 0 and 2π about
            // the up axis.
            platformItem.Transform.Scale = new Vector3(platform.Width);
            platformItem.Transform.Rotation = Quaternion.CreateFromAxisAngle(Vector3.Up,
                                                                             GameMath.Random.NextFloat(0f,
                                                                                                       (float)
                                                                                                       (Math.PI*2d)));

            mesh.FirstMaterial.SetFloatParameter(0, platform.Width);

            addChild(platformItem);

            XMesh perfectMesh = new XMesh("Marker");
            perfectMesh.Diffuse = Vector3.UnitX;
            XMesh goodMesh = new XMesh("Marker");
            goodMesh.Diffuse = Vector3.UnitY;
            perfectMesh.Alpha = goodMesh.Alpha = 0.8f;
            goodMesh.Shader = perfectMesh.Shader = ShaderManager.Shaders["Marker"];
            Texture2D markerTex = TextureManager.Textures["MarkerTex"];
            perfectMesh.Texture = goodMesh.Texture = markerTex;
            goodMesh.FirstMaterial.SetForcedAlpha(true);
            perfectMesh.FirstMaterial.SetForcedAlpha(true);

            // Perfect marker width is the platform width minus 0.3, capped at 0.35. For example,
            // width 0.5 gives 0.2 and width 2 gives 0.35.
            float diff = Math.Min(0.35f, platform.Width - GOOD_MARKER_SCALE);

            perfectItem = new RenderItem(perfectMesh);
            // The perfect marker sits at y 0.02 and the good marker at 0.01, so the overlapping
            // markers keep distinct heights with perfect on top.
            perfectItem.Transform.Translation = new Vector3(0f, 0.02f, 0f);
            perfectItem.Transform.Scale = new Vector3(diff, PERFECT_MARKER_SCALE, diff);

            // Good marker width is the same difference capped at 1 instead. Width 0.5 gives 0.2,
            // and width 2 gives 1.
            diff = Math.Min(1f, platform.Width - GOOD_MARKER_SCALE);

            goodItem = new RenderItem(goodMesh);
            goodItem.Transform.Translation = new Vector3(0f, 0.01f, 0f);
            goodItem.Transform.Scale = new Vector3(diff, GOOD_MARKER_SCALE, diff);

            addChild(goodItem);
            addChild(perfectItem);

            // The platform's 2D position supplies X and Y, and the lane offset supplies Z.
            Transform.Translation = new Vector3(platform.Position, GameGlobals.LaneOffset(lane, platform.Stage.TotalLanes));

            // Must be paired with the removal in Dispose, or the jump manager keeps calling into
            // this item after it is gone.
            platform.Stage.JumpManager.OnPlayerEndsJump += JumpManager_OnPlayerEndsJump;
        }

        public override void Dispose()
        {
            platform.Stage.JumpManager.OnPlayerEndsJump -= JumpManager_OnPlayerEndsJump;
            base.Dispose();
        }

        /// <summary>
        /// Runs on every PlatformItem for every jump end, whichever player or platform is involved.
        /// The Y scale is multiplied, not set, so repeated calls compound. For example, the perfect
        /// marker at 0.6 becomes 6.
        /// </summary>
        private void JumpManager_OnPlayerEndsJump(int arg1, Logic.Stage.LandLevels arg2)
        {
            if (arg2 == LandLevels.Perfect)
            {
                perfectItem.Transform.Scale *= new Vector3(1f, 10f, 1f);
            }
            else if (arg2 == LandLevels.Good)
            {
				goodItem.Transform.Scale *= new Vector3(1f, 10f, 1f);
            }
        }

        protected override void DoUpdate()
        {
            // Markers show only when this platform is the target of the current jump and not its
            // starting platform.
            bool showMarker = platform.Stage.JumpManager.TargetPlatform == platform &&
                              platform.Stage.JumpManager.StartPlatform != platform;

            perfectItem.Visible = goodItem.Visible = showMarker;

            // Each frame the Y scale moves 10% of the remaining distance to its rest height, so 6
            // becomes 5.46, then 4.97, and so on, while X and Z stay unchanged. While the markers
            // are hidden this does not run, so a stretched scale persists until they are next
            // shown.
            if (showMarker)
            {
                // Marker Animations
                perfectItem.Transform.Scale = Vector3.Lerp(perfectItem.Transform.Scale,
                    new Vector3(perfectItem.Transform.Scale.X, PERFECT_MARKER_SCALE, perfectItem.Transform.Scale.Z), 0.1f);

                goodItem.Transform.Scale = Vector3.Lerp(goodItem.Transform.Scale,
                    new Vector3(goodItem.Transform.Scale.X, GOOD_MARKER_SCALE, goodItem.Transform.Scale.Z), 0.1f);
            }

            base.DoUpdate();
		}
    }
}
