/*
 * 3D preview for one controller slot on the player-select screen: that player's avatar, lit with a
 * tint of the player colour and framed by a camera at head height. Each Update reads the ready
 * state from PlayerSelect and plays a sound when it changes. It eases the camera and light toward
 * a ready or not-ready pose, turns the background particles on only when ready, and sets a happy
 * or sad face. wasReady holds the previous frame's state so the sounds fire only on transitions.
 */
using Quasar;
using Quasar.GameUtils.Template.Controls;
using Quasar.GameUtils.Player;
using Microsoft.Xna.Framework;
using Quasar.GameUtils.XBLIG.Avatar;
using Microsoft.Xna.Framework.GamerServices;
using Quasar.Elements.Cameras;
using Quasar.Particles;
using Quasar.Audios;
using Quasar.Elements;

namespace AvatAAAH.Scenes
{
	class PlayerSelectScene : Scene
	{
		private PlayerSelect playerSelect;
		private PlayerIndex playerIndex;

		private Avatar avatar;
		private ParticleSystem particleSystem;
		
		private SimpleAudio readySound;
		private SimpleAudio notReadySound;
		private bool wasReady;

		private Light light;
		private LookAtCamera camera;

		/// <summary>
		/// Shared by every instance and created on first access with the standing preset.
		/// </summary>
		private static AvatarAnimation animation;
		public static AvatarAnimation Animation
		{
			get
			{
				if ( animation == null ) animation = new AvatarAnimation( AvatarAnimationPreset.Stand1 );
				return animation;
			}
		}

		public PlayerSelectScene( PlayerSelect playerSelect, PlayerIndex playerIndex )
		{
			this.playerIndex = playerIndex;
			this.playerSelect = playerSelect;
			this.avatar = new Avatar( playerIndex, true );
			this.avatar.UpdateAnimation = false;
			this.avatar.StartAnimation( AvatarAnimationPreset.Stand1, Animation, true, 0, false );
			this.avatar.Update();
			// The camera aims 0.25 below the avatar's height.
			float height = this.avatar.Description.Height - 0.25f;

			RenderItem avi = new RenderItem( this.avatar );
			avi.addBehavior( new AvatarBehavior( this.avatar ) );
			this.Add( avi );

			this.light = new Light( Vector3.One );
			// Ambient light is a tenth of the player's colour, so an unready avatar keeps a faint
			// tint of it.
			this.light.Ambient = Player.GetPlayerColor( playerIndex ) * 0.1f;
			this.light.Transform.Translation = new Vector3( -1.5f, 1.25f, -5 );
			this.light.UpdateRotationFromTranslation();
			this.addLight( this.light );

			this.camera = new LookAtCamera( new Vector3( 0.5f, height, -0.75f ), new Vector3( 0, height, 0 ) );
			this.camera.SetViewportSize( 768.0f / 1440.0f );
			this.Camera = this.camera;
			this.Add( this.camera );

			this.particleSystem = ParticleSystem.Load( "PlayerSelectBG" );

			this.readySound = new SimpleAudio( Audios.SoundEffectManager.SoundEffects[ "MenuInteraction" ] );
			this.notReadySound = new SimpleAudio( Audios.SoundEffectManager.SoundEffects[ "MenuBack" ] );

			// Parenting the particles to the camera makes the background follow the camera.
			this.camera.addChild( particleSystem );
		}

		public override void Update()
		{
			bool ready = this.playerSelect.Ready( this.playerIndex );
			if ( ready && wasReady == false )
			{
				this.readySound.Start();
				// Pitch rises by 0.14 per player index: index 0 plays at 1.0 and index 3 at 1.42,
				// so each slot sounds different.
				this.readySound.Speed = 1f + 0.14f * ( int ) this.playerIndex;
			}
			else if ( ready == false && wasReady == true )
			{
				this.notReadySound.Start();
				this.notReadySound.Speed = 1f + 0.14f * ( int ) this.playerIndex;
			}

			float tY = this.avatar.Description.Height - 0.25f;

			this.particleSystem.EnableEmitters = ready;
			// When ready, the camera slides from x 0.5 to x 0, in line with the look-at target.
			Vector3 targetTranslation = ready ? new Vector3( 0, tY, -0.75f ) : new Vector3( 0.5f, tY, -0.75f );
			
			camera.Target = Vector3.Lerp( this.camera.Target, new Vector3( 0, tY, 0 ), 0.05f );
			// A factor of 0.05 moves each value 5% of the remaining distance per update, so it
			// eases in rather than jumping.
			this.Camera.Transform.Translation = Vector3.Lerp( this.Camera.Transform.Translation, targetTranslation, 0.05f );

			AvatarExpression ae = new AvatarExpression();
			ae.LeftEye = ae.RightEye = ready ? AvatarEye.Happy : AvatarEye.Sad;
			ae.LeftEyebrow = ae.RightEyebrow = ready ? AvatarEyebrow.Neutral : AvatarEyebrow.Sad;
			ae.Mouth = ready ? AvatarMouth.Happy : AvatarMouth.Sad;

			this.avatar.Expression = ae;

			// Diffuse eases toward white when ready and toward black when not, leaving only the
			// ambient tint.
			this.light.Diffuse = Vector3.Lerp( this.light.Diffuse, new Vector3( ready ? 1 : 0 ), 0.05f );

			this.wasReady = ready;

			base.Update();
		}

		public override void Dispose()
		{
			if ( this.notReadySound != null )
			{
				this.notReadySound.Dispose();
				this.notReadySound = null;
			}
			if ( this.readySound != null )
			{
				this.readySound.Dispose();
				this.readySound = null;
			}

			base.Dispose();
		}
	}
}
