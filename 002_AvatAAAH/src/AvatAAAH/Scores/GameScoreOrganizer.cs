/*
 * Score organizer for GameHighscore that sends friend notifications, deduplicates aggregate lists
 * and finds where a score would rank. NotifyScores sends the player's best all-time score, or a
 * generic message when there is none. For aggregate lists, CheckPrune drops guests, keeps one
 * entry per gamer and caps the count at the period's maximum. PositionForScore walks the aggregate
 * list to find a rank and the entries on either side.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Quasar.GameUtils.Scores;
using Quasar.GameUtils.Player;
using Quasar.GameUtils.Game;
using Quasar.Language;
using Quasar.Global;


namespace AvatAAAH.Scores
{
	class GameScoreOrganizer : ScoreOrganizer<GameHighscore>
	{
		/// <summary>
		/// Scratch collections cleared on each prune; only the dictionary's keys are used.
		/// </summary>
		private Dictionary<string, int> usedNames = new Dictionary<string, int>( 50 );
		private List<GameHighscore> uniqueScores = new List<GameHighscore>( 50 );

		public override void NotifyScores( PlayerIndex who )
		{
			uint pos;

			GameHighscore newHighscore = this.BestEntry( who, ScorePeriod.AllTime, false, out pos );

			if ( newHighscore != null )
			{
				// The score is formatted with group separators ("#,0"), e.g. 1234567 as 1,234,567.
				PlatformInterface.Instance.SendToFriends( who, String.Format( LanguageManager.Texts["SCORE_NOTIFY_{0}"], GameMath.LongToString( newHighscore.Score, "#,0" ) ) );
			}
			else
			{
				PlatformInterface.Instance.SendToFriends( who, LanguageManager.Texts["SCORE_NOTIFY"] );
			}
		}

		public override void CheckPrune( List<GameHighscore> scores, ScorePeriod period, bool isAggregate )
		{
			if ( isAggregate )
			{
				//remove entries with the same tag, but with lower score
				
				int max = this.MaxEntryCount( period );
				int count = 0;
				uniqueScores.Clear();
				this.usedNames.Clear();

				// Entries are kept in list order, so each gamer keeps the first entry seen. count
				// rises only for new names, and once it exceeds max, further new names are
				// skipped.
				foreach ( GameHighscore ghs in scores )
				{
					if ( !ghs.CompareGamer( Player.GuestName ) )
					{
						if ( !usedNames.ContainsKey( ghs.Gamer ) )
						{
							count++;
							if ( count <= max )
							{
								uniqueScores.Add( ghs );
								this.usedNames.Add( ghs.Gamer, 1 );
							}
						}
					}
				}

				// The caller's list is replaced only when something was dropped.
				if ( uniqueScores.Count != scores.Count )
				{
					scores.Clear();
					scores.AddRange( uniqueScores );
				}
			}
			else
			{
				base.CheckPrune( scores, period, isAggregate );
			}
		}

		List<GameHighscore> tempList = new List<GameHighscore>();
		protected override int GetHighscores( List<GameHighscore> space, ScoreOrganizer<GameHighscore>.SearchMode searchMode, PlayerIndex playerIndex, ScorePeriod scorePeriod )
		{
			//get non-unique players..
			base.GetHighscores( this.tempList, searchMode, playerIndex, scorePeriod );

			// The base fills the reusable temp list, which is then copied into the caller's list.
			space.Clear();

			foreach ( GameHighscore ghs in this.tempList ) { space.Add( ghs ); }

			return space.Count;
		}

		/// <summary>
		/// Returns a zero-based rank; nextScore is the last entry ranked ahead and prevScore the
		/// first at or behind. Example: list 900, 700, 500 and query 600 gives 2, with nextScore
		/// 700 and prevScore 500. If every entry ranks ahead, the rank equals the count and
		/// prevScore is null.
		/// </summary>
		public int PositionForScore( long score, ScorePeriod scorePeriod, out GameHighscore nextScore, out GameHighscore prevScore )
		{
			int position = 0;
			nextScore = null;

			List<GameHighscore> list = base.ScoreManager.AggregateHighscores( scorePeriod );

			for ( int i = 0; i < list.Count; i++ )
			{
				GameHighscore h = list[ i ];

				if ( !GameHighscore.ReverseOrder )
				{
					if ( h.Score <= score )
					{
						prevScore = h;
						return position;
					}
				}
				else
				{
					if ( h.Score >= score )
					{
						prevScore = h;
						return position;
					}
				}
				nextScore = h;
				position++;
			}

			prevScore = null;
			return position;
		}

	}
}
