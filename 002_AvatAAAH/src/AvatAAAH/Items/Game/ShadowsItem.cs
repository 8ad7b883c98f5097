/*
 * Draws blob shadows under players on the jump manager's start and target platforms. Each update
 * clears the rectangle list and adds one flat quad per player for every one of those platforms
 * whose horizontal span contains the player. It then uploads the data, so shadows never outlive
 * the frame that produced them.
 */
using System;

using Quasar;
using Quasar.Meshes;
using Quasar.Textures;
using Quasar.Global;

using Microsoft.Xna.Framework;
using AvatAAAH.Logic.Stage;
using AvatAAAH.Logic;

namespace AvatAAAH.Items.Game
{
	class ShadowsItem : RenderItem
	{
		private RectangleList3DMesh rlm;
		private AvatAAAH.Logic.Stage.Stage stage;

		public ShadowsItem( AvatAAAH.Logic.Stage.Stage stage )
		{
			this.stage = stage;
			this.rlm = new RectangleList3DMesh( 4, TextureManager.Textures[ "blobShadow" ] );
			this.rlm.FirstMaterial.SetForcedAlpha( true );
			this.rlm.FirstMaterial.RenderPriority = Material.Priority.SemiTransparent;

			this.addMesh( this.rlm );
		}

		private void CheckPlatform( Player player, Platform platform )
		{
			// No platform yet means no shadow for it.
			if ( platform == null )
				return;

			if ( GameMath.Between( platform.Left, platform.Right, player.Position.X ) )
			{
				// Opacity falls linearly from the platform's centre to its edge and is capped at
				// 0.5. Example: width 4 and the player 1.5 off centre gives 1 - 1.5/2 = 0.25.
				float alpha = Math.Min( 0.5f, 1 - Math.Abs( player.Position.X - platform.Position.X ) / ( platform.Width * 0.5f ) );

				RectangleList3DMesh.RectangleData rd = new RectangleList3DMesh.RectangleData();
				rd.Diffuse = new Vector4( 1, 1, 1, alpha );
				// Raised 0.01 above the platform's Y so the quad does not sit exactly in that
				// plane; depth comes from the player's lane.
				rd.Position = new Vector3( player.Position.X, platform.Position.Y + 0.01f, GameGlobals.LaneOffset( player.Selection.Lane, stage.TotalLanes ) );
				rd.Rotation = Quaternion.Identity;
				rd.Size = new Vector2( 1, 1 );
				this.rlm.AddRectangle( ref rd );
			}
		}

		protected override void DoUpdate()
		{
			this.rlm.ClearRectangles();

			foreach ( Player player in this.stage.Players )
			{
				this.CheckPlatform( player, this.stage.JumpManager.StartPlatform );
				this.CheckPlatform( player, this.stage.JumpManager.TargetPlatform );
			}

			this.rlm.UpdateData();

			base.DoUpdate();
		}
	}
}
