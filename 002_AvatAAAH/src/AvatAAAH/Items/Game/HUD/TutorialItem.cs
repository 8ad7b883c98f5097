/*
 * Overlay of two translated tutorial lines over a dark, half-transparent panel near the top of the
 * GUI area. A single alpha value drives all three meshes. It eases toward 1 while the stage is
 * playing and the tutorial is still wanted, and toward 0 otherwise. A handler on the jump
 * manager's successful-jump event switches the tutorial off for good once JumpIndex passes 1, and
 * Dispose unsubscribes it.
 */
using System;

using Quasar;
using Quasar.Meshes;
using Quasar.Meshes.Text;
using Quasar.Textures;
using Quasar.Global;
using Quasar.Language;

using Microsoft.Xna.Framework;
using AvatAAAH.Logic.Stage;
using Quasar.GameUtils.Template;

namespace AvatAAAH.Items.Game.HUD
{
	class TutorialItem : RenderItem
	{
		private Stage stage;
		private TextMesh jumpTutorial;
		private TextMesh adjustTutorial;
		private BorderedRectangle bg;
		/// <summary>
		/// Shared fade level. It starts at 0, so the overlay begins invisible; the panel always
		/// gets half of it.
		/// </summary>
		private float alpha;

		private bool show = true;

		public TutorialItem( Stage stage )
		{
			this.stage = stage;

			float[] border = new float[] { 16, 16, 16, 16 };
			// The panel is 42% of the GUI width and two standard text lines tall, with a 16-unit
			// border on each side.
			this.bg = new BorderedRectangle( TextureManager.Textures[ "HUD/HUDSmall" ], new Vector2( Engine.GUIWidth * 0.42f, ( GameTemplate.StandardFont.FontInfo.LineHeight * 2 ) ), border );
			this.bg.Diffuse = Vector3.Zero;
			this.bg.Offset = new Vector2( 0, -bg.Size.Y * 0.05f );
			this.bg.Alpha = 0.5f;
			this.addMesh( this.bg );

			this.jumpTutorial = new TextMesh( GameTemplate.StandardFont, new TextDrawProperties( HorizontalAlignment.Center ) );
			this.jumpTutorial.Text = "JUMP_TUTORIAL".Translate();
			this.jumpTutorial.Offset = new Vector2( 0, GameTemplate.StandardFont.FontInfo.LineHeight * 0.5f );
			this.addMesh( this.jumpTutorial );

			this.adjustTutorial = new TextMesh( GameTemplate.StandardFont, new TextDrawProperties( HorizontalAlignment.Center ) );
			this.adjustTutorial.Text = "ADJUST_TUTORIAL".Translate();
			// The negated offset places the two lines half a line height on opposite sides of the
			// item's origin, stacking them inside the panel.
			this.adjustTutorial.Offset = -this.jumpTutorial.Offset;
			this.addMesh( this.adjustTutorial );

			// alpha is still 0 here, so this hides all three meshes and overrides the 0.5 given to
			// the panel above.
			this.bg.Alpha = this.jumpTutorial.Alpha = this.adjustTutorial.Alpha = this.alpha;

			this.stage.JumpManager.OnSuccessfulJump += new Action( JumpManager_OnSuccessfulJump );

			transform.Translation = new Vector3( 0, Engine.GUIHeight * 0.38f, 0 );
		}

		void JumpManager_OnSuccessfulJump()
		{
			// The first successful jumps leave the tutorial shown; show is never set back to true,
			// so once hidden it stays hidden.
			if ( this.stage.JumpManager.JumpIndex > 1 )
			{
				this.show = false;
			}
		}

		public override void Dispose()
		{
			// A new delegate for the same method on the same instance compares equal, so this
			// removes the handler added in the constructor.
			this.stage.JumpManager.OnSuccessfulJump -= new Action( JumpManager_OnSuccessfulJump );

			base.Dispose();
		}

		protected override void DoUpdate()
		{
			if ( stage.StageState == StageState.Playing && show )
			{
				this.alpha = GameMath.Interpolate( this.alpha, 1, 0.1f );
			}
			else
			{
				// Fading out uses half the factor of fading in (0.05 against 0.1).
				this.alpha = GameMath.Interpolate( this.alpha, 0, 0.05f );
			}

			//update (for safety) the alphas of the texts inside
			this.jumpTutorial.Alpha = this.adjustTutorial.Alpha = this.alpha;
			this.bg.Alpha = this.alpha * 0.5f;

			base.DoUpdate();
		}
	}
}
