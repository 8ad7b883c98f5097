/*
 * Builds the 3D results scene after a single player game from a loaded base scene. The constructor
 * adds a light, a blob shadow, the player's avatar celebrating with a happy face, a camera, a
 * game-over banner and looping cheer sounds. It casts GameManager.PersistentData to
 * SinglePlayerPersistentGameData, so it can only be built during a single player game; any other
 * data type throws InvalidCastException. Dispose releases the cheer audio before the base scene is
 * disposed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Quasar;
using Quasar.Audios;
using Quasar.Elements;
using Quasar.Elements.Cameras;
using Quasar.GameUtils.Game;
using Quasar.GameUtils.Logic.Mode;
using Quasar.GameUtils.XBLIG.Avatar;
using Quasar.Meshes;
using Quasar.Shaders;
using Quasar.Textures;
using AvatAAAH.Items.Game.HUD;
using AvatAAAH.Logic.Mode.SinglePlayer;

namespace AvatAAAH.Scenes {
    class SinglePlayerResultsScene: Scene {
        /// <summary>
        /// Kept as a field so Dispose can release the cheers that the constructor starts.
        /// </summary>
        private GroupedAudio cheerSound;

        public SinglePlayerResultsScene() {
            Add(ElementLoader.Load("Scenes/ResultsScene"));

            Light light=new Light();
            light.Diffuse=new Vector3(1f);
            light.Transform.Translation=new Vector3(0f,1.5f,10f);
            light.UpdateRotationFromTranslation();
            addLight(light);

            SinglePlayerPersistentGameData persistentData=(SinglePlayerPersistentGameData)GameManager.PersistentData;

            Sized2DRectangleMesh blobShadowMesh=new Sized2DRectangleMesh(Vector2.One,TextureManager.Textures["blobShadow"]);
            blobShadowMesh.Alpha=0.6f;
            blobShadowMesh.Shader=ShaderManager.Shaders["SimpleMultiply"];
            blobShadowMesh.UseXZCoords=true;
            RenderItem blobShadow=new RenderItem(blobShadowMesh);
            // Raised 0.01 above y = 0 so the shadow does not share a depth with a surface at zero
            // height and flicker.
            blobShadow.Transform.Translation=new Vector3(0f,0.01f,0f);
            Add(blobShadow);

            // The avatar belongs to the pad recorded in the single player setup.
            Avatar avatar=new Avatar(persistentData.Setup.PlayerIndex,false);
            avatar.StartAnimation(AvatarAnimationPreset.Celebrate,true);
            AvatarExpression avatarExpression=new AvatarExpression();
            avatarExpression.LeftEye=avatarExpression.RightEye=AvatarEye.Happy;
            avatarExpression.LeftEyebrow=avatarExpression.RightEyebrow=AvatarEyebrow.Neutral;
            avatarExpression.Mouth=AvatarMouth.Happy;
            avatar.Expression=avatarExpression;

            RenderItem avatarItem=new RenderItem(avatar);
            avatarItem.addBehavior(new AvatarBehavior(avatar));
            // Turned half a turn (Pi radians) about the vertical axis.
            avatarItem.Transform.Rotation=Quaternion.CreateFromAxisAngle(Vector3.UnitY,MathHelper.Pi);
            Add(avatarItem);

            // The camera sits at (1.5, 1.25, 2.5) and looks at (1, 0.75, 0), so the banner placed
            // below at (1.5, 1.25, 0) appears straight ahead, 2.5 units away.
            LookAtCamera cam=new LookAtCamera(new Vector3(1.5f,1.25f,2.5f),new Vector3(1f,0.75f,0f));
            Add(cam);
            Camera=cam;

            GameOverItem gameOverItem=new GameOverItem();
            gameOverItem.Show();
            gameOverItem.Transform.Translation=new Vector3(1.5f,1.25f,0f);
            gameOverItem.Transform.Scale=new Vector3(.25f/64f);
            Add(gameOverItem);

            cheerSound=new GroupedAudio();
            cheerSound.AddAudio(SoundEffectManager.SoundEffects["Cheer1"]);
            cheerSound.AddAudio(SoundEffectManager.SoundEffects["Cheer2"]);
            cheerSound.Start();
        }

        public override void Dispose() {
            // The field is nulled after disposal, so a second Dispose call skips the audio.
            if(cheerSound!=null) {
                cheerSound.Dispose();
                cheerSound=null;
            }
            base.Dispose();
        }
    }
}
