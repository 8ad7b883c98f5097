/*
 * Single shared score manager for GameHighscore entries, built with a GameScoreOrganizer. A static
 * flag sets its Enabled state and can be changed before or after the instance exists. SetNewScore
 * wraps a local player's result into a new entry stamped with the current time.
 */
using Quasar.GUI.Controls;
using Quasar.Language;
using Quasar.GameUtils.Scores;
using Quasar.GameUtils.Player;
using Quasar.GameUtils.XBLIG.Scores;
using Microsoft.Xna.Framework;
using AvatAAAH.Logic.Stage;
using System;
using Quasar.GameUtils.Logic.Mode;


namespace AvatAAAH.Scores
{
	class GameScoreManager : XBLIGScoreManager<GameHighscore>
	{
		private static GameScoreManager instance;
		public static GameScoreManager Instance
		{
			get
			{
				// Created on first access, taking the flag's value at that moment.
				if ( instance == null ) instance = new GameScoreManager( enableP2P );
				return instance;
			}
		}

		public GameScoreOrganizer ScoreOrganizer
		{
			// The constructor always passes a GameScoreOrganizer, so this cast yields that object.
			get { return base.ScoreOrganizer as GameScoreOrganizer; }
		}

		private static bool enableP2P = true;

		public static bool EnableP2P
		{
			set
			{
				//update the enabled flag for the future instance,
				//or directly change it if the object was already created
				if ( instance != null ) instance.Enabled = value;
				enableP2P = value;
			}
			get { return enableP2P; }
		}

		//PUBLIC
		public void SetNewScore( PlayerIndex player, int world, int jump, long score )
		{
			// The gamer name comes from the player index, and the entry is marked local.
			this.SetNewScore( new GameHighscore( Quasar.GameUtils.Player.Player.GetPlayerName( player ), DateTime.Now, world, jump, score, true ) );
		}

		protected GameScoreManager( bool enabled )
			:
			base( new System.Collections.Generic.KeyValuePair<int, int>( 0, 1 ), new GameScoreOrganizer() )
		{
			// Enabled is read from the static flag.
			this.Enabled = enableP2P;
		}

		public override void Update()
		{
			base.Update();
		}
	}
}
