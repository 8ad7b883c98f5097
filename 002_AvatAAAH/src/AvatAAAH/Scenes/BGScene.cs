/*
 * Draws the shared background scene: a loaded results set, a light, a blob shadow and an idle,
 * smiling avatar, viewed by a camera that sways slowly. One lazily created instance is handed out
 * through Instance. The avatar's look follows the first signed-in controller in
 * InputManager.PlayerIndices. When no one is signed in, it falls back to a random description
 * fetched once in the constructor. Update asks UpdateAvatarOwner every frame and changes the
 * avatar's description only when that method reports a change of owner.
 */
using System;
using Quasar;
using Quasar.Global;
using Quasar.Shaders;
using Quasar.Elements.Cameras;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Quasar.Meshes.Text;
using Quasar.Meshes;
using Quasar.Textures;
using Quasar.Particles;
using Quasar.GameUtils.Logic.Mode;
using Quasar.Audios;
using Quasar.Elements;
using Quasar.GUI;
using Quasar.GameUtils.XBLIG.Avatar;
using Microsoft.Xna.Framework.GamerServices;
using Quasar.Input;
using AvatAAAH.Logic;
using System.Linq;

namespace AvatAAAH.Scenes
{
    class BGScene:Scene{
        LookAtCamera cam;
        Avatar avatar;
        AvatarDescription randomDescription;
        Vector3 camPos;
        static BGScene instance;

        public static BGScene Instance{
            get {
                if (instance == null) {
                    instance = new BGScene();
                }
                return instance;
            }
        }

        private bool hasOwner;
        private PlayerIndex avatarOwner = PlayerIndex.One;


        /// <summary>
        /// Returns if the avatar must be updated
        /// </summary>
        private bool UpdateAvatarOwner() {
            // The current owner is kept as long as they are still signed in and still in the input
            // list.
            if (hasOwner &&
                Quasar.GameUtils.Player.Player.IsSignedIn(avatarOwner) &&
                InputManager.PlayerIndices.Contains(avatarOwner)) {
                return false;
            }
            // Otherwise, the first signed-in index in the list becomes the owner.
            foreach (PlayerIndex index in InputManager.PlayerIndices) {
                if (Quasar.GameUtils.Player.Player.IsSignedIn(index)) {
                    if (hasOwner && avatarOwner == index) {
                        return false;
                    }
                    hasOwner = true;
                    avatarOwner = index;
                    return true;
                }
            }
            // With no one signed in, a change is reported only if there was an owner before. That
            // makes the avatar go back to the random description once, and later calls return
            // false.
            if (!hasOwner) {
                return false;
            }
            hasOwner = false;
            return true;
        }

        public BGScene() :base() {
            Add(ElementLoader.Load("Scenes/ResultsScene"));
            Light light = new Light();
            light.Transform.Translation = new Vector3(-10, 2, 20);
            light.Diffuse = new Vector3(1f);
            light.UpdateRotationFromTranslation();
            addLight(light);
            IPersistentGameData pgd = GameManager.PersistentData;
            Sized2DRectangleMesh blobShadow = new Sized2DRectangleMesh(new Vector2(1), TextureManager.Textures["blobShadow"]);
            blobShadow.Alpha = 0.75f;
            blobShadow.Shader = ShaderManager.Shaders["SimpleMultiply"];
            blobShadow.UseXZCoords = true;
            RenderItem blobShadowItem = new RenderItem(blobShadow);
            // Lifted 0.01 above the ground plane so the shadow sits just over it.
            blobShadowItem.Transform.Translation = new Vector3(0, 0.01f, 0);
            Add(blobShadowItem);
            randomDescription = AvatarDescriptionManager.FetchDescription();
            // Called before the avatar is built so the first description already follows any
            // signed-in owner.
            UpdateAvatarOwner();
            avatar = new Avatar(hasOwner ?
                AvatarUtils.GetAvatarDescription(avatarOwner) : randomDescription);
            avatar.StartAnimation(AvatarAnimationPreset.MaleIdleLookAround, true);
            {
                AvatarExpression avexp = new AvatarExpression();

                avexp.LeftEye = avexp.RightEye = AvatarEye.Happy;
                avexp.RightEyebrow = avexp.LeftEyebrow = AvatarEyebrow.Neutral;
                avexp.Mouth = AvatarMouth.Happy;

                avatar.Expression = avexp;
            }
            RenderItem avatarItem = new RenderItem(avatar);
            avatarItem.addBehavior(new AvatarBehavior(avatar));
            // Turned half a circle about Y so the avatar faces the camera, which sits on the +Z
            // side.
            avatarItem.Transform.Rotation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.Pi);
            Add(avatarItem);
            camPos = new Vector3(-1.5f, 1.25f, 2.5f);
            cam = new LookAtCamera(camPos, new Vector3(-0.8f, 0.75f, 0f));
            Add(cam);
            Camera = cam;
        }

        public override void Update() {
            if (UpdateAvatarOwner()) {
                avatar.ChangeDescription(hasOwner ?
                    AvatarUtils.GetAvatarDescription(avatarOwner) : randomDescription);
            }
            float time = Timer.DefaultTimer.CurrentTotalTimeSeconds*0.2f;
            // The camera swings about its base position on two sine curves with different rates.
            // At time 0 the offset is (0, 0.5, 0), and the x part repeats every 10π seconds.
            cam.Transform.Translation = camPos +
                    new Vector3((float)Math.Sin(time), (float)Math.Cos(time*0.6821f)*0.5f, 0);
            base.Update();
        }

        public override void Dispose() {
            if (avatar != null) {
                avatar.Dispose();
                avatar = null;
            }
            base.Dispose();
        }
    }
}
