/*
 * Highscore entry that adds a world, a jump index and a score to the base gamer and time fields.
 * These are written after the base fields both as semicolon-separated text and in binary, and read
 * back in the same order; decoding fails if the base part fails or, for text, if fields are
 * missing. CompareTo orders by score, then world, then jump, flips direction when
 * Highscore.ReverseOrder is set, and defers to the base comparison on a full tie.
 */
using System;
using System.Linq;
using System.Text;

using Quasar;
using Quasar.Global;

using Quasar.GameUtils;
using Quasar.GameUtils.Game;
using Quasar.GameUtils.Scores;
using Quasar.GameUtils.Player;
using Quasar.GameUtils.XBLIG.Scores;
using Microsoft.Xna.Framework.GamerServices;
using System.IO;

namespace AvatAAAH.Scores
{
	class GameHighscore : XBLIGHighscore, IComparable<GameHighscore>, IEquatable<GameHighscore>
	{
		private int world;
		private int jump;
		private long score;

		public int World { get { return this.world; } }
		public int Jump { get { return this.jump; } }
		public long Score { get { return this.score; } }

		/// <summary>
		/// Empty entry for Read or decode to fill.
		/// </summary>
		public GameHighscore() { }
		public GameHighscore( string gamertag, DateTime when, int world, int jump, long score, bool IsLocal )
			:
			base( gamertag, when, IsLocal )
		{
			this.world = world;
			this.score = score;
			this.jump = jump;
		}

		protected override void DoEncode( StringBuilder sb )
		{
			base.DoEncode( sb );

			// Appended after the base text in the order world, jump, score, which DoDecode reads
			// back from indices 2, 3 and 4.
			sb.Append( ";" );
			sb.AppendNumber( this.world );
			sb.Append( ";" );
			sb.AppendNumber( this.jump );
			sb.Append( ";" );
			sb.AppendNumber( this.score );
		}

		public override long CheckSum
		{
			// Integer arithmetic throughout. Example: score 1000, world 2 and jump 5 give 1000*7/7
			// = 1000 for the first term, before the tick and gamer-hash terms are added.
			get { return ( this.score * ( this.world + this.jump ) ) / 7 + this.When.Ticks / 13687124537 + this.Gamer.GetHashCode() / 4; }
		}

		protected override bool DoDecode( string[] data )
		{
			bool result = base.DoDecode( data );
			if ( !result ) return false;

			int start = 2;
			// Fewer than five fields is rejected before any parsing.
			if ( data.Length < start + 3 ) return false;
			this.world = GameMath.ParseInt( data[ start ] );
			this.jump = GameMath.ParseInt( data[ start + 1 ] );
			this.score = GameMath.ParseLong( data[ start + 2 ] );

			return true;
		}

		//Write/Read
		public override void Write( BinaryWriter wr )
		{
			base.Write( wr );

			// The order world, jump, score must match Read, which reads two Int32s and then one
			// Int64.
			wr.Write( this.world );
			wr.Write( this.jump );
			wr.Write( this.score );
		}

		public override bool Read( BinaryReader rd )
		{
			bool result = base.Read( rd );
			if ( !result ) return false;

			this.world = rd.ReadInt32();
			this.jump = rd.ReadInt32();
			this.score = rd.ReadInt64();
				
			return true;
		}

		public int CompareTo( GameHighscore ghs )
		{
			// A null other entry makes this one sort first.
			if ( ghs == null ) return -1;

			// Without ReverseOrder a higher score on the other entry returns 1, so higher scores
			// sort first. Example: this 500 and other 800 gives 1.
			if ( ghs.score > this.score )
			{
				if ( Highscore.ReverseOrder ) return -1;
				return 1;
			}
			else if ( ghs.score < this.score )
			{
				if ( Highscore.ReverseOrder ) return 1;
				return -1;
			}
			else
			{
				//check the one with furtherst position on the record
				if ( ghs.world > this.world )
				{
					if ( Highscore.ReverseOrder ) return -1;
					return 1;
				}
				else if ( ghs.world < this.world )
				{
					if ( Highscore.ReverseOrder ) return 1;
					return -1;
				}
				else
				{
					if ( ghs.jump > this.jump )
					{
						if ( Highscore.ReverseOrder ) return -1;
						return 1;
					}
					else if ( ghs.jump < this.jump )
					{
						if ( Highscore.ReverseOrder ) return 1;
						return -1;
					}
				}
			}

			// Reached only when score, world and jump are all equal.
			return base.CompareTo( ghs );
		}

		public bool Equals( GameHighscore whs )
		{
			if ( whs == null ) return false;

			return
				whs.world == this.world &&
				whs.jump == this.jump &&
				whs.score == this.score &&
				base.Equals( whs );
		}
	}
}
