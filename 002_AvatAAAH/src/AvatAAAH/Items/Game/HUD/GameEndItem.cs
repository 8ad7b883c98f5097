/*
 * Shows the end-of-round banner and plays a voice line once the stage reaches its finishing state.
 * Each update checks the stage state. On the first finishing frame, while the item is still
 * hidden, it chooses the content by game type: a translated game-over line for single player, or
 * the top-scoring player's name followed by WINS for multiplayer. Because this runs only while
 * hidden, text and voice are set once per finish, and the item hides again whenever the stage
 * leaves Finishing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Quasar;
using Quasar.Global;
using Quasar.Audios;
using Quasar.Language;
using Quasar.GameUtils.Logic;
using Quasar.Meshes.Text;
using Quasar.GameUtils.Logic.Mode;
using Quasar.GameUtils.Template;

using AvatAAAH.Logic.Stage;

using Microsoft.Xna.Framework;
using AvatAAAH.Logic.Mode.SinglePlayer;
using AvatAAAH.Logic.Mode.Multiplayer;

namespace AvatAAAH.Items.Game.HUD
{
	class GameEndItem : RenderItem
	{
		private Stage stage;
		private TextMesh text;
		private GroupedAudio gameOverVoice;
		private GroupedAudio winnerVoice;
		/// <summary>
		/// Buffer reused on every finish and filled by GetSortedScores; its first entry is read as
		/// the winner.
		/// </summary>
		private List<ScoreManager.ScoreData> scores = new List<ScoreManager.ScoreData>();

		public GameEndItem( Stage stage )
		{
			this.stage = stage;

			this.text = new TextMesh( GameTemplate.TitleFont, new TextDrawProperties( HorizontalAlignment.Center ), 32, true );
			this.addMesh( this.text );

			this.gameOverVoice = new GroupedAudio();
			this.gameOverVoice.AddAudio( Audios.SoundEffectManager.SoundEffects[ "Voices/GameOver1" ] );
			this.gameOverVoice.AddAudio( Audios.SoundEffectManager.SoundEffects[ "Voices/GameOver2" ] );
			this.gameOverVoice.AllowRepetition = false;

			this.winnerVoice = new GroupedAudio();
			this.winnerVoice.AddAudio( Audios.SoundEffectManager.SoundEffects[ "Voices/Winner1" ] );
			this.winnerVoice.AddAudio( Audios.SoundEffectManager.SoundEffects[ "Voices/Winner2" ] );
			this.winnerVoice.AddAudio( Audios.SoundEffectManager.SoundEffects[ "Voices/Winner3" ] );
			this.winnerVoice.AddAudio( Audios.SoundEffectManager.SoundEffects[ "Voices/Winner4" ] );
			this.winnerVoice.AllowRepetition = false;
		}

		protected override void DoUpdate()
		{
			if ( this.stage.StageState == StageState.Finishing )
			{
				// Visible is still false only on the first finishing frame, and it is set true
				// just below, so this block runs once per finish.
				if ( !Visible )
				{
					if ( GameManager.CurrentGame is SinglePlayerGameData )
					{
						this.text.Text = "GAME_OVER".Translate();
						this.gameOverVoice.Start();
					}

					if ( GameManager.CurrentGame is MultiplayerGameData )
					{
						( GameManager.CurrentGame as MultiplayerGameData ).ScoreManager.GetSortedScores( scores );
						// With no scores, the text keeps its previous content and no winner voice
						// plays.
						if ( scores.Count > 0 )
						{
							long topScore = scores[ 0 ].Score;
							uint id = scores[ 0 ].PlayerId;

							// Setting Length to zero empties the builder in place before "Name
							// WINS" is built in it.
							this.text.StringBuilder.Length = 0;
							// The score's unsigned player id is cast to int for the stage lookup.
							this.text.StringBuilder.Append( stage.GetPlayerById( ( int ) id ).Selection.PlayerName );
							this.text.StringBuilder.Append( " " );
							this.text.StringBuilder.Append( "WINS" );
							this.winnerVoice.Start();
						}
					}
				}

				Visible = true;
			}
			else
			{
				Visible = false;
			}

			base.DoUpdate();
		}

		public override void Dispose()
		{
			// Nulling each group after disposing it keeps a repeated Dispose call from disposing
			// the same audio twice.
			if ( this.gameOverVoice != null )
			{
				this.gameOverVoice.Dispose();
				this.gameOverVoice = null;
			}

			if ( this.winnerVoice != null )
			{
				this.winnerVoice.Dispose();
				this.winnerVoice = null;
			}

			base.Dispose();
		}
	}
}
