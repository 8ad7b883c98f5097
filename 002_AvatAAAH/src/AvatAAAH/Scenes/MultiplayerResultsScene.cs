/*
 * Builds the multiplayer end-of-game podium scene. The constructor loads a base scene and adds a
 * light, ground shadows, three metal podiums in different colors and an empty fourth spot. Each
 * player then gets an avatar whose slot, facing, animation and expression depend on finishing
 * position, along with a blob shadow and ground text showing an ordinal and name. Avatars and
 * shadows are children of their podium, so they rise with it when Update lerps the podiums upward.
 * Update also sways the camera side to side. The cheer audio started in the constructor is
 * released in Dispose.
 */
using System;
using AvatAAAH.Logic;
using AvatAAAH.Logic.Mode.Multiplayer;
using AvatAAAH.Logic.Stage;
using AvatAAAH.Template;
using Quasar;
using Quasar.Audios;
using Quasar.Elements;
using Quasar.Elements.Cameras;
using Quasar.Global;
using Quasar.GameUtils.Logic.Mode;
using Quasar.GameUtils.Template;
using Quasar.GameUtils.XBLIG.Avatar;
using Quasar.Meshes;
using Quasar.Meshes.Text;
using Quasar.Models;
using Quasar.Shaders;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Quasar.Textures;

namespace AvatAAAH.Scenes
{
	class MultiplayerResultsScene : Scene
	{
		LookAtCamera lac;
		
		RenderItem firstPlace;
		RenderItem secondPlace;
		RenderItem thirdPlace;
		RenderItem fourthPlace;
		
		GroupedAudio cheerSound;
		
		public MultiplayerResultsScene()
        {
            // Read as the multiplayer game so that its Stage players and ScoreManager positions
            // can drive the podium layout below.
            MultiplayerGameData gameData = GameManager.CurrentGame as MultiplayerGameData;
            
            Add (ElementLoader.Load("Scenes/ResultsScene"));
            
            Light light = new Light();
			
			light.Diffuse = new Vector3(1f);
			
            light.Transform.Translation = new Vector3(-5f, 1.5f, 10f);
            
            light.UpdateRotationFromTranslation();
            
            addLight( light );

            // One shadow mesh is shared by three render items at x -1, 0 and 1, matching the
            // podium X positions.
            Sized2DRectangleMesh shadowMesh = new Sized2DRectangleMesh(new Vector2(2f),
                TextureManager.Textures["blobShadow"]);
            shadowMesh.Shader = ShaderManager.Shaders["SimpleMultiply"];
            shadowMesh.UseXZCoords = true;

            RenderItem firstShadow = new RenderItem(shadowMesh);
            firstShadow.Transform.Translation = new Vector3(-1f, 0.01f, 0f);
            RenderItem secondShadow = new RenderItem(shadowMesh);
            secondShadow.Transform.Translation = new Vector3(0f, 0.01f, 0f);
            RenderItem thirdShadow = new RenderItem(shadowMesh);
            thirdShadow.Transform.Translation = new Vector3(1f, 0.01f, 0f);

            Add(firstShadow);
            Add(secondShadow);
            Add(thirdShadow);

            // SET PODIUMS
            XMesh podiumMesh = new XMesh("Podium");
            podiumMesh.Shader = ShaderManager.Shaders["Metal"];
			podiumMesh.Texture = (Texture)CubeTextureManager.Textures["Cubemap"];
            podiumMesh.Diffuse = new Vector3(1f, 0.8f, 0f);
            podiumMesh.Ambient = podiumMesh.Diffuse - new Vector3(0.5f);
            podiumMesh.FirstMaterial.Specular = Vector3.One;

            // The first-place podium starts at the origin. Update raises it toward y 0.75.
            firstPlace = new RenderItem(podiumMesh);
            Add (firstPlace);

            podiumMesh = new XMesh("Podium");
            podiumMesh.Shader = ShaderManager.Shaders["Metal"];
            podiumMesh.Texture = (Texture)CubeTextureManager.Textures["Cubemap"];
            // Second place is at x -1 and rises toward y 0.5.
            secondPlace = new RenderItem(podiumMesh);
            secondPlace.Transform.Translation = new Vector3(-1f, 0f, 0f);
            podiumMesh.Diffuse = new Vector3(1f);
            podiumMesh.Ambient = podiumMesh.Diffuse - new Vector3(0.5f);
            podiumMesh.FirstMaterial.Specular = Vector3.One;

            Add(secondPlace);

            podiumMesh = new XMesh("Podium");
            podiumMesh.Shader = ShaderManager.Shaders["Metal"];
            podiumMesh.Texture = (Texture)CubeTextureManager.Textures["Cubemap"];
            podiumMesh.Diffuse = new Vector3(0.6f, 0.5f, 0.1f);
            podiumMesh.Ambient = podiumMesh.Diffuse - new Vector3(0.5f);
            podiumMesh.FirstMaterial.Specular = Vector3.One;
            thirdPlace = new RenderItem(podiumMesh);
            // Third place is at x 1 and rises toward y 0.25.
            thirdPlace.Transform.Translation = new Vector3(1f, 0f, 0f);

            Add(thirdPlace);

            // A mesh-less item used only as an anchor at x 2 for the fourth player. Update does
            // not move it, so it stays at ground level.
            fourthPlace = new RenderItem();
            fourthPlace.Transform.Translation = new Vector3(2f, 0f, 0f);
            
            Add(fourthPlace);
            
            // SET PLAYERS
            RenderItem pos = null;
            // Declared outside the loop and reset at the top of each iteration. A position outside
            // 0–3 therefore keeps the idle animation and a default expression instead of
            // inheriting the previous player's.
            AvatarGenderNeutralAnimationPreset animPreset = AvatarGenderNeutralAnimationPreset.DefaultIdle;
            AvatarExpression expression = new AvatarExpression();
            int position;
            float rot;
            foreach (var player in gameData.Stage.Players)
            {
                pos = null;
                animPreset = AvatarGenderNeutralAnimationPreset.DefaultIdle;
                expression = new AvatarExpression();
                // Zero-based finishing position, looked up by the player's selection Id.
                position = gameData.ScoreManager.GetPosition((uint)player.Selection.Id);
                rot = 0f;

                switch (position)
                {
                    case 0:
                        pos = firstPlace;
                        animPreset = AvatarGenderNeutralAnimationPreset.Happy;
                        expression.LeftEye = expression.RightEye = AvatarEye.Happy;
                        expression.Mouth = AvatarMouth.Laughing;
                        expression.LeftEyebrow = expression.RightEyebrow = AvatarEyebrow.Neutral;
                        break;
                    case 1:
                        // A π/8 (22.5°) tilt is added to the avatar's half turn. Second and fourth
                        // place turn one way, and third turns the other.
                        rot = (float)Math.PI / 8f;
                        pos = secondPlace;
                        animPreset = AvatarGenderNeutralAnimationPreset.DefaultIdle;
                        expression.LeftEye = expression.RightEye = AvatarEye.Sad;
                        expression.Mouth = AvatarMouth.Shocked;
                        expression.LeftEyebrow = expression.RightEyebrow = AvatarEyebrow.Neutral;
                        break;
                    case 2:
                        rot = (float)-Math.PI / 8f;
                        pos = thirdPlace;
                        animPreset = AvatarGenderNeutralAnimationPreset.DefaultIdle;
                        expression.LeftEye = expression.RightEye = AvatarEye.Sheepish;
                        expression.Mouth = AvatarMouth.Shocked;
                        expression.LeftEyebrow = expression.RightEyebrow = AvatarEyebrow.Neutral;
                        break;
                    case 3:
                        rot = (float)Math.PI / 8f;
                        pos = fourthPlace;
                        animPreset = AvatarGenderNeutralAnimationPreset.Angry;
                        expression.LeftEye = expression.RightEye = AvatarEye.Angry;
                        expression.Mouth = AvatarMouth.Sad;
                        expression.LeftEyebrow = expression.RightEyebrow = AvatarEyebrow.Angry;
                        break;
                }
                Avatar avatar = new Avatar(player.Selection.Avatar);
				avatar.StartAnimation(animPreset, true, false);
				avatar.Expression = expression;
                RenderItem avatarItem = new RenderItem(avatar);
                avatarItem.addBehavior(new AvatarBehavior(avatar));
                // The yaw is a half turn plus the slot tilt. For second place that is π + π/8,
                // which is 202.5°.
                avatarItem.Transform.Rotation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, (float)Math.PI + rot);
                // Attached to the podium, not the scene, so the avatar rises with the podium's
                // Update lerp.
                pos.addChild(avatarItem);

                Sized2DRectangleMesh blobShadow = new Sized2DRectangleMesh(new Vector2(2f),
                    TextureManager.Textures["blobShadow"]);
                blobShadow.Shader = ShaderManager.Shaders["SimpleMultiply"];
                blobShadow.UseXZCoords = true;
                blobShadow.Alpha = 0.7f;

                // A 2-unit quad scaled to 0.6 gives a 1.2-unit shadow at 70% alpha, also parented
                // to the podium.
                RenderItem playerShadow = new RenderItem(blobShadow);
                playerShadow.Transform.Translation = new Vector3(0, 0.01f, 0);
                playerShadow.Transform.Scale = new Vector3(0.6f);

                pos.addChild(playerShadow);

                TextMesh positionText = new TextMesh(GameTemplate.StandardFont,
                    new TextDrawProperties(0.012f, HorizontalAlignment.Center), 64, true);

                // Shows position + 1 followed by the text OrdinalFor appends. Position 0, for
                // example, starts with "1".
                positionText.StringBuilder.AppendNumber(position + 1);
                GameMath.OrdinalFor(position + 1, positionText.StringBuilder, true);

                positionText.Diffuse = new Vector3(0f, 0f, 0f);
                positionText.Shader = ShaderManager.Shaders["GroundText"];
                positionText.Alpha = 0.8f;

                // The name uses a third of the size of the ordinal text (0.004 versus 0.012) and
                // is offset by -0.4 so it sits apart from the ordinal.
                TextMesh nameText = new TextMesh(GameTemplate.StandardFont,
                    new TextDrawProperties(0.004f, new Vector2(0f, -0.4f), HorizontalAlignment.Center), 64,
                    false);
                nameText.Text = player.Selection.PlayerName;
                nameText.Diffuse = new Vector3(0f, 0f, 0f);
                nameText.Alpha = 0.8f;
                nameText.Shader = ShaderManager.Shaders["GroundText"];

                RenderItem laneText = new RenderItem();
                laneText.addMesh(positionText);
                laneText.addMesh(nameText);
                
                // Turned -π/2 about X so the text lies on the ground. It is placed at the podium's
                // X and 0.75 in front on Z. It is added to the scene rather than the podium, so it
                // stays on the ground while the podium rises.
                laneText.Transform.Rotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, (float)-Math.PI / 2f);
                laneText.Transform.Translation = new Vector3(pos.Transform.Translation.X, 0.01f, 0.75f);

                Add(laneText);
            }

            // SET OTHERS
            lac = new LookAtCamera(new Vector3(0,0.5f,10f), new Vector3(0, 0.5f, 0));
            
			// Starts at (0,0.5,10) looking at (0,0.5,0), but Update overwrites the translation
			// every frame.
			Add (lac);
			
			this.Camera = lac;
			
			cheerSound = new GroupedAudio();
			
			cheerSound.AddAudio(SoundEffectManager.SoundEffects["Cheer1"]);
			cheerSound.AddAudio(SoundEffectManager.SoundEffects["Cheer2"]);
			
			cheerSound.Start();
        }
		
		public override void Dispose()
		{
			// Nulling after disposal means a second Dispose call skips the audio.
			if (cheerSound != null)
			{
				cheerSound.Dispose();
				cheerSound = null;
			}
			
			base.Dispose();
		}
		
		public override void Update()
		{
			// Sway phase is a tenth of elapsed seconds, so one full side-to-side cycle takes about
			// 62.8 s. X ranges from -2 to 3, and Y and Z are fixed at 2.5 and 5.
			float timeTurn = (float)Timer.DefaultTimer.TotalTimeSeconds * 0.1f;
			
			lac.Transform.Translation = new Vector3((float)Math.Sin(timeTurn) * 2.5f + 0.5f, 2.5f, 5f);
			
			// Each podium moves a fixed fraction of its remaining distance per update: 1% for
			// first, 2.5% for second and 5% for third. First place therefore rises highest and
			// slowest, moving 0.0075 on the first update. The rate depends on how often Update
			// runs.
			firstPlace.Transform.Translation = Vector3.Lerp(firstPlace.Transform.Translation,
														new Vector3(0f, 0.75f, 0f),
														0.01f);
			
			secondPlace.Transform.Translation = Vector3.Lerp(secondPlace.Transform.Translation,
														new Vector3(-1f, 0.5f, 0f),
														0.025f);
			
			thirdPlace.Transform.Translation = Vector3.Lerp(thirdPlace.Transform.Translation,
														new Vector3(1f, 0.25f, 0f),
														0.05f);
			base.Update();
		}
    }
}
